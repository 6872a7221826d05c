using UnityEngine;
using SimpleJSON;

// Json資料整理
// formate: "stage id":[FLAG,PARA]
// FLAG -> 0:locked 1:防止搶輔助池 2:PARA= 未知 3:not Beginner User
// PARA -> 指定解開*小關的量
public class DataEventBattle
{
    /// <summary>
    /// Position of FLAG in the stage's JSON array.
    /// </summary>
    public const int IDX_IS_LOCKED = 0;

    string _id = string.Empty;    // 關卡ID

    bool _locked = false;

    public string ID
    {
        get
        {
            return _id;
        }
        set
        {
            _id = value;
        }
    }

    public bool IsLocked
    {
        get
        {
            return _locked;
        }
        set
        {
            _locked = value;
        }
    }

    public DataEventBattle(string stageID, JSONNode nodeData)
    {
        ID = stageID;

        JSONArray arrData = nodeData.AsArray;

        // Locked only when FLAG (element 0) is 0. Any other flag leaves the stage unlocked.
        IsLocked = arrData.Count >= 0 ? arrData[0].AsInt == 0 : false;
    }
}
