/// <summary>
/// Shared battle constants: board columns and rows, and a damage factor.
/// </summary>
public static class ECoreGame
{
	public const int GAME_TILE_COLUMN = 7;
	public const int GAME_TILE_ROW = 5;
	public const float DARK_PET_DAMAGE_FACTOR = 1.5f;
}
