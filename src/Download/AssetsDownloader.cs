/*
 * Builds and runs the asset download queue. CheckDownload asks the server for properties, fills
 * dlPaths via CheckCms then CheckZip, and drops non-zip files already on disk using asset.json
 * (filename to URL) and dl.json (URLs finished since the last completed run). StartDowload then
 * runs DownloadAssets, which fetches each entry through DLM, unzips it or writes it under Assets,
 * and updates dl.json after each success.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using LitJson;
using SimpleJSON;

public class AssetsDownloader : MonoBehaviour
{
	/// <summary>
	/// Holds a path relative to the Assets folder, a server URL that may carry a hash after '?',
	/// and a size that only CheckZip sets.
	/// </summary>
	public class DL
	{
		public string filename;
		public string url;
		public int size;
	}

	public List<DL> dlPaths = new List<DL> ();

	private Dictionary<string, string> downDict = new Dictionary<string, string> ();
	/// <summary>
	/// Filename to URL from asset.json; an entry matching the current URL lets CheckDownload skip
	/// an existing file.
	/// </summary>
	private Dictionary<string, string> hashDict = new Dictionary<string, string> ();
	/// <summary>
	/// URL to SHA-1 for files finished since dl.json was last deleted; DownloadAssets does not
	/// refetch these.
	/// </summary>
	private Dictionary<string, string> runtimeDict = new Dictionary<string, string> ();

	public string dlUrl = string.Empty;
	public string pathHash = string.Empty;
	public string pathCrash = string.Empty;
	/// <summary>
	/// A call made while the request is in flight does nothing.
	/// </summary>
	public bool callingApi = false;
	public bool downloading = false;
	public int needDownload = 0;
	public int downloaded = 0;
	[Range (0, 1)]public float percent = 0f;
	[Range (0, 1)]public float percentFile = 0f;
	public int finalAssetVersion = 0;

	/// <summary>
	/// Unless preface is set, returns at once after a successful check in this run. The preface
	/// call sends asset version 0 and never marks the check done.
	/// </summary>
	public IEnumerator CheckDownload (bool preface = false)
	{
		if ((!preface && DLM.CheckedAssets)) {
			yield break;
		}

		if (!callingApi) {
			callingApi = true;
			bool wait = true;
			bool anyErr = false;
			string errMsg = string.Empty;
			JSONNode nodeAsset = null;
		
			Hashtable param = new Hashtable ();
			param.Add ("ide", "5.2");
			param.Add ("app", Config.AppVersion);
			param.Add ("build", Config.BuildVersion);
			if (preface) {
				param.Add ("asset_v", "0");
				param.Add ("is_preface", "true");
			} else {
				param.Add ("asset_v", Config.CurrentSetting [ConfigKey.kAssetVersion].Value);
			}
			APIRequest request = new APIRequest (APIPath.SystemProperty, NetworkHandler.HTTP_METHOD_GET, param);
			APIRequester.Instance.SendAPIRequestWithResponse (request,
				(JSONNode json) => {

					if (json ["timeZone"] != null) {
						GameTime.Timezone = json ["timeZone"].AsInt;
					} else {
						GameTime.Timezone = 8;
					}

					bool needUpdate = json ["is_need_update"] != null ? json ["is_need_update"].AsBool : false;

					// On a required update the alert button opens the version URL and quits; wait
					// is never cleared, so the loop below keeps yielding.
					if (needUpdate) {
						Utility.ShowAlertMessageBox (Localization.Get ("notice"), Localization.Get ("requireUpdate"),
							string.Empty, () => {
								Application.OpenURL (json ["version"] ["url"]);
								Application.Quit ();
							}, NGUIText.Alignment.Center);
					} else {
						APIRequester.Instance.SetServers (json);

						// A trailing slash lets relative paths be appended; e.g. "cdn/v1" becomes
						// "cdn/v1/".
						dlUrl = json ["download_path"].Value;
						if (!dlUrl.EndsWith ("/")) {
							dlUrl += "/";
						}

						int serverVersion = Config.CurrentSetting [ConfigKey.kAssetVersion].AsInt;
						finalAssetVersion = serverVersion;
						// CheckZip runs second, overwriting finalAssetVersion and adding its
						// entries after the CMS images.
						CheckCms (json ["cms_upload"]);
						CheckZip (json ["asset"]); //this order is important
						wait = false;
						if (!preface) {
							DLM.CheckedAssets = true;
						}
					}
				},
				(WWW www, APIError apiError) => {
					// On failure the pruning below is skipped and DLM.CheckedAssets stays false,
					// so a later call repeats the request.
					anyErr = true;
					wait = false;
					errMsg = apiError.message;
				}, 15, 30);

			while (wait) {
				yield return DLM.EOF;
			}
			callingApi = false;

			/*
			 *	build download queue with server info
			 */

			if (!anyErr) {
				hashDict.Clear ();
				runtimeDict.Clear ();
				pathHash = Application.persistentDataPath + "/asset.json";
				pathCrash = Application.persistentDataPath + "/dl.json";
				if (File.Exists (pathHash) || File.Exists (pathCrash)) {
					// already downloaded once
					try {
						if (File.Exists (pathHash)) {
							hashDict = JsonMapper.ToObject<Dictionary<string, string>> (File.ReadAllText (pathHash));
						}
						if (File.Exists (pathCrash)) {
							runtimeDict = JsonMapper.ToObject<Dictionary<string, string>> (File.ReadAllText (pathCrash));
						}
						
						// i advances only for kept entries; after RemoveAt the next entry shifts
						// into slot i.
						for (int i = 0; i < dlPaths.Count;) {
							var dl = dlPaths [i];
							string assetPath = dl.url;
							bool isZip = assetPath.Contains (".zip");
	
							// Text after '?' replaces the filename hash and is cut from assetPath;
							// e.g. "a/b.zip?x1" gives hash "x1" and path "a/b.zip". A trailing '?'
							// leaves both unchanged.
							string hash = Utility.sha1Hashed (dl.filename);
							if (assetPath.Contains ("?")) {
								int idx = assetPath.IndexOf ('?');
								if (idx >= 0 && idx < assetPath.Length - 1) {
									string tmp = assetPath.Substring (idx + 1);
									if (!string.IsNullOrEmpty (tmp)) {
										hash = tmp;
									}
									assetPath = assetPath.Substring (0, idx);
								}
							}
							//if dlKeepSession: zip will never skip if this is a new session
							//	      unzip will skip if file is already exit and required asset is already downloaded in previous ssesion
							if (isZip) {
								if (Config.dlKeepSession) {
									if (runtimeDict.ContainsKey (assetPath)) {
										// skip cause this patch has already been download in this game session
									}
								}
							} else {
								//automatically re-download one if file is missing
								string filepath = Application.persistentDataPath + "/Assets/" + dl.filename;
								// Removed only when the file exists and asset.json maps its
								// filename to exactly this URL, unless dlKeepSession is on and
								// dl.json lists the stripped URL.
								bool couldSkip = File.Exists (filepath);
								//if local file is exit: check if crc(file name) is exit and if it match current request one
								couldSkip &= hashDict.ContainsKey (dl.filename) && hashDict [dl.filename].Equals (dl.url);
								if (couldSkip) {
									//now local file is exit and no changes are required by client
									if (Config.dlKeepSession && runtimeDict.Count > 0 && runtimeDict.ContainsKey (assetPath)) {
										//force re-download current file due to "keep session"
									} else {
										//cause this file is already download and not contains in runtime, we could skip it
										dlPaths.RemoveAt (i);
										continue;
									}
								}

								//force re-download one
								hashDict [dl.filename] = dl.url;
							}
							i++;
						}
					} catch {
						// A failure reading the records or in the loop clears hashDict; entries
						// not yet examined stay queued.
						hashDict.Clear ();
					}
				} else {
					hashDict.Clear ();
					foreach (var it in dlPaths) {
						hashDict [it.filename] = it.url;
					}
				}
			}
		}
	}

	/// <summary>
	/// Uses only the first asset element: its version becomes finalAssetVersion and its patches are
	/// queued, zip URLs always, others only when they resolve inside Assets.
	/// </summary>
	private void CheckZip (JSONNode json)
	{
		if (json != null && json.Count > 0) {
			var node = json [0];
			var paths = node ["patchs"].AsArray;
			finalAssetVersion = node ["version"].AsInt;			

			for (int i = 0; i < paths.Count; i++) {
				var file = paths [i];

				if (!file ["url"].Value.Contains (".zip") && !IsUnderAssetsFolder (file ["filename"].Value)) {
					continue;
				}

				dlPaths.Add (new DL {
					filename = file ["filename"].Value,
					url = file ["url"].Value,
					size = file ["filesize"].AsInt,
				});
			}
		}
	}

	/// <summary>
	/// Each img_paths element maps filename to URL; names resolving inside Assets are queued with
	/// size 0 and stored in downDict.
	/// </summary>
	private void CheckCms (JSONNode json)
	{
		if (json != null && json ["img_paths"] != null) {
			var nodes = json ["img_paths"];
    
			for (int i = 0; i < nodes.Count; i++) {
				var node = nodes [i].AsObject;
				if (node.Count > 0) {
					foreach (var kvp in node.JSONDict) {
						var url = kvp.Value.Value;
						var file = kvp.Key;

						if (!IsUnderAssetsFolder (file)) {
							continue;
						}
    
						downDict [file] = url;
						dlPaths.Add (new DL {
							filename = file,
							url = url,
						});
					}
				}
			}
		}
	}
    
	/// <summary>
	/// Normalises the joined path and requires it to start with the Assets root plus a separator;
	/// e.g. "../x" resolves beside Assets and fails. Unresolvable paths give false.
	/// </summary>
	private static bool IsUnderAssetsFolder (string filename)
	{
		try {
			string root = Path.GetFullPath (Application.persistentDataPath + "/Assets");
			string full = Path.GetFullPath (Application.persistentDataPath + "/Assets/" + filename);
			return full.StartsWith (root + Path.DirectorySeparatorChar, StringComparison.Ordinal);
		} catch {
			return false;
		}
	}

	/// <summary>
	/// Needs a successful CheckDownload first, which sets pathHash and pathCrash. Saves asset.json
	/// and the asset version only if something counted as downloaded; dl.json is then deleted, so
	/// finding it later means a run stopped early.
	/// </summary>
	public IEnumerator StartDowload ()
	{
        GA.DownloadStart(this.finalAssetVersion);
        float startDL = Time.time;
		yield return StartCoroutine (DownloadAssets (0, Config.dlForceGlobal));

        GA.DownloadEnd(this.downloaded, Time.time - startDL);
        if (downloaded > 0) {			
			var json = JsonMapper.ToJson (hashDict);
			File.WriteAllText (pathHash, json);
			Config.CurrentSetting [ConfigKey.kAssetVersion] = new JSONData (finalAssetVersion);
			Config.saveCurrentSetting ();
		}

		File.Delete (pathCrash);
		downloading = false;
	}

	public IEnumerator ShowDownloadWarning ()
	{
		bool wait = true;
		string msg = "將開始下載遊戲資源包" + Environment.NewLine + "建議連接WiFi";
		Utility.ShowAlertMessageBox ("提示", msg, string.Empty, () => {
			wait = false;
		}, NGUIText.Alignment.Center);	
		while (wait) {
			yield return null;
		}
		yield return new WaitForSeconds (1.0f);
	}

	/// <summary>
	/// Waits for the alert button, then one second, before the caller retries.
	/// </summary>
	public IEnumerator ShowRetryWarning ()
	{
		bool wait = true;
		string msg = "請檢連線狀況";
		var alert = Utility.ShowAlertMessageBox ("下載失敗", msg, "重 試", () => {
			wait = false;
		}, NGUIText.Alignment.Center);
		while (wait) {
			yield return null;
		}
		yield return new WaitForSeconds (1.0f);
	}
    
	/// <summary>
	/// Each entry owns a slice of percent; e.g. with 4 entries, the entry at index 1 spans 0.25 to
	/// 0.5, so a half-finished file shows 0.375. A failure stops the loop before index advances,
	/// and after the retry alert the method recurses from that same index.
	/// </summary>
	private IEnumerator DownloadAssets (int index, bool forceGlobal = false)
	{
		string officeUrl = string.Empty;
		bool inOffice = false; 		

		// new method for compare
		needDownload = 0;
		if (dlPaths.Count > 0) {
			bool erroFlag = false;
			needDownload = dlPaths.Count;
			//delete all tmp
			{
				var dir = new DirectoryInfo (Config.PersistentAssetsDirectory);
				var tmps = dir.GetFiles ("*.tmp", SearchOption.AllDirectories);
				for (int i = 0; i < tmps.Length; i++) {
					tmps [i].Delete ();
				}
			}

			while (index < needDownload) {
				var dl = dlPaths [index];
				string assetPath = dl.url;

				float limitBefore = Mathf.Clamp01 ((float)index / (float)needDownload);
				float limitAfter = Mathf.Clamp01 ((float)(index + 1) / (float)needDownload);

				if (runtimeDict.ContainsKey (assetPath)) {
					percentFile = 1f;
					downloaded++;
					percent = limitAfter;
				} else {
					// e.g. "/a//b.png" becomes "a/b.png" before being appended to dlUrl.
					string dlPath = assetPath.Replace ("//", "/");
					if (dlPath.StartsWith ("/")) {
						dlPath = dlPath.Substring (1);
					}
					if (inOffice) {
						dlPath = officeUrl + dlPath;
					} else {
						dlPath = dlUrl + dlPath;
					}

					// Setting www before the Downloader's Start runs makes it poll this request
					// instead of opening its own.
					Downloader dlr = DLM.Queue (dlPath, null);
					dlr.www = new WWW (dlPath);
					percentFile = 0f;
					while (!dlr.isDone) {
						percentFile = dlr.percent;
						percent = Mathf.Lerp (limitBefore, limitAfter, percentFile);
						yield return DLM.EOF;
					}
					erroFlag |= dlr.isError;
					if (erroFlag) {
						break;
					}

					try {
						bool isZip = assetPath.Contains (".zip");
						if (isZip) {
							string cachePath = Application.temporaryCachePath + ("/zipped_file_" + index + ".zip");
							File.WriteAllBytes (cachePath, dlr.www.bytes);
							ZipUtil.Unzip (cachePath, Config.PersistentAssetsDirectory);
							File.Delete (cachePath);
						} else {

							// Images are decoded to check them; a null or 8x8 texture counts as
							// failure.
							if (dl.filename.EndsWith (".png") || dl.filename.EndsWith (".jpg") || dl.filename.EndsWith ("jpeg")) {
                                var tex = dlr.www.texture;
								erroFlag |= tex == null || (tex.width == 8 && tex.height == 8);
							}
							if (!erroFlag) {
								string filepath = Application.persistentDataPath + "/Assets/" + dl.filename;
								var info = new FileInfo (filepath);
								if (info.Exists) {
									info.Delete ();
								}
								if (!info.Directory.Exists) {
									info.Directory.Create ();
								}
								File.WriteAllBytes (filepath, dlr.www.bytes);
							}
						}

						if (!erroFlag) {
							// Saving dl.json after each success lets an interrupted run skip
							// finished URLs. This local pathHash shadows the field, which keeps
							// the asset.json path.
							string pathHash = Utility.sha1Hashed (assetPath);	//hash url
							runtimeDict [assetPath] = pathHash;
							File.WriteAllText (pathCrash, JsonMapper.ToJson (runtimeDict));
							Config.saveCurrentSetting ();
							downloaded++;
      						percent = limitAfter;
						}
					} catch {
						erroFlag = true;
						break;
					}
				}
				Resources.UnloadUnusedAssets ();
				yield return DLM.EOF;
				index++;
			}
			if (erroFlag) {
				yield return StartCoroutine (ShowRetryWarning ());
				yield return StartCoroutine (DownloadAssets (index, true));
				yield break;
			}
		}
	}
}
