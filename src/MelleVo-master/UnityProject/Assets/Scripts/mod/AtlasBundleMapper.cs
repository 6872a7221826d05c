/*
 * Replaces the material and texture of the attached UI atlas with ones from a downloaded asset
 * bundle. MapBundle queues a cached download of downloadURL plus fileName, checking crc only when
 * checkCRC is set, and returns the downloader. On success, Download passes the bundle to the
 * private overload. That overload takes the last .mat and .png asset names found, loads them into
 * the atlas and releases the bundle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(UIAtlas))]
public class AtlasBundleMapper : MonoBehaviour
{
    // [UnityEditor]
    public uint crc;

    [Header("Config")]
    public string fileName = string.Empty;
    public bool checkCRC = true;
    public string downloadURL = string.Empty;

    public string AssetPath = string.Empty;
    public string MaterialPath = string.Empty;

    // [Method]
    static public List<int> mapped = new List<int>();

    public Downloader MapBundle()
    {
        // Outside play mode, or without a URL, nothing is queued and null is returned.
        if (Application.isPlaying && string.IsNullOrEmpty(downloadURL) == false)
        {
            var dl = DLM.Queue(downloadURL, Download);

            // A CRC of 0 tells LoadFromCacheOrDownload to skip the check.
            uint crc = checkCRC ? this.crc : 0;
            dl.www = WWW.LoadFromCacheOrDownload(downloadURL + fileName, 0, crc);

            return dl;
        }

        return null;
    }

    void MapBundle(AssetBundle bundle)
    {
        if (bundle != null)
        {
            var list = new List<string>(bundle.GetAllAssetNames());
            string mat = string.Empty;
            string png = string.Empty;
            string txt = string.Empty;

            foreach (var path in list)
            {
                if (path.EndsWith(".mat"))
                    mat = path;

                if (path.EndsWith(".png"))
                    png = path;
            }

            if (string.IsNullOrEmpty(mat) == false && string.IsNullOrEmpty(png) == false)
            {
                var atlas = GetComponent<UIAtlas>();

                atlas.spriteMaterial = bundle.LoadAsset(mat) as Material;
                atlas.spriteMaterial.mainTexture = bundle.LoadAsset(png) as Texture2D;
            }
        }

        // Unload(false) releases the bundle but keeps the loaded material and texture in use by
        // the atlas.
        bundle.Unload(false);
    }

    void Download(WWW www)
    {
        if (string.IsNullOrEmpty(www.error) && www.assetBundle != null)
        {
            var bundle = www.assetBundle;
            MapBundle(bundle);
        }
    }
}
