/*
 * Static access to one persistent DownloadManager, plus shared yield instructions and the flag
 * recording that the asset check has succeeded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class DLM
{
	static internal bool CheckedAssets = false;

	static internal YieldInstruction EOF = new WaitForEndOfFrame ();
	static internal YieldInstruction W01 = new WaitForSeconds (0.1f);

	/// <summary>
	/// Reuses an object named "Download Manager" if one exists, adding the component if missing,
	/// otherwise creates one; either way it survives scene loads.
	/// </summary>
	public static DownloadManager Global {
		get {
			if (DownloadManager.instance == null) {
				GameObject singleton = GameObject.Find ("Download Manager");
				if (singleton != null) {
					DownloadManager.instance = singleton.AddMissingComponent<DownloadManager> ();
					MonoBehaviour.DontDestroyOnLoad (singleton);
				}
			}

			if (DownloadManager.instance == null) {
				GameObject singleton = new GameObject ("Download Manager");
				MonoBehaviour.DontDestroyOnLoad (singleton);
				DownloadManager comp = singleton.AddComponent<DownloadManager> ();
				DownloadManager.instance = comp;
			}

			return DownloadManager.instance;
		}
	}

	public static Downloader Queue (string url, UnityEngine.Events.UnityAction<WWW> action)
	{
		return Global.Queue (url, action);
	}
}
