using UnityEngine;
using SimpleJSON;

// Json資料整理
// formate: "stage id":[FLAG,PARA]
// FLAG -> 0:locked 1:防止搶輔助池 2:PARA=unlock小關數 3:PARA = not Beginner User
// PARA -> 指定解開*小關的量
public class DataEventStage : DataEventBattle
{
    public const int IDX_UNLOCK_COUNT = 1;

    int _unlockCount;       // 解開關卡要求的大關數

    public int UnlockCount
    {
        get
        {
            return _unlockCount;
        }
        set
        {
            _unlockCount = value;
        }
    }

    public DataEventStage(string stageID,JSONNode nodeData):base(stageID,nodeData)
    {
        JSONArray arrData = nodeData.AsArray;
        // The base constructor has already set ID and IsLocked. PARA at index 1 is the unlock
        // count.
        UnlockCount = arrData[IDX_UNLOCK_COUNT].AsInt;
    }
}
