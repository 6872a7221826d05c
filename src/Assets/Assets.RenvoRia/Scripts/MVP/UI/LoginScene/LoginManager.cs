using System.Collections;
using SimpleJSON;
using UnityEngine;

// The login scene's script: checks the assets, starts the bundle download, then logs the stored game account in (or registers one), or the
// LoginAccount popup's user, and hands on to MainGameController.initMainGameScene.
public class LoginManager : MonoBehaviour
{
	const string kGameAccount = "GameAccount", kGameAccountPassword = "GameAccountPassword";

	// Set by MainGameController.ReloginUser: log the stored account in again without waiting for a tap.
	public static bool AUTO_LOGIN = false;

	public GameObject LoginButtons;
	public GameObject ResetObj;
	public LoginAccount loginAccount;
	public bool clickedLogin;
	public bool foundAccount;

	IEnumerator Start()
	{
		MainGameController.RunningGame.playerInfo.DeviceUID = SystemInfo.deviceUniqueIdentifier;
		foundAccount = PlayerPrefs.HasKey(kGameAccount);
		LoginButtons.SetActive(false);
		ResetObj.SetActive(false);
		loginAccount.gameObject.SetActive(false);

		SceneLoading loading = SceneLoading.Show();
		yield return loading.StartCoroutine(loading.CheckDownload());
		BundleManager bundles = BundleManager.GetInstance();
		bundles.StartCoroutine(DownloadBundles(bundles));
		SceneLoading.Close();

		if (AUTO_LOGIN && foundAccount)
		{
			OnClick_Start();
		}
		else
		{
			LoginButtons.SetActive(true);
			ResetObj.SetActive(foundAccount);
		}
	}

	// The bundles download behind the login and the lobby, on the kept BundleManager.
	IEnumerator DownloadBundles(BundleManager bundles)
	{
		yield return bundles.StartCoroutine(bundles.DownloadJson());
		if (bundles.hasJson) yield return bundles.StartCoroutine(bundles.DownloadALL(false));
	}

	// Start: the stored game account, or a new one.
	public void OnClick_Start()
	{
		if (clickedLogin) return;
		clickedLogin = true;
		Hashtable param = new Hashtable();
		if (foundAccount)
		{
			param["game_account"] = PlayerPrefs.GetString(kGameAccount);
			param["password"] = PlayerPrefs.GetString(kGameAccountPassword);
			Login(APIPath.LoginGameAccount, param);
		}
		else
		{
			Login(APIPath.RegisterGameAccount, param);
		}
	}

	public void OnClick_Account()
	{
		if (clickedLogin) return;
		clickedLogin = true;
		LoginButtons.SetActive(false);
		ResetObj.SetActive(false);
		loginAccount.Show();
	}

	public void OnClick_AccountLogin()
	{
		string name = loginAccount.username.value, password = loginAccount.passowrd.value;
		if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password))
		{
			Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("loginEmptyAccount"));
			return;
		}
		Hashtable param = new Hashtable();
		param["username"] = name;
		param["password"] = password;
		Login(APIPath.LoginUser, param);
	}

	// Forgets the stored game account: the next start registers a new one.
	public void OnClick_Reset()
	{
		PlayerPrefs.DeleteKey(kGameAccount);
		PlayerPrefs.DeleteKey(kGameAccountPassword);
		PlayerPrefs.Save();
		foundAccount = false;
		ResetObj.SetActive(false);
	}

	void Login(string path, Hashtable param)
	{
		LoginButtons.SetActive(false);
		ResetObj.SetActive(false);
		APIRequest request = new APIRequest(path, NetworkHandler.HTTP_METHOD_POST, false, param);
		APIRequester.Instance.SendAPIRequestWithResponse(request, OnLogin, (www, error) => {
			clickedLogin = false;
			if (!loginAccount.gameObject.activeSelf)
			{
				LoginButtons.SetActive(true);
				ResetObj.SetActive(foundAccount);
			}
		}, 15f, 0);
	}

	void OnLogin(JSONNode node)
	{
		if (node["game_account"] != null)
		{
			PlayerPrefs.SetString(kGameAccount, node["game_account"].Value);
			PlayerPrefs.SetString(kGameAccountPassword, node["password"].Value);
			PlayerPrefs.Save();
			foundAccount = true;
		}
		PlayerData player = MainGameController.RunningGame.playerInfo;
		player.UserID = node["user_id"].Value;
		player.UserToken = node["token"].Value;
		player.ServerPrefix = node["server_prefix"].Value;
		AUTO_LOGIN = false;
		MainGameController.initMainGameScene();
	}
}
