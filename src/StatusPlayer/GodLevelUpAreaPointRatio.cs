/*
 * Holds the ATK, HP and RHP ratios of one point within an area type, read from a JSON node. If the
 * area passed in is null, nothing is read and every field keeps its default.
 */
using System;
using LitJson;

public class GodLevelUpAreaPointRatio
{
	protected GodLevelUpAreaTypeSetting area;
	protected string pointId;
	protected float atkRatio;
	protected float hpRatio;
	protected float rhpRatio;
	public GodLevelUpAreaPointRatio(SimpleJSON.JSONNode pointRatioNode, GodLevelUpAreaTypeSetting area)
	{
		if (area != null)
		{
			string areaTypeId = pointRatioNode["area_type_id"].Value;
			// When the IDs differ, Area stays null, but the point ID and the ratios are still read
			// below.
			if (areaTypeId.Equals(area.AreaTypeID))
			{
				this.area = area;
			}
			// A key whose value is the literal text "null" is skipped, leaving the ratio at 0f.
			// caculateAreaRemain* then ignores a 0f ratio.
			if ((pointRatioNode["point_id"] != null) && (!pointRatioNode["point_id"].Value.Equals("null")))
			{
				pointId = pointRatioNode["point_id"].Value;
			}
			if ((pointRatioNode["atk"] != null) && (!pointRatioNode["atk"].Value.Equals("null")))
			{
				atkRatio = pointRatioNode["atk"].AsFloat;
			}
			if ((pointRatioNode["hp"] != null) && (!pointRatioNode["hp"].Value.Equals("null")))
			{
				hpRatio = pointRatioNode["hp"].AsFloat;
			}
			if ((pointRatioNode["rhp"] != null) && (!pointRatioNode["rhp"].Value.Equals("null")))
			{
				rhpRatio = pointRatioNode["rhp"].AsFloat;
			}
		}
	}

	public GodLevelUpAreaTypeSetting Area
    {
		get{ return area;	}
    }

	public string PointID
    {
		get	{ return pointId;	}
    }

	public float AtkRatio
    {
		get	{ return atkRatio;	}
    }

	public float HpRatio
    {
		get	{ return hpRatio;	}
    }

	public float RhpRatio
    {
		get	{ return rhpRatio;	}
    }

	public override string ToString ()
	{
		return string.Format ("PointRatio [PointID:{0}, ATK:{1} , HP:{2}, RHP:{3}]", pointId, atkRatio, hpRatio, rhpRatio);
	}
}
