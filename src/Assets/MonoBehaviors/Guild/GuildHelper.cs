/*
 * Answers guild permission questions from a member's position: Leader and CoLeader may invite, and
 * only Leader has guild control.
 */
using UnityEngine;

public class GuildHelper{

    public static bool CanInviteMember(GuildMemberData.GuildPos Position) {
        if (Position == GuildMemberData.GuildPos.Leader || Position == GuildMemberData.GuildPos.CoLeader) {
            return true;
        }
        
        return false;
    }
    
    public static bool CanInviteMember(GuildMemberData mData) {
        // A member with no data is treated as having no invite right.
        if (mData == null) {
            return false;
        }
        
        if (mData.Position == GuildMemberData.GuildPos.Leader || mData.Position == GuildMemberData.GuildPos.CoLeader) {
            return true;
        }
        
        return false;
    }

    public static bool HasGuildControl(GuildMemberData.GuildPos Position) {
        if (Position == GuildMemberData.GuildPos.Leader) {
            return true;
        }

        return false;
    }
}
