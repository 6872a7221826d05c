/*
 * Uses the menu keeper, but its empty LoadTex means Awake loads nothing.
 */
using UnityEngine;
using LitJson;


public class BundleOfMenu : BundleOfTex
{
	public override BundleKeeper Keeper { get { return KeepMenu.GetInstance(); } }
	public override void LoadTex()
	{
	}
}
