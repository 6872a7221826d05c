/*
 * One package banner. Setup stores the package and its purchase callback, shows the countdown
 * board only for packages with an end time, and loads the banner image. Update can scale the
 * banner by its horizontal position and refreshes the countdown until the package ends. A click
 * opens PackageDetailPopup through a coroutine that holds the shared Utility.IS_CLICKED flag, so
 * repeat clicks on any banner are ignored while it runs.
 */
using UnityEngine;
using System.Collections;
using System;

public class PackageBanner : MonoBehaviour
{
    public UITexture bannerTexture;

    public MallPackageSetting packageSetting;

    public GameObject packageDetailPrefab;

    public System.Action onPurchaseSuccess;

    public ImageLoader imageLoader;

    public UILabel timeLeftLabel;
    public UISprite timeLeftBoard;


    public bool scaleByPosition;

    public bool isFrontbanner;

    bool isEnd = false;

    void Awake()
    {
        // Awake uses the inspector value; a later Setup call changes scaleByPosition without
        // touching this component.
        GetComponent<UIButtonScale>().enabled = !scaleByPosition;
    }

    public void Setup(MallPackageSetting packageSetting, Action onPurchaseSuccess = null, bool scaleByPosition = false)
    {
        isEnd = false;
        this.packageSetting = packageSetting;
        this.onPurchaseSuccess = onPurchaseSuccess;
        this.scaleByPosition = scaleByPosition;
        timeLeftBoard.gameObject.SetActive(packageSetting.endTime > 0);

        if (packageSetting.bannerPath != null && packageSetting.bannerPath != string.Empty && packageSetting.bannerPath != "null")
        {
            imageLoader.LoadImage(packageSetting.bannerPath, 0, 0);
        }
    }

    void Update()
    {
        if (scaleByPosition)
        {
            // Example: x 0.25 gives 142 and a scale of about 0.86; the scale falls from 1 at x 0
            // to 0.7 once the value reaches 300.
            int deltaPosition = (int)Math.Abs(transform.position.x * 568);
            float scale = 1 - 0.3f * (Math.Min(deltaPosition, 300) / 300f);
            transform.localScale = new Vector3(scale, scale, scale);

            // Crossing 0.9 (a value of 100) lifts the texture, board and label above their
            // neighbours while keeping their order among themselves; isFrontbanner limits the
            // depth writes to these transitions.
            if (scale > 0.9f && !isFrontbanner)
            {
                bannerTexture.depth = 5;
                timeLeftBoard.depth = 6;
                timeLeftLabel.depth = 7;

                isFrontbanner = true;
            }
            else if (scale < 0.9f && isFrontbanner)
            {
                bannerTexture.depth = 2;
                timeLeftBoard.depth = 3;
                timeLeftLabel.depth = 4;

                isFrontbanner = false;
            }
        }

        if (!isEnd)
        {
            long currentUnixTime = Utility.CurrentUnixTime(false, true);
            // With an endTime of 0, the first frame writes the ended text into the board that
            // Setup hid.
            if (packageSetting.endTime > currentUnixTime)
            {
                timeLeftLabel.text = Localization.Get("remain") + ":" + Utility.TimeLeftString(packageSetting.endTime - currentUnixTime);
            }
            else
            {
                timeLeftLabel.text = Localization.Get("ended");
                isEnd = true;
            }
        }
    }

    public void ShowPackageDetail()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        StartCoroutine(DelayShowPackageDetail());
    }

    /// <summary>
    /// Set while this banner holds IS_CLICKED, so OnDisable can release the flag if the object is
    /// disabled during the wait.
    /// </summary>
    private bool _ownsClick;

    void OnDisable()
    {
        if (_ownsClick)
        {
            _ownsClick = false;
            Utility.IS_CLICKED = false;
        }
    }

    public IEnumerator DelayShowPackageDetail()
    {
        if (Utility.IS_CLICKED) { yield break; }
        Utility.IS_CLICKED = true;
        _ownsClick = true;

        if (!scaleByPosition)
        {
            yield return new WaitForSeconds(0.2f);
        }

        // The finally block releases the flag even if showing the popup throws.
        try
        {
            GameObject detialPopup = CommonMethod.ShowPopUpPage(packageDetailPrefab);
            detialPopup.GetComponent<PackageDetailPopup>().SetData(packageSetting, onPurchaseSuccess);
        }
        finally
        {
            _ownsClick = false;
            Utility.IS_CLICKED = false;
        }
    }
}
