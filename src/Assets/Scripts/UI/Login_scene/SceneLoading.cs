using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

public class SceneLoading : MonoBehaviour
{
    public static bool isShowLoading = false;
    public static SceneLoading Instance
    {
        get
        {
            const string KEY = "Scene Loading";
            GameObject go = GameObject.Find (KEY);
            if (go != null)
                return go.GetComponent<SceneLoading> ();

            return null;
        }
    }

    public static SceneLoading Show()
    {
        SceneLoading instance = Instance;
        if( instance == null)
        {
            // create new instance
            const string KEY = "Prefabs/Pages UI/Scene Loading";

            GameObject anchor = Resources.Load<GameObject> (KEY);

            GameObject pathObj = GameObject.Instantiate<GameObject> (anchor);

            pathObj.transform.parent = null;

            pathObj.transform.position = Vector3.zero;
            pathObj.transform.rotation = Quaternion.identity;

            instance = pathObj.GetComponent<SceneLoading> ();
        }

        instance.gameObject.SetActive (true);

        isShowLoading = true;
        UILabel.RebuildTTF ();
        return instance;
    }

    public static void Close()
    {
        SceneLoading instance = Instance;
        if (instance != null)
            Destroy (instance.gameObject);
        isShowLoading = false;
    }

    public ImageFromFile background;
    public GameObject animate;
    public ImageFromFile petImage;
    public UILabel petName;
    public UILabel tips;

    public AssetsDownloader downloader;
    public UIWidget uiDownload;
    public UISprite uiDLBar;
    public UILabel uiDLMessage;

    public Dictionary<string, string> petsExist = new Dictionary<string, string> ();

    public int showIdx;
    public string showPet = string.Empty;
    public float showInterval = 3;
    public float showTime;
    public int prime = 3; // 和 8 最小公倍數 24

    void Awake ()
    {
        name = "Scene Loading";
        GameObject.DontDestroyOnLoad (gameObject);
        background.LoadTex("/loading/Background.png");

        showIdx = UnityEngine.Random.Range (0, 100);
        ChangePet ();
        ChangeTips ();
        showTime = Time.time;

        int[] chose = { 3, 7, 11, 13, 23 };
        prime = chose [UnityEngine.Random.Range (0, 5)];

        // 關掉所有音效
        SoundManger.SharedInstance.UnloadAll ();
    }

    void Update()
    {
        if ((Time.time - showTime).CompareTo(showInterval) >= 0 || !petImage.HasImage)
        {
            ChangePet ();
            ChangeTips ();
            showTime = Time.time;
        }
    }

    void OnDestroy ()
    {
        background.Unload ();
        petImage.Unload ();
    }

    public Dictionary<string, string> WhichPetsExist ()
    {
        if (petsExist.Count <= 0)
        {
            string confPath = Application.persistentDataPath + "/Assets/loading.conf";
            if (File.Exists (confPath))
            {
                string json = File.ReadAllText (confPath);
                petsExist = JsonMapper.ToObject<Dictionary<string, string>> (json) ?? new Dictionary<string, string> ();
            }

            if (petsExist.Count <= 0)
            {
                petsExist ["1028"] = "血染魔偶．安妮";
                petsExist ["1045"] = "無垢劍姬．巴林";
                petsExist ["1050"] = "盧恩巫女．渥爾娃";
                petsExist ["1055"] = "十二聖杖．猶大";
                petsExist ["1030"] = "天劍．怒龍";
                petsExist ["1033"] = "和弓名手．正幸";
                petsExist ["1049"] = "大賢者．梅林";
                petsExist ["1061"] = "巨斧酋長・磯波";
            }
        }
        return petsExist;
    }

    [ContextMenu ("Change Pet")]
    public void ChangePet ()
    {
        Dictionary<string, string> pets = WhichPetsExist ();
        string key = string.Empty;
        while (string.IsNullOrEmpty (key) || key.Equals (showPet))
        {
            List<string> keys = new List<string> (pets.Keys);
            showIdx = (showIdx + prime) % keys.Count;
            key = keys [showIdx];
        }
        ChangePet (key, pets [key]);
    }

    private void ChangePet (string key, string name)
    {
        petImage.LoadTex (string.Format ("/pets/Pet{0}/Pet{0}_Big.png", key));
        petName.text = name;
    }

    [ContextMenu ("Change Tips")]
    public void ChangeTips ()
    {
        int tipsCount = int.Parse (Localization.Get ("loading_tips_count"));
        string key = "loading_tips_" + UnityEngine.Random.Range (1, tipsCount + 1).ToString ("D3");
        if (Localization.Exists (key))
        {
            tips.text = Localization.Get (key);
        }
    }
    
    public IEnumerator CheckDownload ()
    {
		// 切換至相關的 SceneLoading 時，警告是否下載資料，如有則進行資料下載並且將進度通知進度畫面
		if (Config.dlInSceneLoading)
		{
			#if UNITY_EDITOR
			if (Application.isEditor && Config.dlDisable)
				{
					yield break;
				}
			#endif
			yield return StartCoroutine (downloader.CheckDownload (false));
			if (downloader.dlPaths.Count > 0)
			{
				// 如果透過檢查 checklist 得知有資料需要下載，透過 downloader 進行警告詢問
				yield return StartCoroutine (downloader.ShowDownloadWarning ());

				// do download
				downloader.downloading = true;
				StartCoroutine (DisplayDownload ());
				yield return StartCoroutine (downloader.StartDowload ());
			}
		}
    }


    private IEnumerator DisplayDownload ()
    {
        uiDownload.gameObject.SetActive (true);
        uiDLBar.gameObject.SetActive (true);
        uiDLMessage.gameObject.SetActive (true);
        while (downloader.downloading)
        {
            if (Config.dlOneBarOneFile)
            {
                uiDLBar.fillAmount = downloader.percentFile;
            }
            else
            {
                uiDLBar.fillAmount = downloader.percent;
            }

            int total = downloader.needDownload;
            int count = Mathf.Min (downloader.downloaded + 1, total);
            uiDLMessage.text = string.Format ("Downloading... {0}/{1}", count, total);
            yield return DLM.EOF;
        }
        uiDownload.gameObject.SetActive (false);
    }
}
