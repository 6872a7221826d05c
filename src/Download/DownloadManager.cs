/*
 * Parents active downloads: Queue makes a child object with a Downloader for each URL, and Update
 * copies the live child count into count.
 */
using UnityEngine;
using System.Collections.Generic;

using Ace;

public class DownloadManager : MonoBehaviour
{
	public bool multiDownload = true;
	[Header ("Config")]public bool disableInEditor = false;
	[Header ("Runtime")]public int count = 0;
	public int wait = 0;
	public int dling = 0;

	/// <summary>
	/// Assigned by DLM.Global, which finds or creates the shared object.
	/// </summary>
	static internal DownloadManager instance = null;
	
	void Start ()
	{
	}

	void Update ()
	{
		if (Application.isEditor) {
			gameObject.SetActive (!disableInEditor);
		}

		if (gameObject.activeInHierarchy) {
			count = transform.childCount;
		}
	}

	public Downloader Queue (string url, UnityEngine.Events.UnityAction<WWW> action)
	{
		var go = new GameObject ("downloader");
		go.transform.SetParent (transform);
		var dlr = go.AddComponent<Downloader> ();
		dlr.url = url;
		dlr.callback = action;

		return dlr;
	}
}
