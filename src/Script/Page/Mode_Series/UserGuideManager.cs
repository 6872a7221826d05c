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
}
