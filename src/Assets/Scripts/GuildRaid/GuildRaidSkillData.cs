/*
 * Parses a player's drawn raid skill from a server JSON node and keeps the node itself in
 * skillNode. Keys that are absent leave their fields at the defaults: null strings and zero
 * numbers. The setting property resolves buffID against the shared skill settings on every read.
 */
using SimpleJSON;



public class GuildRaidSkillData
{
    public string userID;
    public string guildID;
    public string buffID;
    public long buffEndTime;
    public int restCount;
    public int lastResetTime;
    public JSONNode skillNode;

    public GuildRaidSkillData( JSONNode node )
    {
        skillNode = node;

        // Each key is checked before it is read, so a partial node fills only the fields it
        // carries.
        if ( node[ "user_id" ] != null )
        {
            userID = node[ "user_id" ].Value;
        }
        if ( node[ "guild_id" ] != null )
        {
            guildID = node[ "guild_id" ].Value;
        }
        if ( node[ "buff_id" ] != null )
        {
            buffID = node[ "buff_id" ].Value;
        }
        if ( node[ "buff_end_time" ] != null )
        {
            buffEndTime = node[ "buff_end_time" ].AsLong;
        }
        if ( node[ "reset_count" ] != null )
        {
            restCount = node[ "reset_count"].AsInt;
        }
        if ( node[ "last_reset_time"] != null )
        {
            lastResetTime = node[ "last_reset_time"].AsInt;
        }
    }

    public GuildRaidSkillSetting setting
    {
        // The lookup has no key check, so buffID must already exist in the loaded skill settings
        // before this is read.
        get { return ServerSettingManager.SharedManager.dict_AllGuildRaidSkillSetting[ buffID ]; }
    }
}
