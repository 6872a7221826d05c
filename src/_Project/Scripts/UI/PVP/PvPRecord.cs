/*
 * Holds one PvP battle record parsed from a JSON node: the opponent as a PlayerData, points
 * earned, win flag, replay key, battle log id and battle time, each exposed read-only.
 */
using UnityEngine;
using Json;
using SimpleJSON;
using GameEngine_Battle;
using System;

public class PvPRecord
{
    private PlayerData _playerData;
    private float _pointsEarned;
    private bool _isWin;
    private float _eloScore;
    private string _pvpKey;
    private string _battleLogId;
    private DateTime _battleTime;

    public PvPRecord(JSONNode node)
    {

        if (node != null)
        {
            // The opponent PlayerData is created even when the team or user detail keys are
            // missing, so PData is non-null for any non-null node; a null node leaves every field
            // at its default.
            _playerData = new PlayerData(null);
            if (node["opponent_team"] != null)
            {
                _playerData.SetPetList(node["opponent_team"]["pets"].AsArray);
                _playerData.SetGodPetList(node["opponent_team"]["pet_gods"].AsArray);
            }
            if(node["opponent_user_detail"] != null)
            {
                _playerData.PlayerName = (string)node["opponent_user_detail"]["display_name"];
                _playerData.Level = node["opponent_user_detail"]["lv"].AsInt;
            }        
            _pointsEarned = node["score_earned"].AsFloat;
            // Any nonzero is_win counts as a win.
            _isWin = node["is_win"].AsInt == 0 ? false : true;
            // The key is kept as the node's JSON text, and only when pvp_data is present and not
            // the literal "null"; otherwise PvPKey stays null and PvPRecordElement hides the
            // replay button.
            if (node["pvp_data"] != null && node["pvp_data"].Value != null 
                && node["pvp_data"].Value != "null")
            {
                _pvpKey = node["pvp_data"].ToString();
            }
            
            string formatter = "yyyy-MM-dd HH:mm:ss";
            if (node["battle_time"] != null)
            {
                // ParseExact throws on any other layout; the parsed time is labelled UTC without
                // conversion, and a missing battle_time leaves DateTime's default.
                _battleTime = System.DateTime.SpecifyKind(System.DateTime.ParseExact(node["battle_time"].Value, formatter, System.Globalization.CultureInfo.InvariantCulture), System.DateTimeKind.Utc);
            }
            _battleLogId = (string)(node["battle_log_id"]);
        }
    }

   
    public PlayerData PData
    {
        get
        {
            return _playerData;
        }
    }
    public float PointsEarned
    {
        get
        {
            return _pointsEarned;
        }
    }
    public string PvPKey
    {
        get
        {
            return _pvpKey;
        }
    }
    public string BattleLogId
    {
        get
        {
            return _battleLogId;
        }
    }
    public bool IsWin
    {
        get
        {
            return _isWin;
        }
    }
    public DateTime BattleTime
    {
        get
        {
            return _battleTime;
        }
    }
    
}
