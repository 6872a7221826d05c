/*
 * Static scale targets and timing values for UI tweens, grouped by effect; each scale vector
 * enlarges X and Y by 15% and sets Z to zero.
 */
using UnityEngine;

public class EAnimation
{
	public static readonly Vector3 BATTLE_SELECTION_NEW_ICON_SCALE = new Vector3(1.15f, 1.15f, 0);
	public static readonly float BATTLE_SELECTION_NEW_ICON_SCALE_TWEEN_DURATION = 0.4f;

	public static readonly Vector3 ARROW_CONTROLLER_ARROW_SCALE = new Vector3(1.15f, 1.15f, 0);
	public static readonly float ARROW_CONTROLLER_ARROW_SCALE_TWEEN_DURATION = 0.6f;

	public static readonly float SUMMON_RESULT_AUTO_REVEAL_ICON_DELAY = 0.6f;

	public static readonly float SEND_AP_REWARD_FLOAT_TEXT_DURATION = 0.3f;

	public static readonly Vector3 PET_IN_USE_LABEL_SCALE = new Vector3(1.15f, 1.15f, 0);
	public static readonly float PET_IN_USE_LABEL_TWEEN_DURATION = 0.6f;
}
