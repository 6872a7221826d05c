/*
 * Static helpers shared across the game. They cover localized time-left text and Unix-time
 * conversion built on GameTime's server-adjusted clock, platform and screen checks, hex-to-color
 * parsing, NGUI alert dialogs, a cached touch-block mask and loading panel placed under the scene
 * object named Camera, sorting-order changes over object trees, and small string, hash and list
 * helpers. Every alert builder closes the alert held in lastAlert, creates a UIAlert, wires
 * buttons that play a sound, close the alert and run the caller's callback, shows it, raises its
 * panel's sortingOrder, and then stores it in lastAlert. The AP purchase flow picks a refill
 * method, asks for confirmation and sends an API request whose success or failure leads to the
 * caller's callbacks.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using System.IO;

/// <summary>
/// Derives from MonoBehaviour, but every member here is static, so it is used without an instance.
/// </summary>
public class Utility : MonoBehaviour
{
    public static string newLine = Environment.NewLine;

    /// <summary>
    /// Localized unit words are read once when the class is initialized. The properties below fetch
    /// again any that came back null, so callers should read the properties rather than these
    /// fields.
    /// </summary>
    private static string _stringDay = Localization.Get("day");
    private static string _stringHrs = Localization.Get("hour");
    private static string _stringMin = Localization.Get("minute");
    private static string _stringEnd = Localization.Get("ended");

    /// <summary>
    /// Queries the localization key again only while the cached value is null. Once it is non-null
    /// it is never reread for the rest of the run.
    /// </summary>
    public static string StringDay
    {
        get 
        {
            if (_stringDay == null)
            {
                _stringDay = Localization.Get("day");
            }
            return _stringDay;
        }
    }

    /// <summary>
    /// Same lazy pattern as StringDay, for the hour word used by TimeLeftString.
    /// </summary>
    public static string StringHrs
    {
        get 
        {
            if (_stringHrs == null)
            {
                _stringHrs = Localization.Get("hour");
            }
            return _stringHrs;
        }
    }

    /// <summary>
    /// Same lazy pattern, for the minute word used by TimeLeftString.
    /// </summary>
    public static string StringMin
    {
        get
        {
            if (_stringMin == null)
            {
                _stringMin = Localization.Get("minute");
            }
            return _stringMin;
        }
    }

    /// <summary>
    /// Same lazy pattern, for the word TimeLeftString returns once the remaining time is zero or
    /// negative.
    /// </summary>
    public static string StringEnd
    {
        get
        {
            if (_stringEnd == null)
            {
                _stringEnd = Localization.Get("ended");
            }
            return _stringEnd;
        }
    }

    /// <summary>
    /// Cached prefab and single live instance of the touch-block mask. Unity makes a destroyed
    /// object compare equal to null, so a destroyed instance is rebuilt on the next call.
    /// </summary>
    private static GameObject _touchBlockPrefab;
    private static GameObject _touchBlockObject;

    /// <summary>
    /// Cached prefab and single live instance of the loading panel. GetLoading fills both fields,
    /// while the hide methods read only the instance.
    /// </summary>
    private static GameObject _loadingIndicatorPrefab;
    private static GameObject _loadingIndicatorObject;

    public static bool IS_CLICKED = false; // 是否要判斷滑動超過一定距離不要觸發onclick

    public static void Log(System.Object msg)
    {
    }

    public static void Trace(System.Object msg)
    {
    }

    public static void LogWarning(System.Object msg)
    {
    }

    public static void LogMethodName()
    {
    }

    /// <summary>
    /// Overwrites persistentDataPath/&lt;filename&gt;.log with the whole message rather than
    /// appending to it. For filename "battle" it writes battle.log in that folder. IO errors from
    /// File.WriteAllText reach the caller.
    /// </summary>
    public static void WriteLogFile(string filename, string logMessage)
    {
        string path = Application.persistentDataPath + "/" + filename + ".log";
        File.WriteAllText(path, logMessage);
    }

    /// <summary>
    /// Shows the message through PopupAlert for 3 seconds with colour ff0000. The value 10002 is
    /// passed through unchanged.
    /// </summary>
    public static void ShwoErrorHUD(string msg)
    {
        PopupAlert.ShowAlertMessage(msg, 3.0f, "ff0000", 10002);
    }

    public static bool IsAppleDevice()
    {
        return Application.platform == RuntimePlatform.IPhonePlayer;
    }

    public static bool IsAndroidDevice()
    {
        // Also returns true when running in the Windows editor, so editor sessions take any branch
        // guarded by this check.
        return ((Application.platform == RuntimePlatform.Android) || (Application.platform == RuntimePlatform.WindowsEditor));
    }

    /// <summary>
    /// An iPhone player whose Screen.width is at least 768 pixels counts as an iPad. Any other
    /// platform returns false whatever the width.
    /// </summary>
    public static bool IsDeviceIpad()
    {
        if (IsAppleDevice())
        {
            if (Screen.width >= 768)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True only on the iPhone player when the current resolution height equals one of the three
    /// listed values. Any other height or platform gives false.
    /// </summary>
    public static bool IsDeviceIphone5()
    {
        if (IsAppleDevice())
        {
            if (Screen.currentResolution.height == 1136 || Screen.currentResolution.height == 1334 || Screen.currentResolution.height == 2208)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Platform-independent aspect test where width divided by height above 0.56875 counts as a
    /// tablet. For example, 1080x1920 gives 0.5625 and returns false, while 1536x2048 gives 0.75
    /// and returns true. The float casts matter because integer division would give 0 for every
    /// portrait screen.
    /// </summary>
    public static bool isIpadOrTablet()
    {
        if ((float)Screen.width / (float)Screen.height > 0.56875f)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Formats time1 minus time2 seconds, and a zero or negative difference gives an empty string.
    /// Under one day it uses TimeSpan's hh:mm:ss text, minus its first three characters when
    /// showMinuteSecondOnly is set: 3725 seconds gives 01:02:05, or 02:05. A day or more gives days
    /// and hours joined to Localization.Get words with no spaces, so 90000 seconds gives 1, the day
    /// word, 1, the hour word.
    /// </summary>
    public static string TimeString(long time1, long time2, bool showMinuteSecondOnly = false)
    {
        long timeDiff = time1 - time2;

        if (timeDiff > 0)
        {
            
            TimeSpan span = TimeSpan.FromSeconds(timeDiff);

            if (timeDiff < 86400)
            {
                return showMinuteSecondOnly ? span.ToString().Substring(3) : span.ToString();
            }
            else
            {
                return span.Days + Localization.Get("day") + span.Hours + Localization.Get("hour");
                
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Passes both flags straight to GameTime.UnixTime, which supplies every "now" used in this
    /// class.
    /// </summary>
    public static long CurrentUnixTime(bool utc = false, bool offsetFromServer = true)
    {
        return GameTime.UnixTime(utc, offsetFromServer);
    }

    /// <summary>
    /// Reads CurrentUnixTime with false and converts it. With utc true the result stays UTC kind.
    /// With utc false the device's current UTC offset is added and the kind becomes Local.
    /// </summary>
    public static DateTime GetServerNow(bool utc = true)
    {
        return UnixtimeToDateTime(CurrentUnixTime(false), !utc);
    }

    /// <summary>
    /// Truncates the server Unix time down to a multiple of 86400 before converting, so 90061
    /// becomes 86400. Unlike GetServerNow, the flag given to CurrentUnixTime here is !utc.
    /// </summary>
    public static DateTime GetServerToday(bool utc = true)
    {
        long serverUnix = CurrentUnixTime(!utc);
        serverUnix -= (serverUnix % 86400);
        return UnixtimeToDateTime(serverUnix, !utc);
    }

    /// <summary>
    /// Integer division by 86400 truncates toward zero. 172799 gives 1, and -1 gives 0.
    /// </summary>
    public static int SecondsToDay(int seconds)
    {
        return seconds / (int)TimeSpan.FromDays(1).TotalSeconds;
    }

    /// <summary>
    /// Unix epoch in UTC, the base of every Unix-time conversion below.
    /// </summary>
    public static DateTime date1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    /// <summary>
    /// Adds unix seconds to the epoch. With addTimezone it adds the UTC offset in effect at
    /// DateTime.Now and marks the result Local, so 0 with a +8 hour offset gives the epoch plus 8
    /// hours, kind Local. Without addTimezone the result keeps UTC kind.
    /// </summary>
    public static DateTime UnixtimeToDateTime(long unix, bool addTimezone = true)
    {
        DateTime normalDate = date1970.AddSeconds(unix);
        if (addTimezone)
        {
            return DateTime.SpecifyKind(normalDate.Add(TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now)), DateTimeKind.Local);
        }
        return normalDate;
    }

    /// <summary>
    /// Always applies the local offset before formatting. The default format gives zero-padded day,
    /// month, four-digit year.
    /// </summary>
    public static string UnixtimeToDateString(long unix, string format = "dd/MM/yyyy")
    {
        return UnixtimeToDateTime(unix).ToString(format);
    }

    /// <summary>
    /// Picks UTC or local "now" to match the date's Kind, so Unspecified counts as UTC. The result
    /// is positive when the date is in the past.
    /// </summary>
    public static TimeSpan GetTimePassed(DateTime date)
    {
        bool isUtc = date.Kind != DateTimeKind.Local;
        return GetServerNow(isUtc).Subtract(date);
    }

    /// <summary>
    /// Mirror of GetTimePassed: the date minus now, which turns negative once the date has passed.
    /// </summary>
    public static TimeSpan GetTimeRemain(DateTime date)
    {
        bool isUtc = date.Kind != DateTimeKind.Local;
        return date.Subtract(GetServerNow(isUtc));
    }

    /// <summary>
    /// Splits seconds into days, hours and minutes by repeated mod and div, and keeps only the two
    /// largest units. More than one day shows days only, exactly one day shows day and hours, under
    /// a day shows hours and minutes, and under an hour shows minutes only. For example, 93784
    /// gives day 1, hour 2, minute 3, so the output is " 1 &lt;day&gt; 2 &lt;hour&gt;". 45 seconds
    /// gives " 0 &lt;minute&gt;". Zero or negative returns the ended word, and every other result
    /// starts with a space.
    /// </summary>
    public static string TimeLeftString(long sec)
    {
        if (sec > 0)
        {
            long second = sec % 60;
            sec = sec / 60;

            long minute = sec % 60;
            sec = sec / 60;

            long hour = sec % 24;
            sec = sec / 24;

            long day = sec;

            if (day > 1)
            {
                return " " + day + " " + StringDay;
            }
            else if (day > 0)
            {
                return " " + day + " " + StringDay + " " + hour + " " + StringHrs;
            }
            else if (hour > 0)
            {
                return " " + hour + " " + StringHrs + " " + minute + " " + StringMin;
            }
            else
            {
                return " " + minute + " " + StringMin;
            }
        }

        return StringEnd;
    }

    public static string TimeLeftStringByDateTime(DateTime time)
    {
        // Convert.ToInt64 rounds to the nearest whole number with ties to even. So 59.5 remaining
        // seconds become 60, which shows as " 1 <minute>".
        long sec = Convert.ToInt64(GetTimeRemain(time).TotalSeconds);
        return TimeLeftString(sec);
    }

    public static string UTCTimeLeftStringByDateTime(DateTime time)
    {
        // Same computation as TimeLeftStringByDateTime. UTC versus local handling comes only from
        // the Kind of the date given, via GetTimeRemain.
        long sec = Convert.ToInt64(GetTimeRemain(time).TotalSeconds);
        return TimeLeftString(sec);
    }

    /// <summary>
    /// Open while the current time of day, read from local-kind server time, lies in the range from
    /// start inclusive to end exclusive. With "20:00" and "21:00" it is open from 20:00:00 until
    /// just before 21:00, and an end earlier than the start never matches. A null or empty start
    /// means closed without the end being read. TimeSpan.Parse throws on a malformed string.
    /// </summary>
    public static bool IsGuildBossBattleOpen()
    {
        bool isOpen = false;
        if (ServerSettingManager.SharedManager.guild_boss_start_hour != null && ServerSettingManager.SharedManager.guild_boss_start_hour != string.Empty)
        {
            TimeSpan currentTS = GetServerNow(false).TimeOfDay;
            TimeSpan startTS = TimeSpan.Parse(ServerSettingManager.SharedManager.guild_boss_start_hour);
            TimeSpan endTS = TimeSpan.Parse(ServerSettingManager.SharedManager.guild_boss_end_hour);
            if (currentTS >= startTS && currentTS < endTS)
            {
                isOpen = true;
            }
        }
        return isOpen;
    }

    /// <summary>
    /// Strips every "0x" and "#" from the string, then reads two hex digits each for red, green and
    /// blue. Alpha is read only when exactly eight digits remain, and is 255 otherwise. '#FF8000'
    /// gives (255,128,0,255), and 'FF800080' gives alpha 128. Fewer than six digits make Substring
    /// throw, and non-hex characters make byte.Parse throw.
    /// </summary>
    public static Color hexToColor(string hex)
    {
        hex = hex.Replace("0x", string.Empty);
        hex = hex.Replace("#", string.Empty);

        byte alpha = 255;
        byte red = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        byte green = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        byte blue = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);

        if (hex.Length == 8)
        {
            alpha = byte.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
        }

        return new Color32(red, green, blue, alpha);
    }

    public static void ShowPasswordInput(Transform parent,Action<string> onComfirm,Action onClose = null,int inputLength = 4,string message = "",UIInput.KeyboardType keyboardType = UIInput.KeyboardType.Default,UIInput.InputType inputType = UIInput.InputType.Standard)
    {
        // Makes a new popup instance on every call, placed under parent at local z -100 with unit
        // scale. All options then go to PasswordInputPopup.Setup, and nothing here closes earlier
        // popups.
        GameObject alert = GameObject.Instantiate(Resources.Load("Prefabs/Other/PasswordInputPopUp")) as GameObject;
        alert.transform.parent = parent;
        alert.transform.localPosition = new Vector3(0, 0, -100);
        alert.transform.localScale = Vector3.one;
        alert.GetComponent<PasswordInputPopup>().Setup(onComfirm,onClose,inputLength,message,keyboardType,inputType);
    }
    
    /// <summary>
    /// Most recent alert shown by the builders below. Each builder closes it before creating its
    /// own alert and then stores the new one here, so a new alert normally replaces the previous
    /// one.
    /// </summary>
    public static UIAlert lastAlert = null;

    public static void CloseLastAlert()
    {
        // Closes only an alert that still exists and is active in the hierarchy. A destroyed alert
        // compares equal to null and is skipped.
        if (lastAlert != null && lastAlert.gameObject.activeInHierarchy)
        {
            lastAlert.Close();
        }
    }

    public static UIAlert ShowAlertNoButton(string title, string message = "")
    {
        Utility.CloseLastAlert();
        // This alert has no buttons, so the caller must close it, through the returned reference
        // or CloseLastAlert.
        UIAlert alert = UIAlert.create(title, message, UIAlert.Layout.HORIZONTAL, 550, 400);
        //	add
        alert.Show();

        // Only the alert's panel gets sortingOrder 10300, because withChildren is false.
        ResetRenderOrder(alert.panel.gameObject, 10300, false);

        lastAlert = alert;
        return alert;
    }
    /// <summary>
    /// This popup dialog have only one button.
    /// </summary>
    public static UIAlert ShowAlertMessageBox(string title, string message = "", string button = "", Action callback = null, NGUIText.Alignment aligrment = NGUIText.Alignment.Center)
    {
        Utility.CloseLastAlert();
        UIAlert alert = UIAlert.create(title, message, UIAlert.Layout.HORIZONTAL, 550, 400);
        //	button - confirm
        var confirmBtn = alert.Add<UIButton>(UIAlert.ConfirmButtonTemplate);

        // 按鈕文字使用傳進來的字串
        if (!string.IsNullOrEmpty(button))
        {
            // When a button text is given, it replaces the text of the first direct child that has
            // a UILabel, and the loop stops there. Otherwise the template's own label text stays.
            for (int i = 0; i < confirmBtn.transform.childCount; i++)
            {
                var confirmBtnLabel = confirmBtn.transform.GetChild(i).GetComponent<UILabel>();

                if (confirmBtnLabel != null)
                {
                    confirmBtnLabel.text = button;
                    break;
                }
            }
        }

        // The handler plays the confirm sound and runs callback before closing, so the callback
        // still sees this alert open.
        EventDelegate.Set(confirmBtn.onClick, delegate
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
            if (callback != null)
            {
                callback();
            }
            alert.Close();
        });
        var anchorPoint = alert.border.bottomAnchor;
        alert.buttonConfirm = confirmBtn;

        alert.messageLabel.alignment = aligrment;
        //	add
        alert.Show();

		// A higher sortingOrder, 10800 instead of the usual 10300, is used while
		// SceneLoading.isShowLoading is set.
		int newRenderOrder = SceneLoading.isShowLoading ? 10800 : 10300;

		ResetRenderOrder(alert.panel.gameObject, newRenderOrder, false);

        lastAlert = alert;
        return alert;
    }

    public static UIAlert ShowAlertWithCancel(string title, string message = "", Action onConfirm = null, Action onCancel = null)
    {
        Utility.CloseLastAlert();
        var alert = UIAlert.create(title, message, UIAlert.Layout.HORIZONTAL, 550, 400);
        //	button - cancel
        alert.buttonCancel = alert.Add<UIButton>(UIAlert.CancelButtonTemplate);
        alert.buttonCancel.onClick.Add(new EventDelegate(() =>
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_back);
            if(onCancel != null)
            {
                onCancel();
            }
            alert.Close();
        }));
        //	button - confirm
        alert.buttonConfirm = alert.Add<UIButton>(UIAlert.ConfirmButtonTemplate);
        alert.buttonConfirm.onClick.Add(new EventDelegate(() => 
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
            if (onConfirm != null)
            {
                onConfirm();
            }
            alert.Close();
        }));
        //	add
        alert.Show();

        ResetRenderOrder(alert.panel.gameObject, 10300, false);

        lastAlert = alert;
        return alert;
    }

    /// <summary>
    /// 延遲一段時間後顯示的訊息窗
    /// </summary>
    public static IEnumerator ShowAlertMessageBoxAfterDelay(string title, string message = "", Action callback = null, float delay = 0.2f)
    {
        // Coroutine that must be run through StartCoroutine on some MonoBehaviour. After delay
        // seconds it shows a one-button box with the template's default button text.
        yield return new WaitForSeconds(delay);
        ShowAlertMessageBox(title, message, string.Empty, callback);
    }

    public static void ShowTouchBlockAndDismissAfterDelay(float delay = 0.2f)
    {
        // The prefab is loaded from Resources once and then kept.
        if (_touchBlockPrefab == null)
        {
            _touchBlockPrefab = Resources.Load("Prefabs/Common/TouchBlockMask") as GameObject;
        }

        // Does nothing if a mask already exists, so delay only applies when a mask is first
        // created. Without an object named Camera, the mask stays at the scene root with the
        // prefab's transform.
        if (_touchBlockObject == null)
        {
            _touchBlockObject = GameObject.Instantiate(_touchBlockPrefab) as GameObject;

            TouchBlockMask tbMask = _touchBlockObject.GetComponent<TouchBlockMask>(); 
            tbMask.ShowIconDelay = delay;
            GameObject camera = GameObject.Find("Camera");
            if (camera)
            {
                _touchBlockObject.transform.parent = camera.transform;
                _touchBlockObject.transform.localPosition = Vector3.zero;
                _touchBlockObject.transform.localScale = Vector3.one;
            }
        }
    }

    public static FullScreenLoading GetLoading()
    {
        // Loads the prefab once and instantiates it only when no live instance exists. The
        // instance is renamed to FullScreenLoading.ObjectName and placed under Camera when one is
        // found.
        if (_loadingIndicatorPrefab == null)
        {
            _loadingIndicatorPrefab = Resources.Load("Prefabs/Pages UI/NowLoadingPanel") as GameObject;
        }

        if (_loadingIndicatorObject == null)
        {
            _loadingIndicatorObject = GameObject.Instantiate(_loadingIndicatorPrefab) as GameObject;
            _loadingIndicatorObject.name = FullScreenLoading.ObjectName;
            GameObject camera = GameObject.Find("Camera");
            if (camera)
            {
                _loadingIndicatorObject.transform.parent = camera.transform;
                _loadingIndicatorObject.transform.localPosition = Vector3.zero;
                _loadingIndicatorObject.transform.localScale = Vector3.one;
            }

            // Kept inactive after creation so it stays hidden until showLoadingIndicator turns it
            // on.
            _loadingIndicatorObject.SetActive(false);
        }

        return _loadingIndicatorObject.GetComponent<FullScreenLoading>();
    }
    
    public static FullScreenLoading showLoadingIndicator(bool isFullLoading = false, float showIconDelay = 0.5f)
    {
        // Sets the half or full mode on the component first and activates its GameObject
        // afterwards. Only half mode uses showIconDelay.
        FullScreenLoading loadingAction = GetLoading();
                
        if (isFullLoading == false)
        {
            loadingAction.showHalfLoading(showIconDelay);
        }
        else
        {
            loadingAction.showFullLoading();
        }
		loadingAction.gameObject.SetActive (true);
		return loadingAction;
    }
    
    /// <summary>
    /// Acts only on a panel that already exists. If GetLoading never ran or the object was
    /// destroyed, nothing happens. It passes 0.2 to hiddenFullLoading.
    /// </summary>
    public static void hideFullLoadingIndicator()
    {
        if (_loadingIndicatorObject)
        {
            FullScreenLoading loadingAction = _loadingIndicatorObject.GetComponent<FullScreenLoading>();
            loadingAction.hiddenFullLoading(0.2f);
        }
    }

    /// <summary>
    /// Same guard as hideFullLoadingIndicator, but passes 0.02 to hiddenHalfLoading.
    /// </summary>
    public static void hideHalfLoadingIndicator()
    {
        if (_loadingIndicatorObject)
        {
            FullScreenLoading loadingAction = _loadingIndicatorObject.GetComponent<FullScreenLoading>();
            loadingAction.hiddenHalfLoading(0.02f);
        }
    }
    

    /// <summary>
    /// Sets the same sortingOrder on whichever UIPanel, SpriteRenderer, ParticleSystemRenderer and
    /// MeshRenderer the object has. A MeshRenderer with no shared material is skipped. Recursive
    /// calls use the default withChildren=true, so one call with true covers the whole subtree
    /// depth-first. The alert builders pass false to change only the panel object.
    /// </summary>
    public static void ResetRenderOrder(GameObject obj, int order, bool withChildren = true)
    {
        UIPanel uiPanel = obj.GetComponent<UIPanel>();
        if (uiPanel)
        {
            uiPanel.sortingOrder = order;
        }
        
        SpriteRenderer spRender = obj.GetComponent<SpriteRenderer>();
        if (spRender)
        {
            spRender.sortingOrder = order;
        }
        ParticleSystemRenderer partRender = obj.GetComponent<ParticleSystemRenderer>();
        if (partRender)
        {
            partRender.sortingOrder = order;
        }
        MeshRenderer meshRender = obj.GetComponent<MeshRenderer>();
        if (meshRender != null && meshRender.sharedMaterial != null)
        {
            meshRender.sortingOrder = order;
        }
        
        if (withChildren)
        {
            for (int i=0; i<obj.transform.childCount; i++)
            {
                Transform child = obj.transform.GetChild(i);
                ResetRenderOrder(child.gameObject, order);
            }
        }
    }

    /// <summary>
    /// Offsets values rather than setting them, which keeps relative order inside the subtree. A
    /// UIPanel gets both sortingOrder and depth raised, a UIWidget its depth, and renderers their
    /// sortingOrder. An increment of 5 on a panel at depth 2 and order 10 gives depth 7 and order
    /// 15. A negative increment lowers them.
    /// </summary>
    public static void AddRenderOrder(GameObject obj, int orderIncreasement, bool withChildren = true)
    {
        UIPanel uiPanel = obj.GetComponent<UIPanel>();
        if (uiPanel)
        {
            uiPanel.sortingOrder += orderIncreasement;
            uiPanel.depth += orderIncreasement;
        }

        UIWidget uiWidget = obj.GetComponent<UIWidget>();
        if (uiWidget)
        {
            uiWidget.depth += orderIncreasement;
        }

        SpriteRenderer spRender = obj.GetComponent<SpriteRenderer>();
        if (spRender)
        {
            spRender.sortingOrder += orderIncreasement;
        }
        ParticleSystemRenderer partRender = obj.GetComponent<ParticleSystemRenderer>();
        if (partRender)
        {
            partRender.sortingOrder += orderIncreasement;
        }
        MeshRenderer meshRender = obj.GetComponent<MeshRenderer>();
        if (meshRender != null && meshRender.sharedMaterial != null)
        {
            meshRender.sortingOrder += orderIncreasement;
        }

        if (withChildren)
        {
            for (int i = 0; i < obj.transform.childCount; i++)
            {
                Transform child = obj.transform.GetChild(i);
                AddRenderOrder(child.gameObject, orderIncreasement);
            }
        }
    }

    public static void ResetSpineShader(GameObject obj)
    {
    }

    public static void ResetPariticlesShader(GameObject obj)
    {
    }

    /// <summary>
    /// Appends an empty 1x1 UIWidget child on the grid's layer, at zero position and unit scale,
    /// giving the grid one more small child to lay out when it repositions. A null grid is ignored.
    /// </summary>
    public static void InsertGridBottomInsetObject(UIGrid grid)
    {
        if (grid != null)
        {
            GameObject inset = new GameObject();
            inset.transform.parent = grid.gameObject.transform;
            inset.transform.localPosition = Vector3.zero;
            inset.transform.localScale = Vector3.one;
            inset.layer = grid.gameObject.layer;
            UIWidget bottomInset = inset.AddComponent<UIWidget>();
            bottomInset.width = 1;
            bottomInset.height = 1;
        }
    }

    /// <summary>
    /// Branches on the refill method AP_Purchase_Setting picks for ap_needed. The Gem and item
    /// paths call confirmCallback only after the server request succeeds. They call cancelCallback
    /// when the dialog is cancelled or the request fails.
    /// </summary>
    public static void showAPPurchaseDialog(int ap_needed,Action confirmCallback = null,Action cancelCallback = null)
    {
        PlayerData player = MainGameController.RunningGame.playerInfo;
        AP_Refill_Method_Data method_Data = AP_Purchase_Setting.SharedSetting.getRefillMethod(ap_needed);
        switch(method_Data.method){
            case AP_Purchase_Setting.AP_Refill_Method.None:
                // In the None case, a message box appears only once today's purchase count has
                // reached the limit. Otherwise nothing is shown and no callback runs.
                if (player.dailyAPPurchaseTimes >= AP_Purchase_Setting.SharedSetting.PurchaseLimit)
                {
                    ShowAlertMessageBox("次數用完", "每日次數用完不能購買", string.Empty, cancelCallback);
                }
                break;
            case AP_Purchase_Setting.AP_Refill_Method.Gem:
                AP_Purchase_Data apData = method_Data.apData;
                // A null apData ends the Gem case with no dialog and no callback.
                if (apData != null)
                {
                    // The cost shown and charged comes from the first entry of CostDataList. The
                    // AP amount in the message comes from the first entry of RewardDataList.
                    ShowConfirmPurchaseDialog(Localization.Get("AP_Purchase_Title"), string.Empty, apData.CostDataList[0].RewardType, apData.CostDataList[0].Value, () =>
                    {
                        int price = apData.CostDataList[0].Value;
                        // The gem balance is checked when the player confirms, not when the dialog
                        // opens. With too few gems, a message box whose button runs cancelCallback
                        // appears instead of the request.
                        if (player.GemsAmount >= price)
                        {
                            APIRequest apiRequest = new APIRequest(APIPath.PurchaseAP, NetworkHandler.HTTP_METHOD_GET, null);

                            APIRequester.Instance.SendAPIRequestWithResponse(apiRequest,
                            (JSONNode responseJSONNode) =>
                            {
                                GA.PurchaseAP(price);

                                if (confirmCallback != null)
                                {
                                    confirmCallback();
                                }
                            },
                            (www, apiError) =>
                            {
                                Utility.Trace("AP Purchase fail!!!!!");
                                if (cancelCallback != null)
                                {
                                    cancelCallback();
                                }
                            });
                        }
                        else
                        {
                            ShowAlertMessageBox(Localization.Get("GemNoEnoughTitle"), Localization.Get("GemNoEnoughMessage"), string.Empty, cancelCallback);
                        }
                    }, cancelCallback, string.Empty, string.Format(Localization.Get("AP_Purchase_Message"), apData.RewardDataList[0].Value));
                }
                break;
            case AP_Purchase_Setting.AP_Refill_Method._30APItem:
            case AP_Purchase_Setting.AP_Refill_Method._FullAPItem:
                // The message is built from the quantity, the item name and the quantity times the
                // per-item AP value found by asset id, so 3 items worth 10 each gives 30. The
                // APValue_dict lookup throws if the asset id has no entry.
                string extraMsg = string.Format(Localization.Get("AP_Purchase_Item_Format"),method_Data.QTY,((ItemData)method_Data.item.Setting).ItemName,method_Data.QTY*AP_Purchase_Setting.SharedSetting.APValue_dict[method_Data.item.AssetId]);
                // Request body for UseItem: which item to use and how many.
                Hashtable info = new Hashtable ();
                info.Add("itemID", method_Data.item.AssetId);
                info.Add("amount", method_Data.QTY);
                ShowConfirmPurchaseDialog(Localization.Get("AP_Purchase_Title"), "使用",method_Data.item.RewardType,method_Data.QTY,() =>{
                    APIRequest apiRequest = new APIRequest(APIPath.UseItem, NetworkHandler.HTTP_METHOD_POST, info);

                    APIRequester.Instance.SendAPIRequestWithResponse(apiRequest,
                    (JSONNode responseJSONNode) =>
                    {
                        // The local item count is lowered only after the server accepts the
                        // request, so a failed request leaves it unchanged. itemDict must already
                        // hold this asset id.
                        player.itemDict[method_Data.item.AssetId].ItemQTY -= method_Data.QTY;
                        if (confirmCallback != null)
                        {
                            confirmCallback();
                        }
                    },
                    (www, apiError) =>
                    {
                        Utility.Trace("AP Purchase fail!!!!!");
                        if (cancelCallback != null)
                        {
                            cancelCallback();
                        }

                    });
                },
                cancelCallback, 
                method_Data.item.AssetId,
                extraMsg);
                break;
        }
    }

    public static UIAlert ShowGemNotEnoughDialog()
    {
        // Confirm opens the gem shop, and cancel just closes the alert.
        return ShowConfirmDialog(Localization.Get("GemNoEnoughTitle"), Localization.Get("GemNoEnoughAndAskMessage"), () =>
        {
            ShowGemShopDialog();
        }); 
    }

    public static void ShowGemShopDialog(bool inBattle = false, Action onClose = null)
    {
        // Opens the gem shop through CommonMethod.ShowPopUpPage and stores onClose on its
        // controller, replacing any earlier value.
        GameObject gemShop = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/Shop/GemShopPopup") as GameObject, inBattle);
        GemShopPopup gemShopPopupCtrl = gemShop.GetComponent<GemShopPopup>();
        gemShopPopupCtrl.onCloseCallBack = onClose;
    }

    public static UIAlert ShowConfirmDialog(string title, string message, Action confirmCallback = null, Action cancelCallback = null)
    {
        Utility.CloseLastAlert();
        var alert = UIAlert.create(title, message, UIAlert.Layout.HORIZONTAL, 550, 400);
        //	button - cancel
        var cancelBtn = alert.Add<UIButton>(UIAlert.CancelButtonTemplate);
        // Both handlers close the alert before running their callback, so a callback can open
        // another alert through these helpers.
        cancelBtn.onClick.Add(new EventDelegate(() =>
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
            alert.Close();
            if (cancelCallback != null)
            {
                cancelCallback();
            }
        }));
        //	button - confirm
        var confirmBtn = alert.Add<UIButton>(UIAlert.ConfirmButtonTemplate);
        confirmBtn.onClick.Add(new EventDelegate(() =>
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
            alert.Close();
            if (confirmCallback != null)
            {
                confirmCallback();
            }
        }));
        var anchorPoint = alert.border.bottomAnchor;

        //	add
        alert.Show();

        // Labels are set after Show, to the localized cancel and confirm words.
        cancelBtn.GetComponentInChildren<UILabel>().text = Localization.Get("cancel");
        confirmBtn.GetComponentInChildren<UILabel>().text = Localization.Get("confirm");

        ResetRenderOrder(alert.panel.gameObject, 10300, false);
				
        lastAlert = alert;
        return alert;
    }
    
    public static UIAlert ShowConfirmPurchaseDialog(string title, string actionString, RewardType rewardType,int cost ,Action confirmCallback = null, Action cancelCallback = null, string assetID = "",string extraMsg = "", bool useActionNameOnly = false)
    {
        Utility.CloseLastAlert();
        // createConfirm may return null. In that case nothing is wired, lastAlert keeps its old
        // value, and the caller receives null.
        var alert = UIAlert.createConfirm(title,rewardType,cost,actionString,assetID,extraMsg,useActionNameOnly);
        if (alert != null)
        {
            //	button - cancel
            alert.buttonCancel = alert.Add<UIButton>(UIAlert.CancelButtonTemplate);
            alert.buttonCancel.onClick.Add(new EventDelegate(() =>
            {
                SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
                alert.Close();
                if (cancelCallback != null)
                {
                    cancelCallback();
                }
            }));
            //	button - confirm
            alert.buttonConfirm = alert.Add<UIButton>(UIAlert.ConfirmButtonTemplate);
            alert.buttonConfirm.onClick.Add(new EventDelegate(() =>
            {
                SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
                alert.Close();
                if (confirmCallback != null)
                {
                    confirmCallback();
                }
            }));
            //	add
            alert.Show(new Vector2(0, 110), () => { 
                    if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.DrawPet)
                    {
                        //指引孵化
                        PagesManager pageMgr = MainGameController.RunningGame.pageManager;
                        pageMgr.TutorialControl.ShowFingerOnTarget(alert.buttonConfirm.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, () =>                                   {

                            pageMgr.TutorialControl.Hide(); }, false);
                        pageMgr.TutorialControl.FingerScale = Vector3.one;
                    }
                });

            alert.buttonCancel.GetComponentInChildren<UILabel>().text = Localization.Get("cancel");
            // Uses the localized confirm word when useActionNameOnly is set or actionString is
            // empty, and actionString itself otherwise.
            alert.buttonConfirm.GetComponentInChildren<UILabel>().text = useActionNameOnly ? Localization.Get("confirm") : (actionString == string.Empty? Localization.Get("confirm") : actionString);

            ResetRenderOrder(alert.panel.gameObject, 10300, false);

            lastAlert = alert;
        }
        return alert;
    }
	
    public static void ShowMultiPurchaseDialog(RewardType rewardType, int cost,RewardData assetData, int Limit = 0, MultiPurchasePopup.OnConfirmPurchaseDelegate confirmCallback = null, int extraCost = 0, int monthlyCount = 0)
    {
        // Opens the multi-purchase popup priced by reward type. If the prefab has no
        // MultiPurchasePopup, the popup still opens but is left unconfigured.
        GameObject multiPurchase = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Common/MultiPurchasePopup") as GameObject, false);
        MultiPurchasePopup multPurchasePopup = multiPurchase.GetComponent<MultiPurchasePopup>();
        if (multPurchasePopup != null)
        {
            multPurchasePopup.SetupPageData(rewardType,cost, assetData, Limit, extraCost, monthlyCount);
            multPurchasePopup.OnConfirmPurchase = confirmCallback;
        }
    }

    public static void ShowMultiPurchaseDialog(string pointID, int currentPoint, int cost, RewardData assetData, int Limit = 0, MultiPurchasePopup.OnConfirmPurchaseDelegate confirmCallback = null, int extraCost = 0, int monthlyCount = 0)
    {
        // Overload for point-priced purchases. It passes pointID and currentPoint instead of a
        // reward type and is otherwise the same.
        GameObject multiPurchase = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Common/MultiPurchasePopup") as GameObject, false);
        MultiPurchasePopup multPurchasePopup = multiPurchase.GetComponent<MultiPurchasePopup>();
        if (multPurchasePopup != null)
        {
            multPurchasePopup.SetupPageData(pointID, currentPoint, cost, assetData, Limit, extraCost, monthlyCount);
            multPurchasePopup.OnConfirmPurchase = confirmCallback;
        }
    }

    public static UIAlert ShowConfirmUnlockDialog(string message, string actionString, RewardData consumeAsset, Action confirmCallback = null, Action cancelCallback = null)
    {
        Utility.CloseLastAlert();
        // confirmString is the localized confirm word followed by actionString, and it goes to
        // createUnlock.
        string confirmString = Localization.Get("confirm") + actionString; 
        int itemValue = RewardData.FindItemCurrentValue(consumeAsset.RewardType, consumeAsset.AssetId);
        // Amount of the consumed asset left after paying: 5 owned at a cost of 3 leaves 2, while a
        // cost of 7 leaves -2.
        int remainValue = itemValue - consumeAsset.Value;

        var alert = UIAlert.createUnlock(confirmString,consumeAsset,message,itemValue,remainValue);
        //	button - cancel
        var cancelBtn = alert.Add<UIButton>(UIAlert.CancelButtonTemplate);
        cancelBtn.onClick.Add(new EventDelegate(() =>
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
            alert.Close();
            if (cancelCallback != null)
            {
                cancelCallback();
            }
        }));
        //	button - confirm
        var confirmBtn = alert.Add<UIButton>(UIAlert.ConfirmButtonTemplate);
        // Confirm is disabled whenever the remainder would be negative, so a player who cannot pay
        // can only cancel.
        confirmBtn.isEnabled = remainValue >= 0;
        confirmBtn.onClick.Add(new EventDelegate(() =>
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
            alert.Close();
            if (confirmCallback != null)
            {
                confirmCallback();
            }
        }));
        //	add
        alert.ShowUnlock(new Vector2(0, 110), () => {
            // The pointer is forced only while the StageClockTowerBattle1 tutorial step is not yet
            // true, and only for the two listed asset ids.
            if (!TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.StageClockTowerBattle1).AsBool())
            {
                //冒險任務要求
                if (consumeAsset.AssetId == "9021004" || consumeAsset.AssetId == "9022004")
                {
                    //指引派遣
                    PagesManager pageMgr = MainGameController.RunningGame.pageManager;
                    pageMgr.TutorialControl.ShowFingerOnTarget(confirmBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, () =>                                   {

                        pageMgr.TutorialControl.Hide(); }, false);
                    pageMgr.TutorialControl.FingerScale = Vector3.one;
                }
            }
            });

        cancelBtn.GetComponentInChildren<UILabel>().text = Localization.Get("cancel");
        confirmBtn.GetComponentInChildren<UILabel>().text = actionString == string.Empty ? Localization.Get("confirm") : actionString;

        ResetRenderOrder(alert.panel.gameObject, 10300, false);

        lastAlert = alert;
        return alert;
    }

    public static UIAlert ShowScrollListDialog(string title, string message, GameObject elementPrefab, List<object> dataList, UIScrollModule.OnCellUpdate updateElement, int itemHeight = 100,bool isShowConfirmBtn = true,bool isShowCloseBtn = true, Action confirmCallback = null, Action cancelCallback = null,string overWriteConfirmLabel = "",string overWriteCancelLabel = "")
    {
        Utility.CloseLastAlert();
        // This alert is taller (700) than the 400 used by the other dialogs, to hold the scroll
        // view.
        var alert = UIAlert.CreateWithScrollView(title, message, UIAlert.Layout.HORIZONTAL, 550, 700);
        var anchorPoint = alert.border.bottomAnchor;
        
        // Both buttons are optional. The border's bottom anchor targets the last button added, so
        // confirm wins when both are shown.
        if (isShowCloseBtn)
        {
            var closeBtn = alert.Add<UIButton>(UIAlert.CancelButtonTemplate);
            closeBtn.onClick.Add(new EventDelegate(() =>
            {
                SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
                alert.Close();
                if (cancelCallback != null)
                {
                    cancelCallback();
                }
            }));

            anchorPoint.target = closeBtn.transform;
        }
        if (isShowConfirmBtn)
        {
            var confirmBtn = alert.Add<UIButton>(UIAlert.ConfirmButtonTemplate);
            confirmBtn.onClick.Add(new EventDelegate(() =>
            {
                SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
                alert.Close();
                if (confirmCallback != null)
                {
                    confirmCallback();
                }
            }));
            
            anchorPoint.target = confirmBtn.transform;
        }

        // The offset is applied even when no button was added, in which case the anchor keeps
        // whatever target it already had.
        anchorPoint.Set(0.0f,-80);
        alert.Show();

        // Scroll setup runs after Show. It sets the cell size and prefab, starts initPool with 6
        // and updateElement as a coroutine on the alert, then hands over the data list.
        alert.scrollModule._listGrid.itemSize = itemHeight;
        alert.scrollModule.ElementPrefab = elementPrefab;
        alert.StartCoroutine(alert.scrollModule.initPool(6, updateElement));
        alert.scrollModule.SetDataList(dataList);


       

        // Moves the whole alert 200 units up in local space after it is shown.
        alert.transform.localPosition = new Vector3(0, 200, 0);

        ResetRenderOrder(alert.panel.gameObject, 10300, false);

        lastAlert = alert;
        return alert;
    }

    public static string sha1Hashed(string input)
    {
        // ASCII encoding turns every non-ASCII character into '?' before hashing.
        byte[] bytes = System.Text.Encoding.ASCII.GetBytes(input);
        return sha1Hashed(bytes);
    }

    /// <summary>
    /// Returns the 40-character lowercase hex SHA-1 digest. Each of the 20 hash bytes is written as
    /// two uppercase hex digits, and the whole string is then lowercased.
    /// </summary>
    public static string sha1Hashed(byte[] inputBytes)
    {
        System.Security.Cryptography.SHA1 sha1 = System.Security.Cryptography.SHA1.Create();
        byte[] hash = sha1.ComputeHash(inputBytes);
        
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            sb.Append(hash[i].ToString("X2"));
        }

        return sb.ToString().ToLower();
    }

    public static string DictionaryToString(Dictionary<string,string> dic)
    { 
        // Produces a brace-wrapped listing with one tab-indented "key" : "value" line per entry,
        // and keys and values are inserted as they are. An empty dictionary gives an opening
        // brace, a newline and a closing brace.
        string Str = "{\n";
        foreach(KeyValuePair<string,string> de in dic){
            Str += "\t\"" + de.Key + "\" : \"" + de.Value + "\"\n";
        }
        Str += "}";    
        return Str;
    }
    /// <summary>
    /// 取得寵物符文顏色圖檔
    /// </summary>
    public static string getPropertySpriteName(BlockType rune)
    {
        // Maps the five colour block types to icon sprite names. Any other BlockType gives an
        // empty string.
        switch (rune)
        {
            case BlockType.COLOR_RED:
                return "Icon_Fire";
            case BlockType.COLOR_BLUE:
                return "Icon_Aqua";
            case BlockType.COLOR_GREEN:
                return "Icon_Earth";
            case BlockType.COLOR_YELLOW:
                return "Icon_Electric";
            case BlockType.COLOR_DARK:
                return "Icon_Dark";
            default:
                return string.Empty;
        }
    }
    
    /// <summary>
    /// 取得寵物種族圖檔
    /// </summary>
    public static string getClanSpriteName(int clanID)
    {
        // Clan ids 1 to 4 map to race icons. Any other id, including 0 or a negative one, gives
        // the unknown icon.
        switch (clanID)
        {
            case 1:
                return "raceicon_human";
            case 2:
                return "raceicon_natrual";
            case 3:
                return "raceicon_sprite";
            case 4:
                return "raceicon_machine";
            default:
                return "raceicon_unknown";
        }
    }

    /// <summary>
    /// Lazy sequence of count values starting at start. It has no argument checks: a count of zero
    /// or less yields nothing, and values past int.MaxValue wrap around in the default unchecked
    /// context.
    /// </summary>
    public static IEnumerable<int> Range(int start, int count)
    {
        int i = 0;
        while (i < count)
        {
            yield return start + i;
            ++i;
        }
    }

    public static void DestroyChildren(Transform trans)
    {
        // Children are collected first because detaching each one changes childCount and the child
        // indices during the loop.
        List<GameObject> tempCells = new List<GameObject>();
        for (int i = 0; i < trans.childCount; i++) 
        {
            tempCells.Add(trans.GetChild(i).gameObject);
        }

        foreach (GameObject obj in tempCells)
        {
            // Deactivating and unparenting each child makes it vanish and leaves trans empty right
            // away. Destroy itself only takes effect at the end of the frame.
            obj.SetActive(false);
            obj.transform.parent = null;
            GameObject.Destroy(obj);
        }
    }

    /// <summary>
    /// 取得相鄰元素間的差值
    /// </summary>
    /// <param name="values"> 遞增序列</param>
    public static List<int> ValueGap(List<int> values)
    {
        // The result is as long as the input and starts with 0, followed by each element minus the
        // one before it. [3, 5, 9] gives [0, 2, 4], and an empty input still returns [0].
        List<int> gaps = new List<int>() { 0 };
        for (int i = 1; i < values.Count; i++)
        {
            gaps.Add(values[i] - values[i - 1]);
        }

        return gaps;
    }
}
