/*
 * Indexes one area type's point ratios by point id, built from each child of the given node.
 * Ratios with no PointID are dropped, and a later duplicate id replaces the earlier one.
 */
using System.Collections.Generic;
using SimpleJSON;

public class GodLevelUpAreaTypeSetting
{
	protected string areaTypeId;
	Dictionary<string, GodLevelUpAreaPointRatio> dict_pointRatio = new Dictionary<string, GodLevelUpAreaPointRatio>();

	public GodLevelUpAreaTypeSetting(JSONNode areaTypeNode, string areaTypeId)
	{
		this.areaTypeId = areaTypeId;
		if (areaTypeNode != null)
		{
			foreach (JSONNode node in areaTypeNode)
			{
				GodLevelUpAreaPointRatio ratio = new GodLevelUpAreaPointRatio(node, this);
				if (ratio.PointID != null)
					dict_pointRatio[ratio.PointID] = ratio;
			}
		}
	}

	public string AreaTypeID
	{
		get { return areaTypeId; }
	}

	public GodLevelUpAreaPointRatio getPointRatio(string pointId)
	{
		GodLevelUpAreaPointRatio ratio;
		// An unknown id gives null. A null id makes TryGetValue throw.
		return dict_pointRatio.TryGetValue(pointId, out ratio) ? ratio : null;
	}
}
