/*
 * Keeps downloaded asset bundles in step with server manifests, where each category manifest is
 * JSON mapping bundle names to CRC values. DownloadJson fetches them all. When every one passes
 * the brace check, AnalysisJson fills the matching Crc dictionary with entries that differ from
 * the bundle.json cached in that category's folder, and downNeed totals them. DownloadALL must run
 * next, while the manifest texts are still held: it downloads each listed bundle, writes a
 * category's bundle.json only if all of its bundles succeeded, then replaces each Crc dictionary
 * with the full manifest and drops the texts.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using LitJson;
using Debug = UnityEngine.Debug;

public class BundleManager : MonoBehaviour
{
	/// <summary>
	/// downNeed is set from the diff, and downloaded counts handled entries, deletions included.
	/// </summary>
	public int downNeed = 0;
	public int downloaded = 0;
	public float downPercent = 0;
	public bool downShow = false;
	public string bundleFolder = string.Empty;
	public string url = string.Empty;
	public bool hasJson = false;

	/// <summary>
	/// Result slot shared with DownloadJson(string); read only after that coroutine finishes.
	/// </summary>
	string jsonTemp = string.Empty;
	/// <summary>
	/// Manifest text per category, keyed "Atlas", "Font", "MenuUI", "BattleUI", "BattleBG", "Sound"
	/// and "Gods".
	/// </summary>
	Dictionary<string, string> json = new Dictionary<string, string>();

	public Dictionary<string, uint> atlasCrc = new Dictionary<string, uint>();
	public Dictionary<string, uint> fontCrc = new Dictionary<string, uint>();
	public Dictionary<string, uint> MenuUICrc = new Dictionary<string, uint>();
	public Dictionary<string, uint> battleUICrc = new Dictionary<string, uint>();
	public Dictionary<string, uint> battleBGCrc = new Dictionary<string, uint>();
	public Dictionary<string, uint> soundCrc = new Dictionary<string, uint>();
	public Dictionary<string, uint> godCrc = new Dictionary<string, uint>();
	public Dictionary<string, uint> petCrc = new Dictionary<string, uint>();

	public KeepAtlas keepAtlas;
	public KeepFont keepFont;
	public KeepMenu keepMenu;
	public KeepBattle keepBattle;

	public static BundleManager instance = null;

	/// <summary>
	/// 取得物件
	/// </summary>
	/// <returns></returns>
	public static BundleManager GetInstance()
	{
		// Reuses a component already in the scene; otherwise builds one with its four keepers on
		// the same object.
		if (instance == null)
		{
			instance = FindObjectOfType<BundleManager>();
		}
		if (instance == null)
		{
			var o = new GameObject("BundleManager");
			instance = o.AddComponent<BundleManager>();
			o.transform.SetParent(null);
			instance.keepAtlas = o.AddComponent<KeepAtlas>();
			instance.keepFont = o.AddComponent<KeepFont>();
			instance.keepMenu = o.AddComponent<KeepMenu>();
			instance.keepBattle = o.AddComponent<KeepBattle>();
		}
		// Runs on every call, so the manager survives scene loads however it was found.
		DontDestroyOnLoad(instance.gameObject);
		string server = string.Empty;
		if (Debug.isDebugBuild)
		{
			if (string.IsNullOrEmpty(Network.player.ipAddress) || Network.player.ipAddress.StartsWith("192.168.10"))
			{
				server = "http://" + APIPath.MAIN_DOMAIN + "/user/builder";
			}
			else
			{
				server = "http://" + APIPath.MAIN_DOMAIN + "/user/builder";
			}
		}
		else
		{
			server = "http://" + APIPath.MAIN_DOMAIN + "/user/builder";
		}
		// Only Android and iOS get a url. Elsewhere url keeps its prior value, which starts empty,
		// and DownloadJson then skips all downloads.
		if (Application.platform == RuntimePlatform.Android)
		{
			instance.url = server + "/ab03_android";
		}
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			instance.url = server + "/ab03_ios";
		}
		return instance;
	}

	/// <summary>
	/// 清空
	/// </summary>
	internal void UnloadAll()
	{
		if (keepAtlas != null)
		{
			keepAtlas.UnloadAll();
		}
		if (keepFont != null)
		{
			keepFont.UnloadAll();
		}
		if (keepMenu != null)
		{
			keepMenu.UnloadAll();
		}
		if (keepBattle != null)
		{
			keepBattle.UnloadAll();
		}
	}

	public void DownloadReset()
	{
		jsonTemp = string.Empty;
		hasJson = false;
		json.Clear();
		atlasCrc.Clear();
		fontCrc.Clear();
		MenuUICrc.Clear();
		battleUICrc.Clear();
		battleBGCrc.Clear();
		soundCrc.Clear();
		godCrc.Clear();
		petCrc.Clear();
	}

	bool IsJson(string s)
	{
		return !string.IsNullOrEmpty(s) && s.StartsWith("{") && s.EndsWith("}");
	}

	public IEnumerator DownloadJson()
	{
		// The response text decides whether url is rebuilt for the platform; a failed request
		// leaves url as GetInstance set it.
		var w3 = new WWW("http://" + APIPath.MAIN_DOMAIN + "/user/builder/getip.php");
		yield return w3;
		if (string.IsNullOrEmpty(w3.error))
		{
			var s = w3.text.Trim();
			if (s == "203.0.113.20")
			{
				if (Application.platform == RuntimePlatform.Android)
				{
					instance.url = "http://" + APIPath.MAIN_DOMAIN + "/user/builder/ab03_android";
				}
				else if (Application.platform == RuntimePlatform.IPhonePlayer)
				{
					instance.url = "http://" + APIPath.MAIN_DOMAIN + "/user/builder/ab03_ios";
				}
			}
		}
		// Starts true only when there is a url; each manifest check below can clear it.
		hasJson = ! string.IsNullOrEmpty(url);
		bundleFolder = Config.PersistentAssetsDirectory + "/AssetBundles";
		if ( ! string.IsNullOrEmpty(url))
		{
			// yield return StartCoroutine waits for the fetch, so jsonTemp holds this manifest
			// before it is stored.
			yield return StartCoroutine(DownloadJson(url + "/atlas/" + Config.BuildVersion + ".json"));
			if (IsJson(jsonTemp))
			{
				json["Atlas"] = jsonTemp;
			}
			else if ( ! IsJson(jsonTemp))
			{
				// Falls back to the unversioned atlas manifest when the one for
				// Config.BuildVersion is missing or not brace-wrapped.
				yield return StartCoroutine(DownloadJson(url + "/atlas/atlas.json"));
				json["Atlas"] = jsonTemp;
			}

			yield return StartCoroutine(DownloadJson(url + "/font/font.json"));
			json["Font"] = jsonTemp;
			yield return StartCoroutine(DownloadJson(url + "/menu/menu.json"));
			json["MenuUI"] = jsonTemp;
			yield return StartCoroutine(DownloadJson(url + "/battleui/battleui.json"));
			json["BattleUI"] = jsonTemp;
			yield return StartCoroutine(DownloadJson(url + "/battlebg/battlebg.json"));
			json["BattleBG"] = jsonTemp;
			yield return StartCoroutine(DownloadJson(url + "/sound/sound.json"));
			json["Sound"] = jsonTemp;
			yield return StartCoroutine(DownloadJson(url + "/gods/gods.json"));
			json["Gods"] = jsonTemp;
			bool isJson = false;
			foreach (var pair in json)
			{
				// Any empty or non-brace manifest makes hasJson false, and then no Crc dictionary
				// is filled.
				hasJson &= isJson = IsJson(pair.Value);
			}
		}
		if (hasJson)
		{
			//填入 Json Crc Dict
			AnalysisJson(atlasCrc, json["Atlas"], bundleFolder + "/atlas/bundle.json");
			AnalysisJson(fontCrc, json["Font"], bundleFolder + "/font/bundle.json");
			AnalysisJson(MenuUICrc, json["MenuUI"], bundleFolder + "/menu/bundle.json");
			AnalysisJson(battleUICrc, json["BattleUI"], bundleFolder + "/battleui/bundle.json");
			AnalysisJson(battleBGCrc, json["BattleBG"], bundleFolder + "/battlebg/bundle.json");
			AnalysisJson(soundCrc, json["Sound"], bundleFolder + "/sound/bundle.json");
			AnalysisJson(godCrc, json["Gods"], bundleFolder + "/gods/bundle.json");
			// Counts the entries to fetch or delete across all categories.
			downNeed = 0;
			downNeed += atlasCrc.Count;
			downNeed += fontCrc.Count;
			downNeed += MenuUICrc.Count;
			downNeed += battleUICrc.Count;
			downNeed += battleBGCrc.Count;
			downNeed += soundCrc.Count;
			downNeed += godCrc.Count;
			downNeed += petCrc.Count;
		}
	}

	public IEnumerator DownloadJson(string jsonUrl)
	{
		var w3 = new WWW(jsonUrl);
		yield return w3;
		var tmp = w3.text;
		// Accepts only text wrapped in braces; anything else is stored as empty.
		if( ! string.IsNullOrEmpty(tmp) && tmp.StartsWith("{") && tmp.EndsWith("}"))
		{
			jsonTemp = tmp;
		}
		else
		{
			jsonTemp = string.Empty;
		}
	}

	void AnalysisJson(Dictionary<string, uint> dict, string json, string path)
	{
		dict.Clear();
		// A missing cache counts as "{}", so every server entry is listed unless the server text
		// is itself "{}".
		var cache =  File.Exists(path) ? File.ReadAllText(path) : "{}";
		// Identical text means nothing changed, and the dictionary stays empty.
		if ( ! json.Equals(cache))
		{
			var a = LitJson.JsonMapper.ToObject<Dictionary<string, uint>>(json);
			var b = LitJson.JsonMapper.ToObject<Dictionary<string, uint>>(cache);
			foreach( var pair in a)
			{
				var key = pair.Key;
				// Example: server {"a":5,"b":0} against cache {"a":5} lists only b, with value 0.
				// Names present only in the cache are not listed.
				if (b.ContainsKey(key) && b[key].Equals(a[key]))
				{
					continue;
				}
				dict[key] = pair.Value;
            }
		}
	}

	public IEnumerator DownloadALL(bool fake)
	{
		downloaded = 0;
		downPercent = 0;
		downShow = false;
		// With fake set, nothing is fetched, but the dictionaries are still reset below.
		if ( ! fake)
		{
			yield return StartCoroutine(DownloadBundle(atlasCrc, "atlas", json["Atlas"]));

			yield return StartCoroutine(DownloadBundle(fontCrc, "font", json["Font"]));

			yield return StartCoroutine(DownloadBundle(MenuUICrc, "menu", json["MenuUI"]));

			yield return StartCoroutine(DownloadBundle(battleUICrc, "battleui", json["BattleUI"]));

			yield return StartCoroutine(DownloadBundle(battleBGCrc, "battlebg", json["BattleBG"]));

			yield return StartCoroutine(DownloadBundle(soundCrc, "sound", json["Sound"]));

			yield return StartCoroutine(DownloadBundle(godCrc, "gods", json["Gods"]));
		}

		// After this, each Crc dictionary holds the full manifest rather than only the changes.
		// This step needs json still filled, since a missing key throws KeyNotFoundException.
		atlasCrc = new Dictionary<string, uint>(JsonMapper.ToObject<Dictionary<string, uint>>(json["Atlas"]));
		fontCrc = new Dictionary<string, uint>(JsonMapper.ToObject<Dictionary<string, uint>>(json["Font"]));
		MenuUICrc = new Dictionary<string, uint>(JsonMapper.ToObject<Dictionary<string, uint>>(json["MenuUI"]));
		battleUICrc = new Dictionary<string, uint>(JsonMapper.ToObject<Dictionary<string, uint>>(json["BattleUI"]));
		battleBGCrc = new Dictionary<string, uint>(JsonMapper.ToObject<Dictionary<string, uint>>(json["BattleBG"]));
		soundCrc = new Dictionary<string, uint>(JsonMapper.ToObject<Dictionary<string, uint>>(json["Sound"]));
		godCrc = new Dictionary<string, uint>(JsonMapper.ToObject<Dictionary<string, uint>>(json["Gods"]));
		json.Clear();
		Resources.UnloadUnusedAssets();
	}

	public IEnumerator BindBundles()
	{
		// Waits one frame, then drops the manifest texts and unloads unused assets.
		yield return 0;
		json.Clear();
		Resources.UnloadUnusedAssets();
	}

	public IEnumerator DownloadBundle(Dictionary<string, uint> crcDict, string name, string json)
	{
		var done = true;
		var folder = Path.Combine(bundleFolder, name);
		Directory.CreateDirectory(folder);
		if (crcDict != null && crcDict.Count > 0)
		{
			foreach (var pair in crcDict)
			{
				var hash = pair.Key;
				var crc = pair.Value;
				var path = string.Format("{0}/{1}.unity3d", folder, hash);
				// A CRC of 0 marks a bundle for removal: the local file is deleted and the entry
				// counts as handled.
				if (crc == 0)
				{
					if (File.Exists(path))
					{
						File.Delete(path);
					}
					downloaded++;
					continue;
				}
				var urlBundle = string.Format("{0}/{1}/{2}.unity3d", url, name, hash);
				if (Debug.isDebugBuild)
				{
					Debug.Log("Download bundle:" + urlBundle);
				}
				var w3 = new WWW(urlBundle);
				var downTime = Time.time;
				while ( ! w3.isDone)
				{
					// downShow turns true only after half a second on one bundle, and downPercent
					// is that bundle's progress from 0 to 1.
					downShow = (Time.time - downTime).CompareTo(0.5f) >= 0;
					downPercent = w3.progress;
					yield return DLM.EOF;
				}
				// done stays false once any request in this category fails.
				done &= string.IsNullOrEmpty(w3.error);
				if (done && w3 != null && w3.bytes.Length > 0)
				{
					File.WriteAllBytes(path, w3.bytes);
					downloaded++;
				}
				else
				{
					done = false;
				}
			}
		}
		// bundle.json is written only after a fully successful category, so after any failure the
		// next AnalysisJson diff lists the same entries again.
		if (done)
		{
			var path = string.Format("{0}/bundle.json", folder);
			File.WriteAllText(path, json, Encoding.UTF8);
		}
	}

	/// <summary>
	/// 重新對應 Keeper 會呼叫此函式
	/// </summary>
	public void Remapping()
	{
		StartCoroutine(coRemapping());
	}

	IEnumerator coRemapping()
	{
		yield return 0;
	}
}
