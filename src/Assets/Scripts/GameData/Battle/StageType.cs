/*
 * Stage kinds; BattleObject maps its battle_type string onto these.
 */
namespace GameEngine_Battle
{
	public enum StageType { Story, Normal, Elite, Evo, Coop, GuildCoop, Event }
}
