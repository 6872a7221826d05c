/*
 * Runs one download as a self-destroying component. Start waits for delay, then polls its WWW at
 * each end of frame for progress. When the WWW is done, it sets isError and error, calls callback
 * unless cancelled, and destroys its object.
 */
using UnityEngine;
using System.Collections;

public class Downloader : MonoBehaviour
{
	[Header ("Download")]
	public string url = string.Empty;

	public WWW www;
	public int size = 0;
	public int downloaded = 0;
	[Range (0, 1)] 	public float percent = 0;

	public float delay = 0;
	public bool isDone = false;
	public bool isError = false;
	public string error = string.Empty;

	public bool needCache = false;

	private bool cancel;

	[Header ("Callback")]
	public UnityEngine.Events.UnityAction<WWW> callback;

	IEnumerator Start ()
	{
		if (delay.CompareTo (0f) > 0) {
			yield return new WaitForSeconds (delay);
		}
		// A www assigned before Start, as DownloadAssets does, is reused, and size and downloaded
		// stay unset.
		bool fromCache = www != null;
		if (!fromCache) {
			www = new WWW (url);
		}
		www.threadPriority = ThreadPriority.Normal;
		while (!(isDone = www.isDone)) {
			percent = www.progress;
			if (!fromCache) {
				size = www.size;
				downloaded = www.bytesDownloaded;
			}
			yield return DLM.EOF;
			if (cancel) {
				break;
			}
		}
		if (cancel) {
			isError = true;
			error = "Canceled";
		} else {
			isError = !string.IsNullOrEmpty (www.error);
			error = www.error;

			if (callback != null) {
				callback (www);
			}
		}
		Destroy (gameObject);
	}

	void Cancel ()
	{
		cancel = true;
	}
}
