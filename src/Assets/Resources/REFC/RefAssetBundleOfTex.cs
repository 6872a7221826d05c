/*
 * Puts one bundled texture on a UITexture at Awake. LoadTex first checks the keeper's texture
 * cache by asset path. Otherwise it loads the bundle named by file from the keeper's folder if
 * needed, then loads and caches the asset. Subclasses pick the keeper.
 */
using UnityEngine;
using LitJson;

/// <summary>
/// asset bundle 抓取類別
/// </summary>
public abstract class BundleOfTex : MonoBehaviour 
{
	[Header("Image")]
	public UITexture ui;

    public string file = string.Empty;
    public string asset = string.Empty;
	public abstract BundleKeeper Keeper { get; }

	void OnDestroy()
	{
        if (ui != null)
        {
            ui.mainTexture = null;
        }
	}

	void Awake()
	{
		if (ui == null)
		{
			return;
		}
		LoadTex();
	}

    [ContextMenu("Load")]
    public virtual void LoadTex()
	{
		var keeper = Keeper;
		if (keeper.texDict.ContainsKey(asset))
		{
			ui.mainTexture = keeper.texDict[asset];
			return;
		}
		else if ( ! keeper.bundles.ContainsKey(file))
		{
			// Reload leaves bundles unchanged when the file is missing, so the check below then
			// skips loading.
			keeper.Reload(file, Keeper.folder + "/" + file + ".unity3d");
		}
		if (keeper.bundles.ContainsKey(file))
		{
			var bundle = keeper.bundles[file];
			var tex = bundle.LoadAsset<Texture2D>(asset);
			ui.mainTexture = keeper.texDict[asset] = tex;
		}
	}
}
