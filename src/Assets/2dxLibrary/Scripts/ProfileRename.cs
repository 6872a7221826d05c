/*
 * Runs the rename popup. Show loads the current name and the gem cost into the labels, and each
 * edit in the input is filtered to allowed characters and twelve characters at most. The popup has
 * two steps: Yes checks the gem balance and switches from the input panel to a confirm panel, and
 * No steps back or closes. Confirm sends the name to the nickname API in a coroutine that polls
 * the callbacks' flags each frame. On success it updates the analytics name, the profile label and
 * the nav bar.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Text.RegularExpressions;

public class ProfileRename : MonoBehaviour
{

    public PlayerProfile parent;
    public UIWidget popup;
    public TweenScale tweenScale;
    public TweenAlpha tweenAlpha;
    public UISprite black;
    public UIPanel panelRename;
    public UIPanel panelConfirm;
    public UILabel renameCost;
    public UILabel confirmCost;
    public UIInput inputField;
    public UILabel newName;
    public UIButton btnRename;
    public UIButton btnConfirm;
    public RandomNamer randomName;
    /// <summary>
    /// The last name that passed validation. Input that is rejected reverts to this value.
    /// </summary>
    private string final = string.Empty;

    public void Show() {
        PlayerData playerData = MainGameController.RunningGame.playerInfo;

        string playerName = playerData.PlayerName;
        inputField.label.text = playerName;
        inputField.value = playerName;
        inputField.UpdateLabel();

        renameCost.text = String.Format(Config.renameFirst, Config.renameCost);
        confirmCost.text = String.Format(Config.renameConfirm, Config.renameCost);
        panelConfirm.gameObject.SetActive(false);
        panelRename.gameObject.SetActive(true);
        gameObject.SetActive(true);
        tweenScale.PlayForward();
        tweenAlpha.PlayForward();
		
		// Makes sure a RandomNamer component exists on this object for the random-name button.
		randomName = NGUITools.AddMissingComponent<RandomNamer>(gameObject);
    }

    public void Hide() {
        StartCoroutine(coHide());
    }

    public IEnumerator coHide() {
        SoundManger.PlaySound(SoundManger.SoundEffectType.popup_close);
        // Re-enables the dimming sprite owned by the profile info popup before this popup fades
        // out.
        parent.info.black.gameObject.SetActive(true);
        tweenScale.PlayReverse();
        tweenAlpha.PlayReverse();
        yield return new WaitForSeconds(tweenAlpha.duration + 0.03f);
        gameObject.SetActive(false);
    }

    public void OnInputName() {
        // 清除掉無法輸入的文字
        inputField.value = Regex.Replace(inputField.value, @"\W|_", String.Empty);
        if (Registration_v2.canPass(inputField.value)) {
            final = inputField.value;
            if (final.Length > 12) {
                // Keeps the first 12 characters; for example, a 15-character name loses its last
                // 3.
                inputField.value = final = final.Remove(12, final.Length - 12);
            }
        }
        else {
            inputField.value = final;
        }
    }
	
	public void OnClick_RandomName()
	{
		inputField.value = randomName.GetName();
	}

    public void OnClick_No() {
        // Two-step back: from the confirm panel it returns to the input panel, and from the input
        // panel it closes the popup.
        if (panelConfirm.gameObject.activeInHierarchy)
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
            panelConfirm.gameObject.SetActive(false);
            btnConfirm.gameObject.SetActive(false);
            panelRename.gameObject.SetActive(true);
            btnRename.gameObject.SetActive(true);
        }
        else
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_back);
            Hide();
        }
    }

    public void OnClick_Yes() {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
        if (!HasEnoughGem())
        {
            Utility.ShowGemNotEnoughDialog();
        }
        else
        {
            panelRename.gameObject.SetActive(false);
            btnRename.gameObject.SetActive(false);
            newName.text = inputField.value;
            panelConfirm.gameObject.SetActive(true);
            btnConfirm.gameObject.SetActive(true);
        }
    }

    public bool HasEnoughGem() {
        // The comparison uses >=, so a balance exactly equal to the cost is enough.
        return MainGameController.RunningGame.playerInfo.GemsAmount >= Config.renameCost;
    }
    
    public void OnClick_Confirm() {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
        Utility.showLoadingIndicator(false, 0);
        
        // If the current input fails validation, the last accepted name is sent instead.
        if (Registration_v2.canPass(inputField.value)) {
            final = inputField.value;
        }
        StartCoroutine(Rename(final));
    }

    public IEnumerator Rename(string name)
    {
        bool wait = true;
        bool fail = false;
        Hashtable postParams = new Hashtable();
        postParams.Add("display_name", name);
        APIRequest apiRequest = new APIRequest(APIPath.ChangeNickname, NetworkHandler.HTTP_METHOD_POST, postParams);
        APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, 
        delegate (SimpleJSON.JSONNode responseJSONNode)
        {
            wait = false;
        },
        delegate (WWW www, APIError apiError)
        {
            wait = false;
            fail = true;
        });
        // Yields one frame at a time until either callback clears the wait flag.
        while (wait)
        {
            yield return null;
        }
        if (!fail)
        {
            GA.SetName(name);
            parent.info.playerName.text = name;
            NavBar.shardedNavBar.navTopBar.playerName.text = name;
            Hide();
        }
        // The loading indicator is hidden whether the rename succeeded or failed.
        Utility.hideHalfLoadingIndicator();
    }
}
