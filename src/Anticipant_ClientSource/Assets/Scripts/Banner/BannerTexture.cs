/*
 * Keeps a banner's index and passes image loads to its serialized ImageLoader; width and height
 * default to 0 and are passed through unchanged.
 */
using UnityEngine;

public class BannerTexture : MonoBehaviour
{
    [SerializeField]
    protected ImageLoader m_ImageLoader;

    public int m_BannerIndex;

    public void LoadBannerImage(string path, int width = 0, int height = 0)
    {
        m_ImageLoader.LoadImage(path, width, height);
    }

    public int BannerIndex
    {
        get { return m_BannerIndex; }
        set { m_BannerIndex = value; }
    }

    public void OnBannerClicked()
    {

    }

    public ImageLoader GetLoader
    {
        get { return m_ImageLoader; }
    }
}
