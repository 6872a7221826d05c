/*
 * Wraps TalkingData analytics calls behind a lazily created scene object, so game code can report
 * sessions, missions, events, rewards and purchases. StartAnalytics must run first. It keeps the
 * object across scene loads, starts the SDK with the configured app ID and channel, and binds the
 * account. Mission reports share the stage field: OnBegin sets it, and OnCompleted or OnFailed
 * clear it after reporting. Every SDK call sits in an empty catch, so an SDK error never
 * interrupts gameplay and is silently dropped.
 */
using System.Collections.Generic;
using UnityEngine;
using SocialPlatforms;

public class GameAnalyticsController : MonoBehaviour
{
	[Header(@"- Config -")]
	public string appID;
	public string channel;

    [Header(@"- Runtime -")]
    public bool isRunning;
	public TDGAAccount account;
    public string stage;
    public int stone;
    public string uid = string.Empty;
    private bool first = true;

    static GameAnalyticsController _Ptr = null;
    static public GameAnalyticsController Instance
	{
		get
		{
			// An existing object named Game_Analytics is reused if one is in the scene, and
			// AddMissingComponent avoids attaching a second controller to it.
			if (_Ptr == null) 
			{
				string analyticsObjectName = "Game_Analytics";
				GameObject analytics = GameObject.Find (analyticsObjectName);
				if (analytics == null) 
				{
					analytics = new GameObject (analyticsObjectName);
				}
				_Ptr = NGUITools.AddMissingComponent<GameAnalyticsController> (analytics);
			}
			return _Ptr;
        }
	}

    public void StartAnalytics(string uid)
    {
        DontDestroyOnLoad(gameObject);
        appID = Config.TalkingDataAppID;
        channel = Config.TalkingDataChannel;
        try
        {
            TalkingDataGA.OnStart(appID, channel);
        }catch{}
        SetAccount(uid);
        isRunning = true;
    }

    public void SetAccount(string uid)
    {
        this.uid = uid;
        try
        {
            account = TDGAAccount.SetAccount(uid);
        }
        catch { }
    }

    void OnDestroy() 
    {
        try
        {
            TalkingDataGA.OnEnd();
        }catch {}
    }

    void OnApplicationFocus(bool focus)
    {
        try
        {
        if(focus)
            TalkingDataGA.OnResume();
        else
            TalkingDataGA.OnPause();
        }catch{}
    }

    public void OnBegin(string stageId) 

    {
        if (!string.IsNullOrEmpty(stageId) )
        {
            stage = stageId;
            try
            {
                TDGAMission.OnBegin(stageId);
            }catch{}
        }
    }

    public void OnCompleted()
    {
        // With no stage open the call does nothing, so a second completion or failure is ignored
        // until OnBegin runs again.
        if (!string.IsNullOrEmpty(stage))
        {
            try
            {
                TDGAMission.OnCompleted(stage);
            }catch{}
            stage = string.Empty;
        }
    }

    public void OnFailed(string cause)
    {
        if (!string.IsNullOrEmpty(stage))
        {
            try
            {
                TDGAMission.OnFailed(stage, cause);
            }catch{}
            stage = string.Empty;
        }
    }

    public void OnEvent(string key, Dictionary<string, object> dict = null)
    {
        if (!string.IsNullOrEmpty(key))
        {
            // A null payload becomes an empty dictionary before it reaches the SDK.
            if (dict == null)
                dict = new Dictionary<string, object>();

            try
            {
                TalkingDataGA.OnEvent(key, dict);
            }catch{}
        }
    }

    public void OnReward(double stone, string where)
    {
        try
        {
            TDGAVirtualCurrency.OnReward(stone, where);
        }catch{}
    }

    public void OnPurchase(string item, int count, double stone)
    {
        try
        {
            TDGAItem.OnPurchase(item, count, stone);
        }catch{}
    }

}
