/*
 * Popup for a player's drawn raid skill. SetupPopup shows the skill and the redraw cost.
 * RefreshSkill redraws over HTTP and runs SetupPopup again with the new data. ActiveSkill
 * activates the skill over the coop socket and then closes the popup. OnClose passes the latest
 * skill data to onCloseUpdate. SetupForActive switches the layout to activate only, and SetupPopup
 * must run first because ActiveSkill reads _battleObject.
 */
using SimpleJSON;
using System;

using UnityEngine;


public class GuildRaidSkillUpdatePopup : PopupPageContainer {

    public UILabel nameLabel;
    public UILabel desriptionLabel;
    public UILabel timeLabel;

    public ImageFromFile skillSprite;

    public UILabel costLabel;

    public UIButton activeSkillBtn;
    public UIButton refreshSkillBtn;
    public GameObject refreshMeesageGroup;
    public GameObject activeMeesageGroup;

    public Action<GuildRaidSkillData> onCloseUpdate;

    GuildRaidSkillData _skillData;
    GuildCoopBattleObject _battleObject;

    [SerializeField]
    SymeniaDragScrollView dragView;

    /// <summary>
    /// Each lifecycle method hides the base one with new and calls it first, so the base setup
    /// still runs.
    /// </summary>
    protected new void Awake()
    {
        base.Awake();
    }

    protected new void Start()
    {
        base.Start();

        dragView.resizeCollisionBox();
    }

    protected new void Update()
    {
        base.Update();
    }

    public void SetupForActive()
    {
        activeSkillBtn.gameObject.SetActive( true );
        refreshSkillBtn.gameObject.SetActive( false );
        // The activate button is moved into the hidden refresh button's slot.
        activeSkillBtn.transform.localPosition = refreshSkillBtn.transform.localPosition;
        refreshMeesageGroup.SetActive(false);
        activeMeesageGroup.SetActive(true);

        TitleLabel.text = Localization.Get( "myGuildRaidSkill" );
    }

    public void SetupPopup( GuildRaidSkillData skillData, GuildCoopBattleObject battleObject )
    {
        TitleLabel.text = Localization.Get( "refreshGuildRaidSkill" );

        _skillData = skillData;

        _battleObject = battleObject;

        // The lookup has no key check, so skillData.buffID must exist in the loaded settings.
        GuildRaidSkillSetting _skillSetting = ServerSettingManager.SharedManager.dict_AllGuildRaidSkillSetting[skillData.buffID];

        skillSprite.LoadTex("/guildskill/" + GuildRaidSkillSetting.GetIconFile(_skillSetting.buff_ID));
        nameLabel.text = _skillSetting.name;
        desriptionLabel.text = _skillSetting.GetDescription();
        timeLabel.text = (_skillSetting.duration / 60) + Localization.Get("minuteLong");

        // The cost doubles with each reset: restCount 0 gives 10, 1 gives 20 and 3 gives 80. From
        // 28 resets on, the product no longer fits in an int.
        int cost = 10 * (int)Mathf.Pow(2, this._skillData.restCount);
        costLabel.text = cost.ToString();
    }

    public void RefreshSkill()
    {
        // A loading indicator is shown here, and both the success callback and the error callback
        // hide it again.
        var request = new APIRequest(APIPath.DrawGuildRaidCurrentUserBuff, NetworkHandler.HTTP_METHOD_GET);

        Utility.showLoadingIndicator( false, 0.5f );

        APIRequester _apiRequester = APIRequester.Instance;
        _apiRequester.SendAPIRequestWithResponse( request, ( responseJSONNode ) =>
        {
            // Without user_buff_data the popup keeps its old skill. With it, SetupPopup runs
            // again, which also sets the title back to the refresh text.
            if ( responseJSONNode[ "user_buff_data" ] != null) {
                    GuildRaidSkillData skill = new GuildRaidSkillData(responseJSONNode["user_buff_data"]);
                    this.SetupPopup(skill, _battleObject);
                    this.activeSkillBtn.gameObject.SetActive(true);
            }
            Utility.hideHalfLoadingIndicator();
        }, ( www, apiError ) =>
        {
            Utility.hideHalfLoadingIndicator();
        }, 15.0f, 30 );
    }

    public void ActiveSkill()
    {
        Utility.showLoadingIndicator(false, 0.5f);
        // The battle id comes from the object stored by SetupPopup.
        CoopBossSocket.ActiveGuildRaidSKill(this._skillData, _battleObject.Meta.BattleLogId, (node) => {
            if (node != null)
            { 
                try
                {
                    this._skillData = new GuildRaidSkillData(node);
                    // buff_end_time is read again from its text. If parsing fails, TryParse writes
                    // 0 over the value the constructor read.
                    long.TryParse(node["buff_end_time"].Value, out this._skillData.buffEndTime);
                    // Any exception here is swallowed and the popup stays open, but the loading
                    // indicator below is still hidden.
                    OnClose();
                }
                catch { }
            }
            Utility.hideHalfLoadingIndicator();
        });
    }

    /// <summary>
    /// Hands over the activated copy if activation succeeded, otherwise the data given to
    /// SetupPopup, which is null if SetupPopup never ran.
    /// </summary>
    public override void OnClose()
    {
        base.OnClose();

        if ( onCloseUpdate != null )
        {
            onCloseUpdate( _skillData );
        }
    }
}
