/*
 * Maps target levels to material requirement data for one material type, built from a JSON array
 * of entries.
 */
using System.Collections.Generic;
using LitJson;

public class GodLevelUpMaterialTypeSetting
{
	protected string materialType;
	Dictionary<int, GodLevelMaterialData> dict_material;

	public GodLevelUpMaterialTypeSetting(SimpleJSON.JSONNode materialTypeNode, string materialType)
	{
		if (materialTypeNode != null) {
			this.materialType = materialType;

			dict_material = new Dictionary<int, GodLevelMaterialData> ();

			foreach (SimpleJSON.JSONNode node in materialTypeNode.AsArray) {
				GodLevelMaterialData data = new GodLevelMaterialData (node);
				// Each entry is keyed by its own TargetLevel, so two entries with the same target
				// level make Dictionary.Add throw.
				dict_material.Add (data.TargetLevel, data);
			}
		}
	}

	public string MaterialType
    {
        get{ return materialType; }
    }
	public GodLevelMaterialData getMaterialData(int targetLevel)
	{
		// Returns null when no entry exists for targetLevel. dict_material is created only when
		// the constructor receives a non-null node, so it must have got one before this is called.
		if (dict_material.ContainsKey (targetLevel) && dict_material [targetLevel].TargetLevel == targetLevel) {
			return dict_material [targetLevel];
		}
		return null;
	}
}
