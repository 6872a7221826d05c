/*
 * Holds a player's progress in one sign-in event, parsed from server JSON with the same
 * present-and-not-"null" check per key, and decides through canSign whether a new sign-in is
 * allowed at a given time.
 */
using UnityEngine;
using SimpleJSON;
using System;


public class SignInRecord {
    public string user_id;

    public string signID;
    /// <summary>
    /// Empty rather than null when the key is absent, so its length is 0.
    /// </summary>
    public string count=string.Empty;
    public string groupID;

    public DateTime createTime;
    public DateTime updateTime;

    public bool finished;

    public SignInRecord(JSONNode dataNode = null){
        if (dataNode != null)
        {
            var data = dataNode["user_id"];
            if (data != null && !data.Value.Equals("null"))
            {
                this.user_id = data.Value;
            }

            data = dataNode["setting_id"];
            if (data != null && !data.Value.Equals("null"))
            {
                this.signID = data.Value;
            }

            data = dataNode["count"];
            if (data != null && !data.Value.Equals("null"))
            {
                this.count = data.Value;
            }

            data = dataNode["group_id"];
            if (data != null && !data.Value.Equals("null"))
            {
                this.groupID = data.Value;
            }

            data = dataNode["create_time"];
            if (data != null && !data.Value.Equals("null"))
            {
                // A time that cannot be parsed falls back to DateTime.MinValue, the same value a
                // missing key leaves, since that is the default of DateTime.
                if (!System.DateTime.TryParse(data.Value, out this.createTime))
                {
                    this.createTime = System.DateTime.MinValue;
                }
            }

            data = dataNode["update_time"];
            if (data != null && !data.Value.Equals("null"))
            {
                if (!System.DateTime.TryParse(data.Value, out this.updateTime))
                {
                    this.updateTime = System.DateTime.MinValue;
                }
            }

            data = dataNode["finished"];
            if (data != null && !data.Value.Equals("null"))
            {
                this.finished = data.AsBool;
            }
        }
    }

    /// <summary>
    /// Allowed only when the time is later than the last update and falls on a different calendar
    /// date. A last update at 23:50 and a current time of 00:05 the next day give true; a later
    /// time on the same day gives false. A MinValue update time allows almost any current time.
    /// </summary>
    public bool canSign(DateTime currentTime){
        if (currentTime > updateTime && currentTime.Date != updateTime.Date)
        {
            return true;
        }
        return false;
    }

}
