/*
 * Maps tutorial steps to the data that records whether they are complete: a battle ID for battle
 * steps and a player meta key for steps tracked in server meta. Both methods return an empty
 * string for any step they do not list.
 */
using UnityEngine;

public class TutorialHelper
{
	/// <summary>
	/// Only the battle steps listed here get an ID. Every other step, such as DrawPet or
	/// Stage3EliteBattle, returns an empty string.
	/// </summary>
	public static string GET_TUTORIAL_BATTLE_ID(TutorialStepID StepID)
	{
		string BattleId = string.Empty;
		switch (StepID)
		{
			case TutorialStepID.Stage1Battle1:
				BattleId = ETutorial.TUTORIAL_MAP_1_POINT_1_STAGE_1_ID;
				break;
			
			case TutorialStepID.Stage2Battle1:
				BattleId = ETutorial.TUTORIAL_MAP_1_POINT_2_STAGE_1_ID;
				break;
			
			case TutorialStepID.Stage2Battle2:
				BattleId = ETutorial.TUTORIAL_MAP_1_POINT_2_STAGE_2_ID;
				break;
			
			case TutorialStepID.Stage3Battle1:
				BattleId = ETutorial.TUTORIAL_MAP_1_POINT_3_STAGE_1_ID;
				break;
			
			case TutorialStepID.Stage3Battle2:
				BattleId = ETutorial.TUTORIAL_MAP_1_POINT_3_STAGE_2_ID;
				break;
			
			case TutorialStepID.Stage4Battle1:
				BattleId = ETutorial.TUTORIAL_MAP_1_POINT_4_STAGE_1_ID;
				break;
			
			case TutorialStepID.Stage5Battle1:
				BattleId = ETutorial.TUTORIAL_MAP_1_POINT_5_BATTLE_1_ID;
				break;
			
			case TutorialStepID.Stage5Battle2:
				BattleId = ETutorial.TUTORIAL_MAP_1_POINT_5_BATTLE_2_ID;
				break;
			
			case TutorialStepID.Stage6Battle1:
				BattleId = ETutorial.TUTORIAL_MAP_1_POINT_6_BATTLE_1_ID;
				break;
			
			case TutorialStepID.Stage10Battle1:
				BattleId = ETutorial.TUTORIAL_MAP_1_POINT_10_BATTLE_1_ID;
				break;
			// This case maps a map-2 step, while all the cases above use map-1 IDs.
			case TutorialStepID.Map2Point3Stage2:
				BattleId = ETutorial.TUTORIAL_MAP_2_POINT_3_BATTLE_2_ID;
				break;
		}
		
		return BattleId;
	}
	
	/// <summary>
	/// Battle steps map to the completed-battle key and DrawPet to the draw-count key. This list
	/// differs from the one above: it includes Stage13, Stage15 and Stage18 but not Stage2Battle2,
	/// Stage3Battle2 or Stage5Battle2.
	/// </summary>
	public static string GET_META_KEY(TutorialStepID StepID)
	{
		string MetaKey = string.Empty;
		switch (StepID)
		{
			case TutorialStepID.Stage1Battle1:
			case TutorialStepID.Stage2Battle1:
			case TutorialStepID.Stage4Battle1:
			case TutorialStepID.Stage5Battle1:
			case TutorialStepID.Stage6Battle1:
			case TutorialStepID.Stage13Battle1:
			case TutorialStepID.Stage15Battle1:
			case TutorialStepID.Stage3Battle1:
			case TutorialStepID.Stage10Battle1:
			case TutorialStepID.Stage18Battle1:
						MetaKey = PlayerMetaKey.COMPLETED_BATTLE;
						break;
			
			case TutorialStepID.DrawPet:
						MetaKey = PlayerMetaKey.GACHA_DRAW_COUNT;
						break;
		}
		return MetaKey;
	}
}
