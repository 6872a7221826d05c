/// <summary>
/// Scene levels; MainGameMono loads each one by its member name.
/// </summary>
public enum GameSceneLevel
{
	GameLogin,
	Intro,
	MainGame_UserGuideScene,
	MainGameScene,
	Game_LinkMatch,
	Game_LinkMatch_UserGuide_v2,
	Game_PVP,
}
