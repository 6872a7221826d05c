// Progress through the prologue (user guide) battles.
public class UserGuideManager
{
    private static UserGuideManager _current;
    public static UserGuideManager CurrentGuideManager
    {
        get
        {
            if (_current == null) _current = new UserGuideManager();
            return _current;
        }
    }

    public int FinishedBattleCount;

    // A prologue battle won: the device counts it (the story stage the intro and the map read) and the map opens the next.
    public void BattleWon()
    {
        Config.CurrentUserData[ConfigKey.kTutorialStoryStage] = (++FinishedBattleCount).ToString();
        Config.saveCurrentUserData();
        MainGameController.RunningGame.SwitchToLevelAsyncly(GameSceneLevel.MainGame_UserGuideScene);
    }
}
