/*
 * Names, offsets and an alpha for the pet holders and the player pet grid; the vectors are static
 * readonly since a Vector3 cannot be const.
 */
using UnityEngine;

public static class ECoreGameComp
{
	public const string PET_HOLDER_NAME = "PetHoldPlayers";
	public const string PET_ENEMY_HOLDER_NAME = "PetHoldEnemys";
	public const int PET_HOLDER_ORI_LOCATION = 400;
	public const int PLAYER_PET_GRID_CHILD_X_POS = 90;
	public const float PLAYER_PET_GRID_ALPHA = 0.5f;
	public static readonly Vector3 PLAYER_PET_GRID_ORI_LOCATION = new Vector3(-800f, 0f, 0f);
	public static readonly Vector3 PLAYER_PET_GRID_TWEEN_START_POS = new Vector3(-180f, 0f, 0f);
}
