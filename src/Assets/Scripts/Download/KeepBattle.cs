/*
 * Bundle keeper for battle UI bundles, added on demand to BundleManager's object, with CRCs from
 * battleUICrc and files under AssetBundles/battleui.
 */
using System.Collections.Generic;

using Ace;
using Ace.Solver;

public class KeepBattle : BundleKeeper {

	public static KeepBattle GetInstance()
	{
		BundleManager bm = BundleManager.GetInstance();
		return bm.gameObject.AddMissingComponent<KeepBattle>();
	}

	override public Dictionary<string, uint> CrcDict
	{
		get
		{
			return BundleManager.GetInstance().battleUICrc;
		}
	}

	override public string folder
	{
		get
		{
			return Config.PersistentAssetsDirectory + "/AssetBundles/battleui";
		}
	}
}
