/*
 * Swaps NGUI atlas references for atlases loaded from bundles in the atlas folder.
 * MapAtlas(string) derives a bundle key and two cache keys from the atlas name and serves cached
 * results from atlasDict. On a cache miss it loads the bundle and its plain and _Additive prefabs.
 * The UISprite, UIFont and UIAtlas overloads route through it and keep the original atlas when
 * nothing is found.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// NGUI Atlas 快取器
/// </summary>
public class KeepAtlas : BundleKeeper
{
	public override Dictionary<string, uint> CrcDict { get { return BundleManager.GetInstance().atlasCrc; } }
	public override string folder { get { return Config.PersistentAssetsDirectory + "/AssetBundles/atlas"; } }

	public Dictionary<string, UIAtlas> atlasDict = new Dictionary<string, UIAtlas>();
	public Dictionary<string, int> refDict = new Dictionary<string, int>();

	public static KeepAtlas GetInstance()
	{
		return BundleManager.GetInstance().keepAtlas;
	}

	public override IEnumerator StartDown()
	{
		// Only waits a frame; atlas bundles are loaded on demand by MapAtlas rather than by a
		// folder scan.
		yield return 0;
	}

	public override void UnloadAll()
	{
		base.UnloadAll();
		bindList.Clear();
		refDict.Clear();
		count = 0;
	}

	public static bool MapAtlas(UISprite sprite)
	{
		sprite.atlas = MapAtlas(sprite.atlas);
		return sprite.atlas != null;
	}

	/// <summary>
	/// 修改到 字型圖集
	/// </summary>
	/// <param name="font"></param>
	/// <returns></returns>
	public static bool MapAtlas(UIFont font)
	{
		font.atlas = MapAtlas(font.atlas);
		return font.atlas != null;
	}

	/// <summary>
	/// 修改 UIAtlas
	/// </summary>
	/// <param name="atlas"></param>
	/// <returns></returns>
	public static UIAtlas MapAtlas(UIAtlas atlas)
	{
		if (atlas != null)
		{
			var key = atlas.name;
			if (key.Equals("ui_download"))
			{
				return atlas;
			}
			// A null lookup falls back to the atlas passed in.
			return MapAtlas(key) ?? atlas;
		}
		return atlas;
	}

	/// <summary>
	/// 依名稱取得對應的 UIAtlas
	/// </summary>
	/// <param name="key"></param>
	/// <returns></returns>
	public static UIAtlas MapAtlas(string key)
	{
		//取得特殊屬性
		var isAdditive = key.EndsWith("_Additive");
		// The first _Additive, or else _ColorMaskWhite, and everything after it are cut off for
		// the bundle name. "Hero_Additive" and "Hero_ColorMaskWhite" both use the bundle hashed
		// from "Hero", while the cache keys hash the full name.
		var idAdditive = key.IndexOf("_Additive");
		if (idAdditive < 0)
		{
			idAdditive = key.IndexOf("_ColorMaskWhite");
		}
		var keyName = idAdditive < 0 ? key : key.Substring(0, idAdditive);
		var keyBundle = Utility.sha1Hashed(keyName);
		var keyAtlas = Utility.sha1Hashed(key);
		// For "Hero_Additive" this hashes "Hero_Additive_Additive", matching the
		// "Hero_Additive_Additive.prefab" loaded below.
		var keyAdditive = Utility.sha1Hashed(key + "_Additive");
		var cache = GetInstance();
		if ( ! isAdditive && cache.atlasDict.ContainsKey(keyAtlas) && cache.atlasDict[keyAtlas] != null)
		{
			return cache.atlasDict[keyAtlas];
		}
		else if (isAdditive && cache.atlasDict.ContainsKey(keyAdditive) && cache.atlasDict[keyAdditive] != null)
		{
			return cache.atlasDict[keyAdditive];
		}
		try
		{
			AssetBundle b = null;
			if (cache.bundles.ContainsKey(keyBundle))
			{
				b = cache.bundles[keyBundle];
			}
			if (b == null)
			{
				//嘗試直接載入
				var p = Config.PersistentAssetsDirectory + "/AssetBundles/atlas/" + keyBundle + ".unity3d";
				if (File.Exists(p))
				{
					var bytes = File.ReadAllBytes(p);
					// A bundle read this way is stored in bundles below, so later lookups reuse
					// it.
					b = AssetBundle.CreateFromMemoryImmediate(bytes);
				}
			}
			if (b != null)
			{
				cache.bundles[keyBundle] = b;
				GameObject o = null;
				//載入一般圖集 Prefab
				o = b.LoadAsset<GameObject>(key + ".prefab");

				if (o != null)
				{
					cache.atlasDict[keyAtlas] = o.GetComponent<UIAtlas>();
				}
				else
				{
					cache.atlasDict[keyAtlas] = null;
				}
				//載入特效圖集 Prefab
				o = b.LoadAsset<GameObject>(key + "_Additive.prefab");

				if (o != null)
				{
					cache.atlasDict[keyAdditive] = o.GetComponent<UIAtlas>();
				}
				else
				{
					// Without an _Additive prefab, the additive slot reuses the plain atlas, so
					// both cache keys resolve.
					cache.atlasDict[keyAdditive] = cache.atlasDict[keyAtlas];
				}
				if (isAdditive)
				{
					if (cache.atlasDict[keyAdditive] != null)
					{
						return cache.atlasDict[keyAdditive];
					}
				}
				else if (cache.atlasDict[keyAtlas] != null)
				{
					return cache.atlasDict[keyAtlas];
				}
			}
		}
		catch
		{
		}
		// Reached when no bundle loads, the wanted prefab is missing, or an exception was caught
		// above; the UIAtlas overload then keeps the original atlas.
		return null;
	}
}
