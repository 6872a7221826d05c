/*
 * Kinds of material, with NO_TYPE first as value 0.
 */
namespace GameEngine_Battle
{
	public enum MaterialType { NO_TYPE, COINS, EXP, Item, Pet }
}
