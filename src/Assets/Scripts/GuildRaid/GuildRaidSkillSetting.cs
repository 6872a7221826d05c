/*
 * Parses one guild raid skill definition from server JSON, leaving any missing keys at their
 * defaults. GetIconFile builds the icon file name. GetDescription fills the description template
 * from duration, value and param.
 */
using SimpleJSON;



public class GuildRaidSkillSetting
{
    public string buff_ID;
    public string name;
    public int buffType;
    public bool isGroupBuff;
    public int duration;
    public int value;
    public int param;
    public string description;

    public GuildRaidSkillSetting( JSONNode node )
    {
        if ( node[ "buff_id" ] != null )
        {
            buff_ID = node[ "buff_id" ].Value;
        }
        if ( node[ "name" ] != null )
        {
            name = node[ "name" ].Value;
        }
        if ( node[ "buffType" ] != null )
        {
            buffType = node[ "buffType" ].AsInt;
        }
        if ( node[ "isGroupBuff" ] != null )
        {
            isGroupBuff = node[ "isGroupBuff" ].AsBool;
        }
        if ( node[ "duration" ] != null )
        {
            duration = node[ "duration" ].AsInt;
        }
        if ( node[ "value" ] != null )
        {
            value = node[ "value" ].AsInt;
        }
        if ( node[ "param" ] != null )
        {
            param = node[ "param" ].AsInt;
        }
        if ( node[ "description" ] != null )
        {
            description = node[ "description" ].Value;
        }
    }

    /// <summary>
    /// Only appends the extension, so "12" becomes "12.png". Callers add the "/guildskill/" prefix.
    /// </summary>
    public static string GetIconFile( string id )
    {
        return id + ".png";
    }

    /// <summary>
    /// Each placeholder is replaced only when its source number is positive; otherwise it stays in
    /// the text literally.
    /// </summary>
    public string GetDescription()
    {
        string output = description;
        if ( duration > 0 )
        {
            // Integer minutes: a duration of 300 gives "5", and 90 gives "1".
            output = output.Replace( "#d", ( duration / 60 ).ToString() );
        }
        if ( value > 0 )
        {
            // Both "#v" and "#x" receive the same raw value.
            output = output.Replace( "#v", value.ToString() ).Replace( "#x", value.ToString() );
        }
        if ( param > 0 )
        {
            // The same param is looked up in both the property mapping and the clan mapping, so it
            // can fill "#p" and "$c" together. Note that the clan placeholder starts with "$".
            var element = param;
            if ( PetDataMapping.PetPropertyMapping.ContainsKey( element ) )
            {
                output = output.Replace( "#p", PetDataMapping.PetPropertyMapping[ element ] );
            }
            if ( PetDataMapping.PetClanMapping.ContainsKey( element ) )
            {
                output = output.Replace( "$c", PetDataMapping.PetClanMapping[ element ] );
            }
        }
        return output;
    }
}
