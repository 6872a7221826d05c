/*
 * Texture binder whose bundles and texture cache come from KeepBattle.GetInstance().
 */
using UnityEngine;
using LitJson;


public class BundleOfBattle : BundleOfTex
{
    public override BundleKeeper Keeper { get { return KeepBattle.GetInstance(); } }
}
