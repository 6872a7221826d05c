/*
 * Builds and starts an HTTP call to a game API endpoint with Unity's WWW class. A constructor
 * records the path, method, parameters, cookies and whether to sign the call. Then initialize
 * picks the domain and encodes the parameters by method: form fields for POST, a UTF-8 JSON body,
 * or a query string otherwise. It adds the shared headers through generalHeaders and creates the
 * WWW object, which starts the transfer. The static APICall wraps these steps for callers that
 * only need success and failure callbacks, and it hands the request to APIRequester.
 */
using System;
using UnityEngine;
using System.Collections;
using LitJson;
using SimpleJSON;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

#pragma warning disable

public class APIRequest {

    public string name = string.Empty;

    public string _apiPath;
    public string _method;
    public Hashtable _parameters;
    public bool _authenication;
    /// <summary>
    /// Stays null until initialize runs; after that it is the live transfer.
    /// </summary>
    public WWW _www;
    private string _cookies;
    private string _fullPath = string.Empty;
    public bool dontShowError = false;
    public bool printLog = true;
    public bool saveLog = false;
    public float simLose = 0f;

	public APIRequest( string apiPath, string method ) : this( apiPath, method, null, null ) {
	}

	public APIRequest( string apiPath, string method, Hashtable parameters ) : this( apiPath, method, parameters, null ) {
	}

	public APIRequest( string apiPath, string networkHandlerHttpMethod, Hashtable parameters, string cookies ) {
		
        _apiPath = apiPath;
        _method = networkHandlerHttpMethod;
		_parameters = parameters;
        // The signing decision is taken from the login state at construction, not when initialize
        // runs.
        _authenication = MainGameController.RunningGame.isUserLogined();
		_cookies = cookies;
    }

	/// <summary>
	/// The caller sets signing explicitly here, for example to send an unsigned call before login.
	/// </summary>
	public APIRequest( string apiPath, string networkHandlerHttpMethod, bool authenication, Hashtable paramters = null, string cookies = null) {
		_apiPath = apiPath;
		_method = networkHandlerHttpMethod;
		_parameters = paramters;
		_authenication = authenication;
		_cookies = cookies;
	}

    internal void initialize() {
        // A subserver domain, when set, replaces the main domain; either one is joined with the
        // version and the endpoint path.
        if (string.IsNullOrEmpty(APIPath.API_SUBSERVER_DOMAIN))
            _fullPath = APIPath.API_MAIN_DOMAIN + APIPath.API_VERSION + _apiPath;
        else
            _fullPath = APIPath.API_SUBSERVER_DOMAIN + APIPath.API_VERSION + _apiPath;

        if (_method == NetworkHandler.HTTP_METHOD_POST) {
            WWWForm form = new WWWForm();
            if (_parameters != null) {
                foreach (string key in _parameters.Keys) {
                    // A List<string> value expands into indexed fields, so "ids" with ["a","b"]
                    // sends ids[0]=a and ids[1]=b.
                    if (_parameters[key].GetType() == typeof(List<string>)) {
                        int index = 0;
                        foreach (string str in _parameters[key] as List<string>) {
                            form.AddField(key + "[" + index + "]", str);
                            index++;
                        }

                        // An empty list still sends the bare key with an empty value, so the
                        // server sees the parameter.
                        if (index == 0)
                            form.AddField(key, string.Empty);

                    } else {
                        form.AddField(key, _parameters[key].ToString());
                    }
                }
            }

            // Passes form.headers in so that generalHeaders adds the shared headers to the form's
            // own headers.
            var header = generalHeaders(form.headers, _cookies);
            _www = new WWW(_fullPath, form.data, header);

        } else if (_method == NetworkHandler.HTTP_METHOD_JSON) {
            string json;
            if (_parameters != null && _parameters.ContainsKey("json")) {
                // Only the "json" entry is sent, and it must be a JSONNode; any other keys are
                // ignored on this path.
                json = (_parameters["json"] as JSONNode).ToString();
            } else {
                json = "{}";
            }

            Dictionary<string, string> formHaders = new Dictionary<string, string>();
            formHaders.Add("Content-Type", "text/json");
            formHaders.Add("Content-Length", json.Length.ToString());

            var headers = generalHeaders(formHaders, _cookies);
            UTF8Encoding encoding = new System.Text.UTF8Encoding();

            _www = new WWW(_fullPath, encoding.GetBytes(json), headers);
        } else {
            // The base URL is lowercased before the query string is appended, so the parameter
            // values keep their case.
            _fullPath = _fullPath.ToLower();
            string queryString = paramtersToQueryStr(_parameters);
            if (queryString.Length > 0)
                _fullPath = _fullPath + "?" + queryString;

            Dictionary<string, string> headers = generalHeaders(null, _cookies);

            _www = new WWW(_fullPath, null, headers);
        }
    }

    /// <summary>
    /// Adds entries to the dictionary it is given rather than to a copy, and Dictionary.Add throws
    /// if a caller already supplied one of these keys.
    /// </summary>
    private Dictionary<string, string> generalHeaders(Dictionary<string, string> formHeaders=null, string cookies = null) {
        Dictionary<string, string> headers;

        if (formHeaders != null)
            headers = formHeaders;
        else 
            headers = new Dictionary<string, string>();

        headers.Add("User-Agent", userAgent());
        headers.Add("X-SYMENIA-DEVICE-TYPE", Utility.IsAndroidDevice() ? "android" : "ios");
        if (MainGameController.RunningGame.playerInfo.DeviceUID != null && MainGameController.RunningGame.playerInfo.DeviceUID.Length > 0) {
            headers.Add("X-SYMENIA-DEVICE", MainGameController.RunningGame.playerInfo.DeviceUID);
        }

		if ( cookies != null ) {
			headers.Add ( "Cookie", cookies );
		}

        if (_authenication) {
            headers.Add("X-SYMENIA-SERVER-PREFIX", MainGameController.RunningGame.playerInfo.ServerPrefix);
            headers.Add("X-SYMENIA-USER", MainGameController.RunningGame.playerInfo.UserID);
            
            // The digest is the SHA-1 of the method string and the user token joined by "$", so a
            // call signed for one method does not match another.
            string tokenString = _method + "$" + MainGameController.RunningGame.playerInfo.UserToken;
            headers.Add("X-SYMENIA-DIGEST", Utility.sha1Hashed(tokenString));
        }

        return headers;
    }

    private string userAgent() {
        return "PuzzleRPG/" + Config.AppVersion + " " + SystemInfo.deviceModel + "/" + SystemInfo.deviceType + " "
                + SystemInfo.operatingSystem + "/" + SystemInfo.deviceName;
    }

    /// <summary>
    /// Entries are joined with "&amp;". A list value becomes key%5B0%5D=v0&amp;key%5B1%5D=v1, an
    /// empty list becomes "key=", and a null table yields an empty string.
    /// </summary>
    private string paramtersToQueryStr(Hashtable paramters){
        string result = string.Empty;
        if (paramters != null) {
            int i=0;
            foreach (DictionaryEntry entry in paramters) {
                if (i > 0)
                    result += "&";

                if (paramters[entry.Key.ToString()].GetType() == typeof(List<string>)) {
                    int j = 0;
                    foreach (string str in paramters[entry.Key.ToString()] as List<string>) {
                        if (j > 0)
                            result += "&";
                        result += entry.Key.ToString() + escapeURLToUppercase("[") + j + escapeURLToUppercase("]") + "=" + escapeURLToUppercase(str);
                        j++;
                    }

                    if (j == 0) {
                        result += entry.Key.ToString() + "=";
                    }
                } else {
					result += entry.Key.ToString() + "=" + escapeURLToUppercase(entry.Value.ToString());
                }

				i++;
            }
        }

        return result;
    }

    private string escapeURLToUppercase(string input) {
        string result = WWW.EscapeURL(input); 
		// Uppercases the hex digits of each percent escape, so a lowercase escape such as %2f
		// becomes %2F while the other text is left unchanged.
		Regex regex = new Regex("%[a-f0-9]{2}");
		string extendedResults = regex.Replace(result, delegate(Match m){return m.Value.ToUpperInvariant();});
        return extendedResults;
    }

    /// <summary>
    /// Simple API Caller
    /// </summary>
    /// <param name="path">API Patha use APIPaht.</param>
    /// <param name="httpMethod">HttpMethod use NetworkHandlerhttpMethod.</param>
    /// <param name="param">Parameters use Hashtable</param>
    /// <param name="callbackFn">callbackFn returns JSONNode when success.</param>
    /// <param name="errorCallbackFN">Error CallbackFN in case failed.</param>
    public static void APICall(string path, string method, Hashtable args = null, Action<JSONNode> onSucceeded = null, Action onFailed = null)
    {
        // Uses the constructor that sets signing from the current login state.
        var api = new APIRequest(
            path,
            method,
            args
            );

        // The failure lambda drops the WWW and APIError details, so onFailed learns only that the
        // call failed.
        APIRequester.Instance.SendAPIRequestWithResponse(
            api,
            (JSONNode responseJSONNode) =>
            {
                if (onSucceeded != null) { onSucceeded(responseJSONNode); }
            },
            (WWW www, APIError apiError) =>
            {
                if (onFailed != null) { onFailed(); }
            });
    }

    /// <summary>
    /// Plan HideLoading : Utility.hideHalfLoadingIndicator();
    /// </summary>
    /// <param name="node"></param>
    public static void APICallDefaultCallback(JSONNode node)
    {
        // Ignores the response and only hides the half loading indicator, for callers that need no
        // result handling.
        Utility.hideHalfLoadingIndicator();
    }
}

#pragma warning restore
