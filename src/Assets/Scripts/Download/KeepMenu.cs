/*
 * Same keeper pattern for menu UI bundles: CRCs from MenuUICrc, files under AssetBundles/menu,
 * component added to BundleManager's object on demand.
 */
using System.Collections.Generic;


using Ace;
using Ace.Solver;

public class KeepMenu : BundleKeeper {

	public static KeepMenu GetInstance()
	{
		BundleManager bm = BundleManager.GetInstance();
		return bm.gameObject.AddMissingComponent<KeepMenu>();
	}

	override public Dictionary<string, uint> CrcDict
	{
		get
		{
			return BundleManager.GetInstance().MenuUICrc;
		}
	}

	override public string folder
	{
		get
		{
			return Config.PersistentAssetsDirectory + "/AssetBundles/menu";
		}
	}
}
