/*
 * Holds one sign-in event parsed from a server JSON object. The constructor copies each known key
 * only when it is present and not the literal string "null". Absent fields therefore keep their
 * defaults: null strings, empty lists and a loop of -1. Normal rewards are read as one list per
 * day and final rewards as a flat list. Three speech lists supply the popup's messages for the
 * claim stages.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class SignInEventData{
    /// <summary>
    /// Read from the skippable key as an integer: 0 maps to liberty and 1 to constraint.
    /// </summary>
    public enum SignInType{
        liberty,
        constraint
    }

    //common
    public string ID;
    public string name;
    public string description;
    public string imageParh;
    public string finalRewardDescription;
    public SignInType signInType;
    public System.DateTime starTime;
    public System.DateTime endTime;
    public string signInGroup;
    public List<RewardData> finalRewards=new List<RewardData>();
    public List<List<RewardData>> normalRewards = new List<List<RewardData>>();
    public int loop = -1;

    public List<string> beforeNormalReward = new List<string>();
    public List<string> beforeFinalReward = new List<string>();
    public List<string> afterReward = new List<string>();

    public SignInEventData(JSONNode dataNode = null){
        if (dataNode != null)
        {
            var data = dataNode["id"];
            if (data != null && !data.Value.Equals("null"))
            {
                this.ID = data.Value;
            }


            data = dataNode["name"];
            if (data != null && !data.Value.Equals("null"))
            {
                this.name = data.Value;
            }

            data = dataNode["description"];
            if (data != null && !data.Value.Equals("null"))
            {
                this.description = data.Value;
            }

            data = dataNode["final_description"];
            if (data != null && !data.Value.Equals("null"))
            {
                this.finalRewardDescription = data.Value;
            }

            data = dataNode["img_path"];
            if (data != null && !data.Value.Equals("null"))
            {
                this.imageParh = data.Value;
            }

            data = dataNode["skippable"];
            if (data != null && !data.Value.Equals("null"))
            {
                int skippableInt = data.AsInt;

                this.signInType = (SignInType)skippableInt;
            }

            data = dataNode["group_id"];
            if (data != null && !data.Value.Equals("null"))
            {
                this.signInGroup = data.Value;
            }

            data = dataNode["start_time"];
            if (data != null && !data.Value.Equals("null"))
            {
                // Convert.ToDateTime throws a FormatException on a string it cannot parse, so a
                // bad start or expiry time stops construction here, unlike the TryParse fallback
                // in SignInRecord.
                this.starTime = System.Convert.ToDateTime(data.Value);
            }

            data = dataNode["expiry_time"];
            if (data != null && !data.Value.Equals("null"))
            {
                this.endTime = System.Convert.ToDateTime(data.Value);
            }

            data = dataNode["loop"];
            if (data != null && !data.Value.Equals("null"))
            {
                this.loop = data.AsInt;
            }

            data = dataNode["price_settings"];
            if (data != null && !data.Value.Equals("null"))
            {
                // price_settings is an array of arrays. Each inner array is one day, and each
                // element becomes one RewardData, so [[a,b],[c]] gives day 1 with two rewards and
                // day 2 with one.
                foreach(var dayNode in data.AsArray)
                {
                    List<RewardData> rewardList = new List<RewardData>();
                    foreach(var reward in dayNode.AsArray)
                    {
                        RewardData rewardData = new RewardData(reward);
                        rewardList.Add(rewardData);
                    }
                    normalRewards.Add(rewardList);
                }
            }

            data = dataNode["final_reward"];
            if (data != null && !data.Value.Equals("null"))
            {
                // final_reward is a single flat array; each element is one final reward, shown
                // after the normal days.
                foreach (var dayNode in data.AsArray)
                {
                        RewardData rewardData = new RewardData(dayNode);

                        finalRewards.Add(rewardData);
                }
            }


            // speech_before fills beforeNormalReward, final_speech fills beforeFinalReward and
            // speech_after fills afterReward, each in array order; the popup reads only the first
            // entry of the last two.
            data = dataNode["speech_before"];
            if (data != null && !data.Value.Equals("null"))
            {
                foreach (var dayNode in data.AsArray)
                {
                    beforeNormalReward.Add(dayNode.Value);
                }
            }

            data = dataNode["final_speech"];
            if (data != null && !data.Value.Equals("null"))
            {
                foreach (var dayNode in data.AsArray)
                {
                    beforeFinalReward.Add(dayNode.Value);
                }
            }

            data = dataNode["speech_after"];
            if (data != null && !data.Value.Equals("null"))
            {
                foreach (var dayNode in data.AsArray)
                {
                    afterReward.Add(dayNode.Value);
                }
            }

        }
    }


}
