/*
 * Declares an empty player class and the string keys under which player progress is stored in
 * server meta data.
 */
using UnityEngine;

public class EPlayer {
}

public class PlayerMetaKey
{
	public static readonly string COMPLETED_BATTLE = "completed_battle_id";
	public static readonly string GACHA_DRAW_COUNT = "gachapon_gem_count";
	
	public static readonly string TUTORIAL_STEP_RECORD_KEY = "tutorial_step";
}
