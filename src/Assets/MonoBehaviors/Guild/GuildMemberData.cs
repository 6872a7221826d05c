/*
 * Holds one member's guild standing, parsed from a JSON node, and gives the step for promoting or
 * demoting a position. The position enum is not contiguous: values 3 and 4 are unnamed. MAX is
 * returned wherever no further move exists.
 */
using UnityEngine;
using GameConfigure;
using SimpleJSON;

public class GuildMemberData {
    public enum GuildPos {
        NONE = 0,
        Leader = 1,
        CoLeader = 2,
        Member = 5,
        MAX = 6
    }
    
    public GuildPos Position;
    public int Contribution;
    public int DonateAmount;
    public int BuildAmount;
    public int BossBattleLeft;
    public int JoinDate;

    public GuildMemberData() {}
    
    public GuildMemberData(JSONNode dataNode) {
        ImportData(dataNode);       
    }

    public void ImportData(JSONNode dataNode) {
        if (dataNode != null) {
            // The raw integer is cast directly, so ids outside the enum become unnamed GuildPos
            // values.
            Position = (GuildPos)dataNode["position_id"].AsInt;         
            Contribution = dataNode["contribution"].AsInt;
            DonateAmount = dataNode["total_oblation"].AsInt;
            BuildAmount = dataNode["total_building_mat"].AsInt;
            BossBattleLeft = dataNode["boss_battle_left"].AsInt;
            JoinDate = dataNode["join_date"].AsInt;

        } else {
            // A null node zeroes the fields and sets the position to NONE.
            ResetMemberData();
        }
    }   

    public void ResetMemberData() {
        Position = GuildPos.NONE;
        Contribution = 0;
        DonateAmount = 0;
        BuildAmount = 0;
        JoinDate = 0;
    }  
    
    /// <summary>
    /// Steps one rank in the chosen direction: CoLeader up gives Leader, CoLeader down gives
    /// Member, Leader up and Member down give MAX, and NONE or any other input gives MAX.
    /// </summary>
    public static GuildPos GetNextPosition(GuildPos current, bool up) {
        GuildPos changePos = GuildPos.MAX;
        switch (current) {
        case GuildPos.Leader:
            changePos = up ? GuildPos.MAX : GuildPos.CoLeader;
            break;
            
        case GuildPos.CoLeader:
            changePos = up ? GuildPos.Leader : GuildPos.Member;
            break;
            
        case GuildPos.Member:
            changePos = up ? GuildPos.CoLeader : GuildPos.MAX;
            break;
        }
        return changePos;
    }

}
