/*
 * Decides which game features are still locked for a player, using a fixed table of unlock rules.
 * Each rule ties one feature to either a battle the player must complete or a player level they
 * must reach, and carries a hint and an unlock message. checkSystemIsBlock checks the table
 * against a PlayerData and returns the features that are still locked, keyed by feature. The first
 * call made while the running game's dict_oriBlockSysGuide is null also records the battle-gated
 * locks into that shared dictionary.
 */
using System.Collections.Generic;

public class GameSystemBlocker {
    /// <summary>
    /// Members take the values 0 upward in declaration order, and None is pinned to 999. Inserting
    /// a member mid-list renumbers every member after it.
    /// </summary>
    public enum BlockedSystemType {
        Summon,
        TeamPetEdit,
        TeamGodEdit,
        PetLevelUp,
        PetQualityUp,
        PetStarUp,
        DailySignin,
        RewardSystem,
        PVP,
        Guild,
        Friend,
        Shop,
        Mail,
        ClockTower,
        CoopBattle,
        Explore,
        LevelReward,
        Announcement,
        None = 999,
    }

    /// <summary>
    /// Rules are checked in list order, and each feature appears in exactly one rule, so no entry
    /// overwrites another in the result. The texts are formatted once, when the type is
    /// initialized, so they use whatever localization is loaded at that moment.
    /// </summary>
    protected static List<BlockSysGuide> blockSysGuideList = new List<BlockSysGuide>
	{
        //Completed Battle
        new BlockSysGuide(BlockSysGuide.BlockType.CompletedBattle, 14, BlockedSystemType.Summon, string.Format(Localization.Get("tipsStringFormat_battle"), "《斯萊恩村落》第1話"), string.Format(Localization.Get("system_activate"), "召喚")),
		new BlockSysGuide(BlockSysGuide.BlockType.CompletedBattle, 14, BlockedSystemType.TeamPetEdit, string.Format(Localization.Get("tipsStringFormat_battle"), "《斯萊恩村落》第1話"), string.Format(Localization.Get("system_activate"), "星靈編隊")),
		new BlockSysGuide(BlockSysGuide.BlockType.CompletedBattle, 1006, BlockedSystemType.PetLevelUp, string.Format(Localization.Get("tipsStringFormat_battle"), "《斯萊恩村落》第2-2話"), string.Format(Localization.Get("system_activate"), "星靈強化")),
        new BlockSysGuide(BlockSysGuide.BlockType.CompletedBattle, 1006, BlockedSystemType.DailySignin, string.Format(Localization.Get("tipsStringFormat_battle"), "《斯萊恩村落》第2-2話"), string.Format(Localization.Get("system_activate"), "每日簽到")),
        new BlockSysGuide(BlockSysGuide.BlockType.CompletedBattle, 14, BlockedSystemType.PetQualityUp, string.Format(Localization.Get("tipsStringFormat_battle"), "《斯萊恩村落》第1話"), string.Format(Localization.Get("system_activate"), "星靈品質進階")),
        new BlockSysGuide(BlockSysGuide.BlockType.CompletedBattle, 1006, BlockedSystemType.RewardSystem, string.Format(Localization.Get("tipsStringFormat_battle"), "《斯萊恩村落》第2-2話"), string.Format(Localization.Get("system_activate"), "獎勵")),
        new BlockSysGuide(BlockSysGuide.BlockType.CompletedBattle, 89, BlockedSystemType.PetStarUp, string.Format(Localization.Get("tipsStringFormat_battle"), "《斯萊恩村落》第1話"), string.Format(Localization.Get("system_activate"), "星靈星階突破")),
        new BlockSysGuide(BlockSysGuide.BlockType.CompletedBattle, 1009, BlockedSystemType.TeamGodEdit, string.Format(Localization.Get("tipsStringFormat_battle"), "《斯萊恩村落》第5-2話"), string.Format(Localization.Get("system_activate"), "界王神編隊")),
        new BlockSysGuide(BlockSysGuide.BlockType.CompletedBattle, 1016, BlockedSystemType.PVP, string.Format(Localization.Get("tipsStringFormat_battle"), "《克利夫登鎮》第3-2話"), string.Format(Localization.Get("system_activate"), "競技埸")),
        new BlockSysGuide(BlockSysGuide.BlockType.CompletedBattle, 1013, BlockedSystemType.Guild, string.Format(Localization.Get("tipsStringFormat_battle"), "《斯萊恩村落》第10-2話"), string.Format(Localization.Get("system_activate"), "公會")),
        new BlockSysGuide(BlockSysGuide.BlockType.CompletedBattle, 1006, BlockedSystemType.Friend, string.Format(Localization.Get("tipsStringFormat_battle"), "《斯萊恩村落》第2-2話"), string.Format(Localization.Get("system_activate"), "好友")),
        new BlockSysGuide(BlockSysGuide.BlockType.CompletedBattle, 14, BlockedSystemType.Shop, string.Format(Localization.Get("tipsStringFormat_battle"), "《斯萊恩村落》第1話"), string.Format(Localization.Get("system_activate"), "商店")),
        new BlockSysGuide(BlockSysGuide.BlockType.CompletedBattle, 1006, BlockedSystemType.Mail, string.Format(Localization.Get("tipsStringFormat_battle"), "《斯萊恩村落》第2-2話"), string.Format(Localization.Get("system_activate"), "郵件")),
        new BlockSysGuide(BlockSysGuide.BlockType.CompletedBattle, 1006, BlockedSystemType.Announcement, string.Format(Localization.Get("tipsStringFormat_battle"), "《斯萊恩村落》第2-2話"), string.Format(Localization.Get("system_activate"), "公告")),
        new BlockSysGuide(BlockSysGuide.BlockType.CompletedBattle, 1006, BlockedSystemType.LevelReward, string.Format(Localization.Get("tipsStringFormat_battle"), "《斯萊恩村落》第2-2話"), string.Format(Localization.Get("system_activate"), "升級獎勵")),
        new BlockSysGuide(BlockSysGuide.BlockType.CompletedBattle, 1012, BlockedSystemType.ClockTower, string.Format(Localization.Get("tipsStringFormat_battle"), "《斯萊恩村落》第8-2話"), string.Format(Localization.Get("system_activate"), "時鐘塔")),
        new BlockSysGuide(BlockSysGuide.BlockType.CompletedBattle, 21, BlockedSystemType.CoopBattle, string.Format(Localization.Get("tipsStringFormat_battle"), "《斯萊恩村落》第3-3話"), string.Format(Localization.Get("system_activate"), "協力")),
        //Player Rank
        new BlockSysGuide(BlockSysGuide.BlockType.PlayerRank, 20, BlockedSystemType.Explore, "星靈使等級到達20級後開放", string.Format(Localization.Get("system_activate"), "探索"))
	};

    /// <summary>
    /// Returns only the features that are still locked; a feature whose rule is met is absent, so
    /// callers test with ContainsKey. The dictionary is new on each call, but its values are the
    /// shared static rule objects, so any change to their fields carries over to later calls.
    /// </summary>
    public static Dictionary<BlockedSystemType, BlockSysGuide> checkSystemIsBlock(PlayerData player) {
        Dictionary<BlockedSystemType, BlockSysGuide> tipsDict = new Dictionary<BlockedSystemType, BlockSysGuide>();

        // The snapshot is filled only on the call that finds it null. Later calls leave it as it
        // was, even after features unlock, so it keeps the earlier locked set while later results
        // shrink.
        bool needKeepBlockSysGuide = (MainGameController.RunningGame.dict_oriBlockSysGuide == null);
        if(needKeepBlockSysGuide) {
            MainGameController.RunningGame.dict_oriBlockSysGuide = new Dictionary<BlockedSystemType, BlockSysGuide>();
        }
        foreach (BlockSysGuide guide in blockSysGuideList) {
            if (guide.Type == BlockSysGuide.BlockType.CompletedBattle) {
                // The battle id is passed as its decimal text, for example Value 1006 becomes
                // "1006".
                if (!player.IsCompleteBattle(guide.Value.ToString())) {
                    tipsDict[guide.BlockedSystem] = guide;
                    if(needKeepBlockSysGuide) {
                        // Only battle-gated locks enter the snapshot; the level-gated branch below
                        // never writes to it.
                        MainGameController.RunningGame.dict_oriBlockSysGuide[guide.BlockedSystem] =guide;
                    }
                }
            }
            else if (guide.Type == BlockSysGuide.BlockType.PlayerRank) {
                // The comparison is strict: with Value 20, a level 19 player is blocked and a
                // level 20 player is not.
                if (player.Level < guide.Value) {
                    tipsDict[guide.BlockedSystem] = guide;
                }
            }
        }

        return tipsDict;
    }
}

public class BlockSysGuide {
    public enum BlockType {
        CompletedBattle,
        PlayerRank
    }

    public BlockType Type;
    public GameSystemBlocker.BlockedSystemType BlockedSystem;
    /// <summary>
    /// Value is a battle id for CompletedBattle rules and a minimum player level for PlayerRank
    /// rules.
    /// </summary>
    public int Value;
    public string Tips;
    public string sysActivateMsg;

    /// <summary>
    /// Both flags start false, and checkSystemIsBlock never changes them. Because the rule objects
    /// are shared statics, a value set on a flag stays on that rule for as long as the list lives.
    /// </summary>
    public bool JustCompleted = false;

    public bool UserCheckedOut = false;

    /// <summary>
    /// The parameter Value has the same name as the field, so this.Value is needed to reach the
    /// field.
    /// </summary>
    public BlockSysGuide(BlockType type, int Value, GameSystemBlocker.BlockedSystemType blockedSystem, string tips, string sysActivateMsg) {
        this.Type = type;
        this.Value = Value;
        this.BlockedSystem = blockedSystem;
        this.Tips = tips;
        this.sysActivateMsg = sysActivateMsg;
    }

    public override string ToString() {
        // Debug text that leaves out sysActivateMsg and both flags.
        return string.Format("[BlockSysGuide] Blocked System:{0}, Type:{1}, Value:{2}, Tips:{3}", BlockedSystem, Type, Value, Tips);
    }
}
