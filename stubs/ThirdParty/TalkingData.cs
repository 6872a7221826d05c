// Stands in for the TalkingData Game Analytics SDK: nothing is sent; each call is recorded in TalkingDataGA.Calls.
using System.Collections.Generic;

public static class TalkingDataGA
{
    public static readonly List<string> Calls = new List<string>();
    internal static void Record(params object[] call) { Calls.Add(string.Join(" ", call)); }

    public static void OnStart(string appId, string channelId) { Record("OnStart", appId, channelId); }
    public static void OnEnd() { Record("OnEnd"); }
    public static void OnPause() { Record("OnPause"); }
    public static void OnResume() { Record("OnResume"); }
    public static void OnEvent(string actionId, Dictionary<string, object> parameters) { Record("OnEvent", actionId, string.Join(",", parameters)); }
}

public class TDGAAccount
{
    public static TDGAAccount SetAccount(string accountId) { TalkingDataGA.Record("SetAccount", accountId); return new TDGAAccount(); }
}

public static class TDGAMission
{
    public static void OnBegin(string missionId) { TalkingDataGA.Record("OnBegin", missionId); }
    public static void OnCompleted(string missionId) { TalkingDataGA.Record("OnCompleted", missionId); }
    public static void OnFailed(string missionId, string cause) { TalkingDataGA.Record("OnFailed", missionId, cause); }
}

public static class TDGAItem
{
    public static void OnPurchase(string item, int itemNumber, double priceInVirtualCurrency) { TalkingDataGA.Record("OnPurchase", item, itemNumber, priceInVirtualCurrency); }
}

public static class TDGAVirtualCurrency
{
    public static void OnReward(double virtualCurrencyAmount, string reason) { TalkingDataGA.Record("OnReward", virtualCurrencyAmount, reason); }
}
