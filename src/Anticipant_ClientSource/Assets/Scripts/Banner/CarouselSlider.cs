/*
 * Builds one banner cell per BannerData and, with AutoPlay on, moves the centered banner along
 * them on a timer. SetSliderContent first tears down the previous banners through DestoryBanner.
 * It then adds one prefab child per entry, starts its image load and attaches an optional addon,
 * whose visibility ActivateAddons later switches. Update counts time, advances _current and asks
 * the grid's UICenterOnChild to center that banner, if the grid has one.
 */
using System.Collections.Generic;
using UnityEngine;

// A banner slider: one banner per BannerData in its grid, each loading its image at TextureWidth x TextureHeight; with
// AutoPlay it centers the next banner every few seconds. A banner may carry an addon (a pet animation) that ActivateAddons
// shows or hides.
public class CarouselSlider : MonoBehaviour
{
    private const float AutoPlayInterval = 3f;

    public UIGrid grid;
    public GameObject bannerPrefab;
    public BannerAddonLoader addonLoader;
    public bool AutoPlay;
    public float ScrollForce;
    public int TextureWidth;
    public int TextureHeight;

    private List<BannerTexture> _banners = new List<BannerTexture>();
    private List<GameObject> _addons = new List<GameObject>();
    private int _current;
    private float _timer;

    public void SetSliderContent(List<BannerData> dataList)
    {
        // Clearing first keeps _banners and _addons in step with the new list, so the indices set
        // below start from 0.
        DestoryBanner();
        for (int i = 0; i < dataList.Count; i++)
        {
            BannerTexture banner = NGUITools.AddChild(grid.gameObject, bannerPrefab).GetComponent<BannerTexture>();
            banner.BannerIndex = i;
            banner.LoadBannerImage(dataList[i].BannerLink, TextureWidth, TextureHeight);
            _banners.Add(banner);
            if (dataList[i].AddonType == BannerData.EAddon.None) continue;
            GameObject addon = addonLoader.LoadAddon(dataList[i].AddonType, dataList[i].Data, banner.transform);
            // LoadAddon may return null; only non-null addons are kept, so _addons can be shorter
            // than _banners and its order says nothing about banner indices.
            if (addon != null) _addons.Add(addon);
        }
        grid.Reposition();
        _current = 0;
        _timer = 0f;
    }

    public void ActivateAddons(bool active)
    {
        foreach (GameObject addon in _addons)
        {
            if (addon != null) addon.SetActive(active);
        }
    }

    public void DestoryBanner()
    {
        foreach (BannerTexture banner in _banners)
        {
            if (banner == null) continue;
            // Hiding the object first takes it off screen at once, because Destroy only takes
            // effect later in the frame.
            banner.gameObject.SetActive(false);
            Destroy(banner.gameObject);
        }
        _banners.Clear();
        _addons.Clear();
    }

    private void Update()
    {
        // With zero or one banner there is nothing to rotate, and the timer does not run.
        if (!AutoPlay || _banners.Count < 2) return;
        _timer += Time.deltaTime;
        if (_timer < AutoPlayInterval) return;
        _timer = 0f;
        // Wraps round: with 3 banners _current goes 0, 1, 2, 0, so every AutoPlayInterval seconds
        // the next one is centered.
        _current = (_current + 1) % _banners.Count;
        UICenterOnChild center = grid.GetComponent<UICenterOnChild>();
        if (center != null) center.CenterOn(_banners[_current].transform);
    }
}
