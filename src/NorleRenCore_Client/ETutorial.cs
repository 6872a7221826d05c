// Battle ids of the tutorial battles (map / point / battle) and the pet level the level-up guide asks for.
public class ETutorial
{
    /// <summary>
    /// The ids are strings and are not contiguous (2 and 8 are absent between them), so they can't
    /// be derived by counting points or stages.
    /// </summary>
    public const string TUTORIAL_MAP_1_POINT_1_STAGE_1_ID = "1";
    public const string TUTORIAL_MAP_1_POINT_2_STAGE_1_ID = "3";
    public const string TUTORIAL_MAP_1_POINT_2_STAGE_2_ID = "4";
    public const string TUTORIAL_MAP_1_POINT_3_STAGE_1_ID = "5";
    public const string TUTORIAL_MAP_1_POINT_3_STAGE_2_ID = "6";
    public const string TUTORIAL_MAP_1_POINT_4_STAGE_1_ID = "7";
    public const string TUTORIAL_MAP_1_POINT_5_BATTLE_1_ID = "9";
    public const string TUTORIAL_MAP_1_POINT_5_BATTLE_2_ID = "10";
    public const string TUTORIAL_MAP_1_POINT_6_BATTLE_1_ID = "11";
    public const string TUTORIAL_MAP_1_POINT_10_BATTLE_1_ID = "19";
    public const string TUTORIAL_MAP_1_POINT_10_BATTLE_2_ID = "20";
    public const string TUTORIAL_MAP_2_POINT_3_BATTLE_2_ID = "26";
    /// <summary>
    /// This id sits outside the map series' numbering; it is the only seven-digit id here.
    /// </summary>
    public const string TUTORIAL_CLOCK_TOWER_ID = "9970101";
    /// <summary>
    /// This is the only int here, and as a const its value is compiled into every place that reads
    /// it.
    /// </summary>
    public const int TUTORIAL_LEVEL_UP_THREASHOLD = 5;
}
