/*
 * Shows a timed battle event banner. ImportData takes a parsed BattleBannerSetting and loads its
 * image and urgent marker. After that, Update checks the setting against the current Unix time on
 * every frame. The banner object stays active only from startTime up to event_end_time. Its label
 * counts down to event_start_time before the event and to event_end_time while it runs.
 * BattleBannerSetting is filled from a SimpleJSON node.
 */
using UnityEngine;

public class BattleBanner : MonoBehaviour
{
    public ImageFromFile banner;
    public GameObject urgentSprite;
    public UILabel statusLabel;
    public BattleBannerSetting bannerSetting;

    public void ImportData(BattleBannerSetting setting)
    {
        // The texture is reloaded only when a different setting object is passed; importing the
        // same instance again just refreshes the urgent marker and the status.
        if (bannerSetting == null || bannerSetting != setting)
        {
            bannerSetting = setting;
            banner.LoadTex(setting.imgPath);
        }
        if (bannerSetting != null)
            urgentSprite.SetActive(bannerSetting.isUrgent);

        UpdateStatus();
    }

    void Update()
    {
        UpdateStatus();
    }

    void UpdateStatus()
    {
        if (bannerSetting != null)
        {
            long unixTime = Utility.CurrentUnixTime(false, true);
            //banner status
            if (unixTime >= bannerSetting.startTime && unixTime < bannerSetting.event_end_time)
            {
                if (gameObject.activeInHierarchy == false)
                {
                    gameObject.SetActive(true);
                }
            }
            else
            {
                if (gameObject.activeInHierarchy == true)
                {
                    gameObject.SetActive(false);
                }
            }

            if (unixTime < bannerSetting.event_start_time)
            {
                // @time in the localized text is replaced by the remaining time, wrapped in an
                // NGUI colour tag.
                statusLabel.text = Localization.Get("battleBeforeStartTime").Replace("@time", "[04FE00]" + Utility.TimeString(bannerSetting.event_start_time, unixTime, false) + "[-]");
                if (enabled == false)
                    enabled = true;
            }
            else if (unixTime > bannerSetting.event_end_time)
            {
                statusLabel.text = Localization.Get("battleEnd");
                // Once the event has ended the component disables itself so Update stops polling;
                // the countdown branches enable it again.
                enabled = false;
            }
            else
            {
                statusLabel.text = Localization.Get("battleBeforeEndTime").Replace("@time", "[FF3C3C]" + Utility.TimeString(bannerSetting.event_end_time, unixTime, false) + "[-]");
                if (enabled == false)
                    enabled = true;
            }
        }
    }


}


public class BattleBannerSetting
{

    public string stageID;
    public long startTime;
    public long expiry_time;
    public long event_start_time;
    public long event_end_time;
    public string imgPath;

    public BattleBannerSetting(SimpleJSON.JSONNode dataNode)
    {
        // A null node or absent keys leave the fields at null or 0.
        if (dataNode != null)
        {
            if (dataNode["stage_id"] != null)
                stageID = dataNode["stage_id"];
            if (dataNode["start_time"] != null)
                startTime = dataNode["start_time"].AsLong;
            if (dataNode["expiry_time"] != null)
                expiry_time = dataNode["expiry_time"].AsLong;
            if (dataNode["event_start_time"] != null)
                event_start_time = dataNode["event_start_time"].AsLong;
            if (dataNode["event_end_time"] != null)
                event_end_time = dataNode["event_end_time"].AsLong;
            if (dataNode["img_path"] != null)
                imgPath = dataNode["img_path"];
        }
    }


    public bool isUrgent
    {
        // Urgent means the event lasts at most 86400 seconds: start 1000 and end 87400 give
        // exactly 86400, which counts as urgent.
        get { return (event_end_time - event_start_time) <= 24 * 3600; }
    }


}
