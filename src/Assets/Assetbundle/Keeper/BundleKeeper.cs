/*
 * Holds asset bundles loaded from one folder, keyed by file name without the .unity3d extension,
 * plus a texture cache keyed by asset path. Subclasses supply the folder and a CRC table.
 * StartDown scans the folder once, Reload loads a single file, and the getters read from the
 * loaded bundles. UnloadAll, which also runs when the component is destroyed, unloads every bundle
 * and resets the flags.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Text;

public abstract class BundleKeeper : MonoBehaviour {
	public bool isDown = false;
	public int count = 0;

	public abstract Dictionary<string, uint> CrcDict { get;  }

	public abstract string folder { get;  }

	public AssetBundle this[string key]
	{
		get
		{
			return bundles.ContainsKey(key) ? bundles[key] : null;
		}
		private set
		{
			bundles[key] = value;
		}
	}
	public bool downAll = true;
	public List<string> bindList = new List<string>();
	public Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();
	public Dictionary<string, Texture2D> texDict = new Dictionary<string, Texture2D>();

	/// <summary>
	/// 開始載入
	/// </summary>
	/// <returns></returns>
	public virtual IEnumerator StartDown()
	{
		DirectoryInfo dir = new DirectoryInfo(folder);
		if (dir.Exists)
		{
			var list = dir.GetFiles("*.unity3d");
			foreach (var f in list)
			{
				// Drops the 8-character ".unity3d" extension, so "abc.unity3d" becomes the key
				// "abc".
				var key = f.Name.Substring(0, f.Name.Length - 8);
				if ( ! bundles.ContainsKey(key))
				{
					// Keys that are already loaded are skipped, and each new load is followed by
					// one frame of waiting.
					Reload(key, f.FullName);
					yield return null;
				}
			}
			isDown = true;
			// count is the number of files found, including ones loaded earlier; both fields stay
			// unchanged when the folder is missing.
			count = list.Length;
		}
	}

	void OnDestroy()
	{
		UnloadAll();
	}

	/// <summary>
	/// 重新載入 bundle
	/// </summary>
	/// <param name="key"></param>
	/// <param name="path"></param>
	public void Reload(string key, string path)
	{
		if (File.Exists(path))
		{
			var data = File.ReadAllBytes(path);
			if (data != null && data.Length > 0)
			{
				var bundle = AssetBundle.CreateFromMemoryImmediate(data);
				// If no bundle is created, any earlier entry for the key stays in place.
				if (bundle != null)
				{
					bundles[key] = bundle;
				}
			}
		}
	}

	/// <summary>
	/// 清空
	/// </summary>
	public virtual void UnloadAll()
	{
		foreach (var pair in bundles)
		{
			if (pair.Value != null)
			{
				// Unload(true) also releases assets already loaded from the bundle, which is why
				// texDict is cleared below.
				pair.Value.Unload(true);
			}
		}
		bundles.Clear();
		texDict.Clear();
		isDown = false;
		count = 0;
	}

	[ContextMenu("Print All Path")]
	public void PrintAllPath()
	{
		foreach (var pair in bundles)
		{
			var sb = new StringBuilder();
			var key = pair.Key;
			sb.AppendLine("Bundle:" + key);
			var list = pair.Value.GetAllAssetNames();
			foreach (var path in list)
			{
				sb.AppendLine(path);
			}
			Debug.Log(sb.ToString());
		}
	}

	/// <summary>
	/// 取得貼圖
	/// </summary>
	/// <param name="key"></param>
	/// <param name="path"></param>
	/// <returns></returns>
	public Texture2D GetTexture(string key, string path)
	{
		// The cache is keyed by path alone, and a null load result is stored too, so later calls
		// return it without trying again.
		if (texDict.ContainsKey(path))
		{
			return texDict[path];
		}
		else if (bundles.ContainsKey(key))
		{
			var tex = bundles[key].LoadAsset<Texture2D>(path);
			texDict[path] = tex;
			return tex;
		}
		return null;
	}

	/// <summary>
	/// 取得 sprite
	/// </summary>
	/// <param name="key"></param>
	/// <param name="path"></param>
	/// <returns></returns>
	public Sprite GetSprite(string key, string path)
	{
		if ( ! bundles.ContainsKey(key))
		{
			return null;
		}
		var texture = bundles[key].LoadAsset<Texture2D>(path);
		if (texture != null)
		{
			// Nothing is cached here: each call creates a new full-size sprite with a centered
			// pivot.
			return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		}
		return null;
	}
}
