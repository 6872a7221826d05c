/*
 * Lazily created singleton that holds bond data per pet ID. Reload parses a JSON object keyed by
 * pet ID and builds one Kizuna per key. GetActive(pet_id) lists the bond effects that the player's
 * owned partners currently reach. PetToJson and TeamToJson write those effects as objects with "a"
 * for the effect ID and "v" for its values. GetActive(id, json) reads that form back into Battle
 * entries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using SimpleJSON;
using GameEngine_Pet;

public class KizunaManager : MonoBehaviour
{
    // [Status]
    private static KizunaManager _ptr = null;
    public static KizunaManager Share
    {
        get
        {
            // The first access creates a persistent object named Kizuna that survives scene loads.
            // Unity's null comparison also triggers re-creation if that object was destroyed.
            if (_ptr == null)
            {
                var go = new GameObject("Kizuna");
                DontDestroyOnLoad(go);
                _ptr = go.AddComponent<KizunaManager>();
            }

            return _ptr;
        }
    }

    public Dictionary<string, Kizuna> dict = new Dictionary<string, Kizuna>();

    // [Method]
    public static bool Opened { get { return MainGameController.RunningGame.playerInfo.Level >= Config.kizunaOpenRank; } }
    public static bool Has(string petID) { return Share.dict.ContainsKey(petID); }
    public static Kizuna Get(string petID) { return Has(petID) ? Share.dict[petID] : null; }
    
    // [Method - 從 JSON 初始化設定]
    public void Reload(string json)
    {
        var jsonData = JsonMapper.ToObject(json);

        // dict is not cleared, so an ID absent from the new JSON keeps its old data, and a
        // repeated ID is replaced.
        foreach (System.Collections.DictionaryEntry de in (System.Collections.Specialized.IOrderedDictionary)jsonData)
        {
            Kizuna kizuna = new Kizuna();
            kizuna.whoIam = de.Key as string;
            kizuna.Setup(de.Value as JsonData);
            dict[kizuna.whoIam] = kizuna;
        }
    }

    // [Method - 利用曾經戦鬥過的隊伍, 匯出狀態資訊]
    public static List<Kizuna.Battle> GetActive(string pet_id)
    {
        var result = new List<Kizuna.Battle>();
        var player = MainGameController.RunningGame.playerInfo;

        // Both ownership of the pet and bond data for it are required; otherwise the list is
        // empty.
        if (player.PetIdMap.ContainsKey(pet_id) && Has(pet_id))
        {
            foreach (var pair in Get(pet_id).pairs)
            {
                var friendID = pair.Key;

                // Partners the player does not own, or whose map entry points to no pet, are
                // skipped.
                if (player.PetIdMap.ContainsKey(friendID) && player.PetList.ContainsKey(player.PetIdMap[friendID]))
                {
                    var petID = player.PetIdMap[friendID];
                    var value = pair.Value.Get(player.PetList[petID]);

                    if (value != null)
                        result.Add(new Kizuna.Battle() { friend = friendID, affect = pair.Value.affect, value = value.value });
                }
            }
        }

        return result;
    }

    public static JSONNode TeamToJson(PlayerBattleTeam team)
    {
        JSONClass json = new JSONClass();

        foreach (var pet in team.PetList)
            json[pet.pet_id] = PetToJson(pet);

        return json;
    }

    // [Method - 戦鬥參數匯出]
    public static JSONArray PetToJson(PetSerializedData_v2 pet)
    {
        var jsonArray = new JSONArray();

        if (pet != null)
        {
            foreach (var active in GetActive(pet.pet_id))
            {
                JSONClass item = new JSONClass();

                item["a"] = new JSONData(active.affect.id);

                var jsonValue = new JSONArray();
                foreach (var v in active.value)
                    jsonValue.Add(new JSONData(v));

                item["v"] = jsonValue;

                jsonArray.Add(item);
            }
        }            

        return jsonArray;
    }

    // [Method - 戦鬥參數讀取]
    public static List<Kizuna.Battle> GetActive(string id, JSONNode json)
    {
        var result = new List<Kizuna.Battle>();

        // A null json or a missing id gives an empty list.
        if (json != null && json[id] != null)
        {
            foreach (JSONNode item in json[id].AsArray)
            {
                // A malformed item is skipped without aborting the rest of the list.
                try
                {
                    Kizuna.Battle battle = new Kizuna.Battle();

                    battle.affect = KizunaAffect.FromID(item["a"].AsInt);

                    foreach (JSONNode v in item["v"].AsArray)
                        battle.value.Add(v.AsFloat);

                    // Entries with no effect or no values are dropped.
                    if (battle.affect != null && battle.value.Count > 0)
                        result.Add(battle);
                }
                catch { }
            }
        }

        return result;
    }
}
