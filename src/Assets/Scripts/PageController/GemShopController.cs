/*
 * Runs the gem shop page. Start sets the title, resets the VIP display, fills the banner carousel
 * with three local banner images and passes six gem bundles to a pooled scroll list, which draws
 * each cell through UpdateBundleCellFunction. Start loads the shopkeeper sprite from the documents
 * path, and OnDestroy destroys its texture.
 */
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;
using SimpleJSON;
using DarkTonic.MasterAudio;
using GoogleMobileAds;
using GoogleMobileAds.Api;


public class GemShopController : PageControllerBase {

    [SerializeField]
    protected CarouselSlider m_CarouselSlide;

    [SerializeField]
    protected UIButtonModule m_VIPDetail;

    [SerializeField]
    protected UILabel m_VIPLabel;

    [SerializeField]
    protected UILabel m_VIPLvl;

    [SerializeField]
    protected UIProgressBar m_PointBar;

    [SerializeField]
    protected UILabel m_PointLabel;

    [SerializeField]
    protected UIGrid m_Grid;


    [SerializeField]
    protected List<GemShopElement> m_ShopElements;

    [SerializeField]
    protected UI2DSprite m_ShopKeeper;
    
    public override void pageSignature()
    {
        this.signature = PageSignature.GemShopController;
    }

    public UIScrollModule scrollModule;

    void UpdateVipProgressBar(int current, int total)
    {
        // Multiplying by 1f forces float division, so 250 of 1000 gives 0.25 instead of integer 0.
        // Start passes 0 and 1000, which shows an empty bar and "0/1000".
        m_PointBar.value = 1f * current / total;
        m_PointLabel.text = current + "/" + total;
    }

   



    void OnDestroy()
    {
        // The texture is destroyed separately because destroying the component alone does not free
        // the texture it references.
        Destroy(m_ShopKeeper.mainTexture);
        Destroy(m_ShopKeeper);
    }

    protected void Awake()
    {
        base.Awake();

    }

    private void UpdateBundleCellFunction(GameObject go, object data)
    {       
        var ele = go.GetComponent<GemShopElement>();
        // Each cell's data is cast to GemShopBundleData, so SetDataList may only receive objects
        // of that type.
        ele.SetupEleData((GemShopBundleData)data);        
    }

    protected void Start()
    {
        base.Start();
        
        title = Localization.Get("gemShop");

        UpdateVipProgressBar(0, 1000);
        UpdateVIPStatus();

        m_CarouselSlide.AutoPlay = true;
        m_CarouselSlide.ScrollForce = 0.000687f;

        List<BannerData> dataList = new List<BannerData>();
        for (int i = 1; i <= 3; i++)
        {
            var data = new BannerData();
            // Builds a file URL for each i from 1 to 3, such as ".../shop/Shop_ADBanner_Test1.png"
            // under the persistent assets directory.
            data.BannerLink = "file:///" + Config.PersistentAssetsDirectory + "/shop/Shop_ADBanner_Test" + i + ".png";
            dataList.Add(data);
        }


        List<object> list = new List<object>();
        list.Add(new GemShopBundleData(1, "30粒寶石", 0.99f, "首儲額外獲得30寶石", GemShopBundleData.BundleType.Gem,false));
        list.Add(new GemShopBundleData(1, "150粒寶石", 4.99f, "首儲額外獲得150寶石", GemShopBundleData.BundleType.Gem, false));
        list.Add(new GemShopBundleData(1, "450粒寶石", 14.99f, "首儲額外獲得450寶石", GemShopBundleData.BundleType.Gem, false));
        list.Add(new GemShopBundleData(1, "900粒寶石", 29.99f,"首儲額外獲得900寶石", GemShopBundleData.BundleType.Gem, true));
        list.Add(new GemShopBundleData(1, "1500粒寶石", 49.99f, "首儲額外獲得1500寶石", GemShopBundleData.BundleType.Gem, false));
        list.Add(new GemShopBundleData(1, "3000粒寶石", 99.99f, "首儲額外獲得3000寶石", GemShopBundleData.BundleType.Gem, true));


        // Pool setup runs as a coroutine, and the data list is passed to the scroll module right
        // after that coroutine starts.
        StartCoroutine(scrollModule.initPool(4, UpdateBundleCellFunction, 1, 2));
        scrollModule.SetDataList(list);




        m_CarouselSlide.SetSliderContent(dataList);    
        m_ShopKeeper.sprite2D = AssetsManager.CreateSpriteFromDocumentPath("/shop/shopkeeper.png", true);
               
      
    }
    

   
    protected void Update()
    {
        base.Update();
    }
    public void SetupShopData(JSONNode node)
    {

    }

    public void UpdateVIPStatus()
    {                
        m_VIPLvl.text = "0";
        m_VIPLabel.text = string.Empty;
    }

    public void OnBtnPrevillageClicked()
    {
        // Shows the alert for the functionInactivate localization key and opens no privileges
        // view.
        PopupAlert.ShowAlertMessage(Localization.Get("functionInactivate"), 2, "FFFFFFFF", 10002, false);
    }
}
