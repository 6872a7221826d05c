/*
 * Loads an image into a UITexture, using a cached copy when one exists. LoadImage shows the
 * loading logo and starts load_image on the main scene's component when there is one, so the
 * load's lifetime follows that object. load_image fetches from disk or the given path, decodes
 * into one reused texture, caches fresh downloads and fires OnImageLoadedCallback.
 */
using UnityEngine;
using System.Collections;

public class ImageLoader : MonoBehaviour
{
    public delegate void OnImageLoadedDelegate(ImageLoader loader);
    public OnImageLoadedDelegate OnImageLoadedCallback;

    [SerializeField]
    protected GameObject m_LoadingLogo;

    [SerializeField]
    protected UITexture m_Texture;

    private string _imagePath = string.Empty;

    public string ImagePath {
        get
        {
            return _imagePath;
        }
    }

    private Texture2D _textureBuffer;

    public bool updateSize = true;

    // Use this for initialization
    void Start()
    {
    }

    void OnDestroy()
    {
        Destroy(_textureBuffer);
        Destroy(m_Texture.mainTexture);
    }

    public void LoadImage(string path, int width = 0, int height = 0)
    {
        m_LoadingLogo.SetActive(true);

        MonoBehaviour comp = null;

        if (MainSceneController.Instance != null) {
            comp = MainSceneController.Instance.GetComponent<MonoBehaviour>();
        }

        if (comp != null) {
            comp.StartCoroutine(load_image(path, width, height));
        } else {
            StartCoroutine(load_image(path, width, height));
        }
    }

    IEnumerator load_image(string path, int width, int height)
    {
        // path must contain a '/'. For /a/b/c.png the file name is c.png and the cache folder is
        // b.
        string filename = path.Substring(path.LastIndexOf ("/") + 1);
        string tmpPath = path.Substring(0, path.LastIndexOf("/"));
        string folderName = tmpPath.Substring(tmpPath.LastIndexOf("/") + 1);

        string finalPath = path;
        var hasFile = AssetsManager.HasAsset (folderName, filename);

        if (hasFile) {
            finalPath  = "file:///" + AssetsManager.GetAssetPath(folderName, filename);
        }

        _imagePath = finalPath;
        WWW www = new WWW(finalPath);
        
        yield return www;

        if (_textureBuffer == null) {

            // Created once and reused; LoadImage resizes it to the decoded image.
            _textureBuffer = new Texture2D(2, 2, TextureFormat.ARGB32, false);
        }
        _textureBuffer.filterMode = FilterMode.Trilinear;
        bool loaded = string.IsNullOrEmpty(www.error) && _textureBuffer.LoadImage(www.bytes);

        // Only a fresh download that decoded successfully is written to the cache.
        if (!hasFile && loaded) {
            AssetsManager.SaveImageToDisk(_textureBuffer, folderName, filename);
        }

        // The texture is assigned, the size applied and the callback fired even when loading
        // failed.
        m_Texture.mainTexture = _textureBuffer;

        // With the default arguments, width and height are 0.
        if (updateSize) {
            m_Texture.width = width;
            m_Texture.height = height;
        }

        m_LoadingLogo.SetActive(false);

        if (OnImageLoadedCallback != null)
            OnImageLoadedCallback (this);
        
        // prevent memory leak
        www.Dispose();
        www = null;
    }
}
