/*
 * A battle plus boss HP, read as double then cast to long so large values fit.
 */
using SimpleJSON;

public class CooperationBattleInfo : GameEngine_Battle.BattleObject
{
	public long BossCurrentHP;
	public long TotalHP;

	public CooperationBattleInfo(JSONNode node) : base(node)
	{
		BossCurrentHP = (long)node["boss_current_hp"].AsDouble;
		TotalHP = (long)node["boss_total_hp"].AsDouble;
	}
}
