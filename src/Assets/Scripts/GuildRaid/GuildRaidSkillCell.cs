/*
 * Shows one skill setting as a list cell: the icon loaded from the guildskill folder by buff id,
 * the name, the description with its placeholders filled, and the duration in whole minutes.
 */
using UnityEngine;


public class GuildRaidSkillCell : MonoBehaviour {
    public UILabel nameLabel;
    public UILabel desriptionLabel;
    public UILabel timeLabel;

    public ImageFromFile skillSprite;

    GuildRaidSkillSetting _setting;

    public void SetData( GuildRaidSkillSetting setting )
    {
        _setting = setting;
        skillSprite.LoadTex( "/guildskill/" + GuildRaidSkillSetting.GetIconFile( setting.buff_ID ) );
        nameLabel.text = _setting.name;
        desriptionLabel.text = _setting.GetDescription();
        // Integer division drops the remainder, so a duration of 150 shows as "2" followed by the
        // localized minute word.
        timeLabel.text = (_setting.duration / 60) + Localization.Get( "minuteLong" );
    }
}
