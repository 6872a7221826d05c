/*
 * Shows a skill icon with its stack count and a time string the caller has already formatted. The
 * id is stored, and the icon file is built from it.
 */
using UnityEngine;

public class GuildRaidSkillIcon : MonoBehaviour {

    public string id;
    public ImageFromFile icon;
    public UILabel layerLabel;
    public UILabel timeLabel;

    public void SetData( string id, int layer, string timeStr )
    {
        this.id = id;
        layerLabel.text = layer.ToString();
        timeLabel.text = timeStr;
        icon.LoadTex( "/guildskill/" + GuildRaidSkillSetting.GetIconFile( id ) );
    }
}
