/*
 * Shows a loading overlay in two modes: full mode adds a background texture, a pet portrait with
 * its name and a random localized tip, while half mode shows only the centered icon, optionally
 * after a delay. Each show or hide call stops running coroutines and restarts showAnimation, so
 * the latest call wins. Update counts down a minimum display time that the hide branch waits out,
 * except for a start cover shown from Awake.
 */
using System.Collections;
using UnityEngine;

public class FullScreenLoading : MonoBehaviour
{
    [SerializeField]
    private GameObject IconObj;
    [SerializeField]
    public UITexture background;
    [SerializeField]
    public	UITexture	image;
    [SerializeField]
    private UILabel lb_tips;
    [SerializeField]
    private UILabel lb_name;
    [SerializeField]
    private UIWidget blocker;
    public GameObject black;

    public static string ObjectName = "_loadingIndicatorObject";

    private const float fullShowTime = 1.0f;
    private const float halfShowTime = 0.2f;

    /// <summary>
    /// Seconds of minimum display left. Update lowers it while canCloseFlag is false, and the hide
    /// branch waits whatever remains.
    /// </summary>
    private float canCloseTimer = 0f;
    /// <summary>
    /// True once the overlay may close without waiting. In half mode with an icon delay it is also
    /// true during that delay, so a hide then closes at once.
    /// </summary>
    private bool canCloseFlag = false;
    private bool isCloseCalled;
    private bool isFullLoading = false;
    private bool callToShow = false;
    private float showIconDelay = 0.5f;

    private Sprite _sprite;

    // 安妮的ID, 如果loading上的寵物消失，至少有她上
    private const string defaultLoadingPetID = "1028";
    private const string defaultLoadingPetName = "血染魔偶．安妮";   

    public bool asStartCover = false;

    /// <summary>
    /// As a start cover, the overlay goes straight to full mode, and the black panel stays on until
    /// Start clears it after the first frame.
    /// </summary>
    void Awake () {
        if (asStartCover)
            showFullLoading ();
        black.SetActive (asStartCover);
    }

    IEnumerator Start ()
    {
        // 先讓畫面黑著，等等所有東西到位之後再關閉這個黑色區塊
        yield return new WaitForEndOfFrame ();
        black.SetActive (false);
    }
    void Update ()
    {
        if (asStartCover) {

        } else {
            // Example: showHalfLoading(0.5) sets both flags. After 0.5 s this branch clears them,
            // and the else branch then counts down the 0.2 s timer. A hide at 0.3 s closes with no
            // extra wait, while a hide at 0.6 s waits the remaining 0.1 s.
            if (canCloseFlag && callToShow) {			
                showIconDelay -= Time.deltaTime;
                if (showIconDelay <= 0.0f) {
                    showIconDelay = 0.0f;
                    canCloseFlag = false;
                    callToShow = false;
                }
            } else if (!canCloseFlag) {
                canCloseTimer -= Time.deltaTime;
                if (canCloseTimer <= 0) {
                    canCloseTimer = 0;
                    canCloseFlag = true;
                }
            }
        }
    }

    void OnDestroy(){	
        if(background.mainTexture != null)
            Destroy(background.mainTexture);		
        if(image.mainTexture != null)
            Destroy(image.mainTexture);
    }

    public void showFullLoading(){
        // Runs when the overlay is inactive or in half mode, so a full request upgrades a half
        // overlay; a repeat call while already full does nothing.
        if(!this.gameObject.activeSelf || (this.gameObject.activeSelf && !isFullLoading)){

            isFullLoading = true;

            this.gameObject.SetActive(true);
            blocker.gameObject.SetActive(true);

            IconObj.transform.localPosition = new Vector3(246.0f,-495.0f,0f);	
            IconObj.transform.localScale = new Vector3(40.0f,40.0f);

            background.mainTexture = AssetsManager.CreateTextureFromDocumentPath("/loading/Background.png",TextureWrapMode.Clamp,FilterMode.Bilinear,4);
            background.gameObject.SetActive(true);

            canCloseFlag = false;
            showIconDelay = 0;
            callToShow = false;

            canCloseTimer = fullShowTime;

            StopAllCoroutines();
            StartCoroutine(showAnimation(true));        
        }
    }		

    public void showHalfLoading( float showIconDelay = 0.5f){
        // Only starts from an inactive overlay; a half request while any overlay is up is ignored.
        if( !this.gameObject.activeSelf){

            isFullLoading = false;

            this.gameObject.SetActive(true);	
            blocker.gameObject.SetActive(true);

            IconObj.transform.localPosition = Vector3.zero;	
            IconObj.transform.localScale = new Vector3(70.0f,70.0f);

            background.gameObject.SetActive(false);

            // A positive delay hides the icon for that long and holds off the 0.2 s minimum until
            // it ends; zero or less starts the minimum at once.
            if( showIconDelay > 0.0f){
                this.showIconDelay = showIconDelay;
                callToShow = true;
                canCloseFlag = true;
            }else{
                canCloseFlag = false;
                this.showIconDelay = 0;
                callToShow = false;
            }

            canCloseTimer = halfShowTime;	

            StopAllCoroutines();
            StartCoroutine(showAnimation(true));        
        }
    }

    public void hiddenFullLoading(float delay = 0){
        if( this.gameObject.activeSelf){
            // A start cover never runs the Update timers, so setting the flag lets it close
            // without waiting on canCloseTimer.
            if (asStartCover)
                canCloseFlag = true;
            Utility.Trace("Full loading close");
            StopAllCoroutines();
            StartCoroutine(showAnimation(false,  delay));
        }
    }
    
    public void hiddenHalfLoading( float delay = 0){
        // Ignored in full mode, so a half-loading caller cannot close a full overlay.
        if( this.gameObject.activeSelf && !isFullLoading){
            StopAllCoroutines();
            StartCoroutine(showAnimation(false, delay));
        }			
    }

    private IEnumerator showAnimation(bool isShow, float delay = 0){

        if( isShow){
            // show
            blocker.gameObject.SetActive(true);

            if( callToShow && showIconDelay > 0.0f){			
                yield return new WaitForSeconds(showIconDelay);
            }	

            // show igor
            IconObj.SetActive(isShow);
            
            bool finishGuide = MainGameController.RunningGame.playerInfo.IsUserGuideFinished();
            // The rest of the show path runs only in full mode; half mode ends after the icon is
            // enabled.
            if ( isFullLoading ) {	
                Texture2D texture = null;
                // Before the user guide is finished, or when the picked ID is not in the pet
                // table, texture stays null and the default pet below is used.
                if (finishGuide) {
                    SimpleJSON.JSONArray petIDList = Config.CurrentSetting [ConfigKey.kSysConfig] ["loading_image"].AsArray;
                    lb_name.text = string.Empty;
                    lb_tips.gameObject.SetActive (false);
                    if (petIDList != null) {
                        string petID = petIDList [UnityEngine.Random.Range (0, petIDList.Count)].Value;
                        if (ServerSettingManager.SharedManager.dict_AllPetBaseInfo.ContainsKey (petID)) {
                            lb_name.text = ServerSettingManager.SharedManager.dict_AllPetBaseInfo [petID].Name;
                            texture = AssetsManager.CreatePetBigIconSpriteWithPetId (petID);
                        }
                        yield return new WaitForEndOfFrame ();
                    } 
                } 
                if (texture == null) {
                    texture = AssetsManager.CreatePetBigIconSpriteWithPetId (defaultLoadingPetID);
                    lb_name.text = defaultLoadingPetName;
                    yield return new WaitForEndOfFrame ();
                }

                image.mainTexture = texture;

                yield return new WaitForEndOfFrame ();

                lb_tips.gameObject.SetActive(true);
                      
                // Tip numbers run from 1 to the localized count, padded to three digits, so a
                // count of 12 gives loading_tips_001 to loading_tips_012. A missing key keeps the
                // previous text, and a non-numeric count makes int.Parse throw.
                int tipsCount = int.Parse (Localization.Get("loading_tips_count"));
                string key = "loading_tips_" + UnityEngine.Random.Range(1, tipsCount + 1).ToString("D3");
                if (Localization.Exists(key)) 
                {
                    lb_tips.text = Localization.Get(key);
                }
                yield return new WaitForSeconds(delay);	
                          
                if( isShow){
                    CommonMethod.faldInOut(background.gameObject, 1.0f, halfShowTime);
                }else{
                    CommonMethod.faldInOut(background.gameObject, 0.0f, halfShowTime);
                }

                yield return new WaitForSeconds(halfShowTime);
            }
        }else{

            yield return new WaitForSeconds(delay);

            // Waits for whatever minimum display time Update has not yet counted down. For
            // example, a full overlay hidden 0.3 s after showing, with a delay of 0, waits about
            // 0.7 s more.
            if( !canCloseFlag){
                yield return new WaitForSeconds(canCloseTimer);
            }

            blocker.gameObject.SetActive(false);
            if (!asStartCover && isFullLoading) {
                Resources.UnloadUnusedAssets ();
                yield return new WaitForSeconds (0.5f);
            }

            IconObj.SetActive(isShow);

            SoundManger.SharedInstance._sfxAudioSource.volume = Config.CurrentSetting [ConfigKey.kLocalSettingSFX].AsFloat;
                    
            if( isFullLoading){
                CommonMethod.faldInOut(background.gameObject, isShow ?1.0f:0.0f, 0.1f);	
                yield return new WaitForSeconds(0.1f);
            }
            
            this.gameObject.SetActive(false);
            if (!asStartCover && isFullLoading) {
                Resources.UnloadUnusedAssets ();
            }
        }
    }
}
