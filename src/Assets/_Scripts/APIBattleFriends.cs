/*
 * Fetches the player's friend list from the API. It keeps the raw JSON array and a TeamateData
 * list built through PlayerDataManager, and isCalling stays true while a request is outstanding.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using System.Collections.Generic;
using SimpleJSON;

public class APIBattleFriends : MonoBehaviour
{
    public JSONArray friendList;
    public List<TeamateData> friendHelperList = new List<TeamateData>();
    public bool isCalling;
    public bool loadInBackground = true;

    public static APIBattleFriends _Ptr = null;

    /// <summary>
    /// Creates the single instance lazily, on a new GameObject parented under APIRequester's
    /// transform.
    /// </summary>
    public static APIBattleFriends Share
    {
        get
        {
            if (_Ptr == null)
            {
                _Ptr = new GameObject("api_battlefriends") { transform = { parent = APIRequester.Instance.transform } }
                        .AddComponent<APIBattleFriends>();
            }
            return _Ptr;
        }
    }
    public void RequestList()
    {
        // Stops any earlier CallApi coroutine, abandoning its wait loop, before starting a fresh
        // one.
        StopAllCoroutines();
        StartCoroutine(CallApi());
    }

    public IEnumerator CallApi()
    {
        // The loading indicator is shown, and later hidden, only for foreground loads.
        if (!loadInBackground)
        {
            Utility.showLoadingIndicator(false, 0.5f);
        }

        isCalling = true;

        var wait = true;

        Hashtable param = new Hashtable();
        var apiRequest = new APIRequest(APIPath.FriendList, NetworkHandler.HTTP_METHOD_GET, param);

        APIRequester.Instance.SendAPIRequestWithResponse(apiRequest,
            delegate(JSONNode responseJSONNode)
            {
                friendList = responseJSONNode["teammate_list"].AsArray;

                // The old list is cleared before being replaced, so any code still holding it sees
                // it empty.
                friendHelperList.Clear();
                friendHelperList = new List<TeamateData>();
                foreach (JSONNode friendNode in friendList)
                {
                    friendHelperList.Add(PlayerDataManager.Manager.AddPlayer(friendNode));
                }

                wait = false;
            },
            delegate(WWW www, APIError apiError)
            {
                // On failure the previous lists are kept unchanged; only the wait flag is
                // released.
                wait = false;
            });


        WaitForEndOfFrame eof = new WaitForEndOfFrame();
        while (wait)
            yield return eof;

        if (!loadInBackground)
        {
            Utility.hideHalfLoadingIndicator();
        }

        isCalling = false;
    }
}
