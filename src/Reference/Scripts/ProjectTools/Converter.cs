/*
 * Static helpers that turn raw values into display forms: hex text into colours, seconds and Unix
 * timestamps into days and dates, and Elo scores into PvP ranks. Others map enums and IDs to
 * localized names, and guild building levels to scaled totals. They keep no state between calls,
 * but several read Localization or ServerSettingManager, so their output depends on the loaded
 * language and server settings. Some pairs map in both directions, such as clock tower key IDs and
 * buff descriptions, so each pair has to be changed together.
 */
using System.Collections.Generic;
using UnityEngine;

public class Converter : MonoBehaviour
{
    static Dictionary<string, int> stringRedOffsetDict;

    /// <summary>
    /// Strips "0x" and "#", then reads RR GG BB, plus AA only when exactly eight digits remain;
    /// "#FF2B00" gives (255, 43, 0, 255). Fewer than six digits throws.
    /// </summary>
    public static Color hexToColor (string hex)
    {
        hex = hex.Replace ("0x", string.Empty);
        hex = hex.Replace ("#", string.Empty);
        byte a = 255;
        byte r = System.Byte.Parse (hex.Substring (0, 2), System.Globalization.NumberStyles.HexNumber);
        byte g = System.Byte.Parse (hex.Substring (2, 2), System.Globalization.NumberStyles.HexNumber);
        byte b = System.Byte.Parse (hex.Substring (4, 2), System.Globalization.NumberStyles.HexNumber);
        if (hex.Length == 8) {
            a = System.Byte.Parse (hex.Substring (6, 2), System.Globalization.NumberStyles.HexNumber);
        }

        return new Color32(r, g, b, a);
    }

    /// <summary>
    /// Wraps content in an opening colour tag and the "[-]" closing tag; "5" with "AEFF00" gives
    /// "[AEFF00]5[-]".
    /// </summary>
    public static string ColorString (string content, string color)
    {
        return "[" + color + "]" + content + "[-]";
    }

    public static int SecondsToDay(int seconds)
    {
        // One day is 86400 seconds; integer division drops the remainder, so 172799 gives 1, and
        // negative input rounds toward zero.
        var timeSpan = System.TimeSpan.FromDays(1);
        double resultSeconds = timeSpan.TotalSeconds;
        return seconds / (int)resultSeconds;
    }

    public static System.DateTime UnixtimeToDate (int unixTimeStamp)
    {
        // Treats the timestamp as seconds since the Unix epoch in UTC, and the result stays in
        // UTC.
        var unixTimeZero = new System.DateTime (1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        return unixTimeZero.AddSeconds (System.Convert.ToDouble (unixTimeStamp));
    }

    public static string UnixtimeToDateString (int unixTimeStamp, string format = "dd/MM/yyyy")
    {
        System.DateTime dateTime = Converter.UnixtimeToDate (unixTimeStamp);
        // "/" in a custom format is replaced by the current culture's date separator, so the
        // default pattern gives day, month, year in that style.
        return dateTime.ToString (format);
    }

    public static PvPData.ERank EloScoreToRank (double Score)
    {
        // Checks thresholds from S down and returns the first one met; a score below RANK_SCORE_D
        // gives NONE.
        if (Score >= PvPData.RANK_SCORE_S)
            return PvPData.ERank.S;
        if (Score >= PvPData.RANK_SCORE_A)
            return PvPData.ERank.A;
        if (Score >= PvPData.RANK_SCORE_B)
            return PvPData.ERank.B;
        if (Score >= PvPData.RANK_SCORE_C)
            return PvPData.ERank.C;
        if (Score >= PvPData.RANK_SCORE_D)
            return PvPData.ERank.D;
        return PvPData.ERank.NONE;
    }

    public static int GetRankMaxPoint (PvPData.ERank Rank)
    {
        // Returns the threshold of the next rank up; A and S both return RANK_SCORE_S, and NONE or
        // any unlisted rank returns 1.
        int temp = 1;
        switch (Rank) {
        case PvPData.ERank.D:
            temp = PvPData.RANK_SCORE_C;
            break;
        case PvPData.ERank.C:
            temp = PvPData.RANK_SCORE_B;
            break;
        case PvPData.ERank.B:
            temp = PvPData.RANK_SCORE_A;
            break;
        case PvPData.ERank.A:
        case PvPData.ERank.S:
            temp = PvPData.RANK_SCORE_S;
            break;
        }
        return temp;
    }

    public static long GetGuildBuildingBaseExp (long TotalExp, double level, double MaxLvl)
    {
        // Scales the total by the square of level over max: total 1000, level 5, max 10 gives 1000
        // × 0.25 = 250. Math.Round rounds halves to even, and a level of zero or less returns 0.
        if (level > 0)
            return (long)System.Math.Round (TotalExp * System.Math.Pow (level / MaxLvl, 2));
        return 0;
    }

    public static int GetGuildBuildingBaseTickect (int TotalTickect, double level, double MaxLvl)
    {
        // Same squared curve as the experience helper, applied to tickets: total 40, level 5, max
        // 10 gives 10.
        if (level > 0)
            return (int)System.Math.Round (TotalTickect * System.Math.Pow (level / MaxLvl, 2));
        return 0;
    }

    public static string ClockTowerKeyTypeToKeyID(ClockTowerKeyType keyType)
    {
        // Key types not listed give an empty string.
        string resultString = string.Empty;
        switch (keyType)
        {
        case ClockTowerKeyType.CHAPTER_MATERIALS:
                resultString = "9022004";
                break;
        case ClockTowerKeyType.CHAPTER_ENERGY:
                resultString = "9021004";
                break;
        }
        return resultString;
    }

    public static ClockTowerKeyType ClockTowerKeyIDToKeyType(string KeyID)
    {
        // Mirrors ClockTowerKeyTypeToKeyID; unknown IDs fall back to CHAPTER_MATERIALS, the same
        // result as that type's own ID.
        ClockTowerKeyType resultClockTowerKeyType = ClockTowerKeyType.CHAPTER_MATERIALS;
        switch (KeyID)
        {
        case "9022004":
                resultClockTowerKeyType = ClockTowerKeyType.CHAPTER_MATERIALS;
                break;
        case "9021004":
            resultClockTowerKeyType = ClockTowerKeyType.CHAPTER_ENERGY;
                break;
        }
        return resultClockTowerKeyType;
    }

    public static string GetGuildRankName (GuildMemberData.GuildPos position)
    {
        // Positions not listed give an empty string.
        string resultString = string.Empty;
        switch (position) {
        case GuildMemberData.GuildPos.Leader:
            resultString = Localization.Get ("president");
            break;
        case GuildMemberData.GuildPos.CoLeader:
            resultString = Localization.Get ("coLeader");
            break;
        case GuildMemberData.GuildPos.Member:
            resultString = Localization.Get ("member");
            break;
        }
        return resultString;
    }

    public static string GetSkillTypeName (GameEngine_Pet.Skill.SkillType type)
    {
        string name = string.Empty;
        switch (type) {
        case GameEngine_Pet.Skill.SkillType.Active:
            name = Localization.Get("activeSkill");
            break;
        case GameEngine_Pet.Skill.SkillType.Passive:
            name = Localization.Get("passiveSkill");
            break;
        case GameEngine_Pet.Skill.SkillType.Resonance:
            name = Localization.Get("resonanceSkill");
            break;
        }
        return name;
    }

    public static string GetGameSystemNameString(GameSystem systemID)
    {
        string name = string.Empty;
        switch (systemID) {
        case GameSystem.BATTLE:
            name = Localization.Get ("battle");
            break;
        case GameSystem.GM:
            name = Localization.Get ("gm");
            break;
        case GameSystem.GUILD:
            name = Localization.Get ("guild");
            break;
        case GameSystem.MAIL:
            name = Localization.Get ("mail");
            break;
        case GameSystem.PvP:
            name = Localization.Get ("battleStage");
            break;
        case GameSystem.ClockTower:
            name = Localization.Get ("clockTower");
            break;
        default:
            name = Localization.Get ("system");
            break;
        }
        return name;
    }

    /// <summary>
    /// Returns two colours per quality band: 1–2, 3–5, 6–9, and a default pair for any other value,
    /// including 0.
    /// </summary>
    public static Color[] getQualityStringColor(int quality){
        Color[] resultColors = new Color[2];
        switch (quality) {
        case 1:
        case 2:
            resultColors [0] = new Color (253f / 255f, 235f / 255f, 165f / 255f, 255f / 255f);
            resultColors [1] = new Color (216f / 255f, 170f / 255f, 103f / 255f, 255f / 255f);
            break;
        case 3:
        case 4:
        case 5:
            resultColors [0] = new Color (1f, 235f, 1f, 1f);
            resultColors [1] = new Color (146f / 255f, 146f / 255f, 146f / 255f, 255f / 255f);
            break;
        case 6:
        case 7:
        case 8:
        case 9:
            resultColors [0] = new Color (255f / 255f, 146f / 255f, 169f / 255f, 255f / 255f);
            resultColors [1] = new Color (244f / 255f, 209f / 255f, 65f / 255f, 255f / 255f);
            break;
        default:
            resultColors [0] = new Color (227f / 255f, 219f / 255f, 198f / 255f, 255f / 255f);
            resultColors [1] = new Color (161f / 255f, 151f / 255f, 131f / 255f, 255f / 255f);
            break;
        }
        return resultColors;
    }

    /// <summary>
    /// Coin, gem, honor, experience and AP use fixed localization keys. Pet, god and item rewards
    /// look up assetID in ServerSettingManager's dictionaries and give an empty string when the ID
    /// is absent. Unlisted types also give an empty string.
    /// </summary>
    public static string GetAssetName(RewardType assetType, string assetID = ""){
        string assetName = string.Empty;
        switch (assetType) {
        case RewardType.Coin:
            assetName = Localization.Get ("coin");
            break;
        case RewardType.Gem:
            assetName = Localization.Get ("gem");
            break;
        case RewardType.PetFragment:
        case RewardType.Pet:
            if (ServerSettingManager.SharedManager.dict_AllPetBaseInfo.ContainsKey (assetID))
                assetName = ServerSettingManager.SharedManager.dict_AllPetBaseInfo [assetID].Name;
            break;
        case RewardType.GodPet:
        case RewardType.GodFragment:
            if (ServerSettingManager.SharedManager.dict_AllGodBaseInfo.ContainsKey (assetID))
                assetName = ServerSettingManager.SharedManager.dict_AllGodBaseInfo [assetID].Name;
            break;
        case RewardType.Item:
            if (ServerSettingManager.SharedManager.dict_AllItemBaseInfo.ContainsKey (assetID))
                assetName = ServerSettingManager.SharedManager.dict_AllItemBaseInfo [assetID].ItemName;
            break;
        case RewardType.Honor:
            assetName = Localization.Get ("honor");
            break;
        case RewardType.AccExp:
            assetName = Localization.Get ("AccExp_title");
            break;
        case RewardType.AP:
            assetName = Localization.Get ("AP");
            break;
        }
        return assetName;
    }

    public static string GetConfirmPurchaseString(RewardType assetType = RewardType.NONE, string assetID = "", string purchaseString = "")
    {
        // Joins the localized "confirm" text, then purchaseString (or the localized "purchase"
        // text when it is empty), then a question mark, with no spaces added.
        return Localization.Get ("confirm") + ((purchaseString == string.Empty) ? Localization.Get ("purchase") : purchaseString) + "?";
    }

    public static string GetBuffDescription(BuffType bType)
    {
        string result = string.Empty;
        switch (bType) {
        case BuffType.BD_AttackBuff:
            result = Localization.Get ("dmgbuff");
            break;
        case BuffType.BD_ReduceDmg:
            result = Localization.Get ("dmgreduce");
            break;
        case BuffType.BD_Burnt:
            result = Localization.Get ("burnt");
            break;
        case BuffType.BD_Recover:
            result = Localization.Get ("recover");
            break;
        case BuffType.BD_Poisoned:
            result = Localization.Get ("poisoned");
            break;
        }
        return result;
    }

    /// <summary>
    /// Reverse of GetBuffDescription, matched against the currently localized strings, so it only
    /// recognizes text built under the same language; unmatched text gives BD_NONE.
    /// </summary>
    public static BuffType GetBuffTypeByDescription(string Desc)
    {
        BuffType resultType = BuffType.BD_NONE;
        if (Desc == Localization.Get ("dmgbuff")) {
            resultType = BuffType.BD_AttackBuff;
        } else if (Desc == Localization.Get ("dmgreduce")) {
            resultType = BuffType.BD_ReduceDmg;
        } else if (Desc == Localization.Get ("burnt")) {
            resultType = BuffType.BD_Burnt;
        } else if (Desc == Localization.Get ("recover")) {
            resultType = BuffType.BD_Recover;
        } else if (Desc == Localization.Get ("poisoned")) {
            resultType = BuffType.BD_Poisoned;
        }

        return resultType;
    }

    /// <summary>
    /// Stars 1, 2 and 3 map to NR, SR and SSR; any other value, including 0, gives N.
    /// </summary>
    public static string GetRarityName(int Star)
    {
        string rarity = string.Empty;
            switch (Star) {
            case 1:
            rarity = "NR";
                break;
            case 2:
            rarity = "SR";
                break;
            case 3:
            rarity = "SSR";
                break;
            default:
            rarity = "N";
            break;
        }
        return rarity;
    }

    public static string GetCurrency()
    {
        return "¥";
    }

    /// <summary>
    /// The path is fixed, so every stage gets the same event coin sprite.
    /// </summary>
    public static Sprite GetEventPointIcon(string stageID)
    {
        return AssetsManager.CreateSpriteFromDocumentPath("/items/EventCoin.png", true);
    }
}
