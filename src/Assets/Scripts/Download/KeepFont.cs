/*
 * Supplies font textures from asset bundles in the persistent font folder, caching bundles and
 * textures under the SHA-1 hash of the material name. MapFont puts the texture from LoadTexture on
 * a font's material. LoadTexture tries the texture cache, then an already loaded bundle, then
 * reads the bundle file from disk. StartDown downloads nothing, and UnloadAll also clears
 * bindList, refDict and count.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

using Ace;
using Ace.Solver;

public class KeepFont : BundleKeeper {

	public Dictionary<string, Font> ttf = new Dictionary<string, Font> ();
	public List<UIFont> fontList = new List<UIFont> ();
	public Dictionary<string, int> refDict = new Dictionary<string, int> ();

	public static KeepFont GetInstance()
	{
		return BundleManager.GetInstance().keepFont;
	}

	override public Dictionary<string, uint> CrcDict
	{
		get
		{
			return BundleManager.GetInstance().fontCrc;
		}
	}

	override public string folder
	{
		get
		{
			return Config.PersistentAssetsDirectory + "/AssetBundles/font";
		}
	}

	override public IEnumerator StartDown()
	{
		yield return 0;
	}

	override public void UnloadAll()
	{
		base.UnloadAll();
		bindList.Clear();
		refDict.Clear();
		count = 0;
	}

	internal static bool MapFont(UIFont font)
	{
		if (font.material != null) {
			font.material.mainTexture = LoadTexture(font.material);
			return font.material.mainTexture != null;
		}
		return false;
	}

	private static Texture LoadTexture(Material material)
	{
		if (material != null) {
			string name = material.name;
			// Stripping _Additive makes an additive material share the plain one's bundle; e.g.
			// "title_Additive" is looked up as "title".
			bool additive = name.EndsWith("_Additive");
			name = name.Replace("_Additive", string.Empty);
			if (name.Equals("ui_download")) {
				return material.mainTexture;
			}
			string hash = Utility.sha1Hashed(name);
			KeepFont keeper = GetInstance();
			if (keeper.texDict.ContainsKey(hash) && keeper.texDict[hash] != null) {
				return keeper.texDict[hash];
			}
			try {
				string path = Config.PersistentAssetsDirectory + "/AssetBundles/font/" + hash + ".unity3d";
				if (keeper.bundles.ContainsKey(hash) && keeper.bundles[hash] != null) {
					Texture2D loaded = keeper.bundles[hash].LoadAsset<Texture2D>(name + ".png");
					keeper.texDict[hash] = loaded;
					return loaded;
				}
				// Disk is read only when no entry exists for the hash; an entry holding null, or
				// any exception, returns null.
				if (!keeper.bundles.ContainsKey(hash) && File.Exists(path)) {
					byte[] bytes = File.ReadAllBytes(path);
					AssetBundle bundle = AssetBundle.CreateFromMemoryImmediate(bytes);
					keeper.bundles[hash] = bundle;
					Texture2D tex = bundle.LoadAsset<Texture2D>(name + ".png");
					keeper.texDict[hash] = tex;
					return tex;
				}
			} catch {
			}
		}
		return null;
	}
}
