/*
 * PlayerProfile drives the profile popup: it toggles the info and rename panels and the input
 * blocker. During the SetRepresent tutorial step it plays a two-part guide and then points at the
 * change-leader button. SetLeader starts APIChangeLeader, which posts the chosen pet serial. On
 * success it updates the player data, the player's guild member entry and the main page and guild
 * lobby displays. On error it shows an alert.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


public class PlayerProfile : MonoBehaviour {

    public BoxCollider blocker;
    public ProfileInfo info;
    public ProfileRename rename;
	
	public BoxCollider tutorialBlocker;

	public void CheckTutorialFinger()
	{
		// The guide only runs while SetRepresent is the current step. The second text opens when
		// the first finishes, and the finger appears after both.
		if(TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.SetRepresent)
		{

			GuideDialog.ShowGuideText (GuideDialog.GuideTexts_v2 ["6.02.1"] , GuideDialogPosition.Bottom,
									delegate() { //OnTalkingFinish

				GuideDialog.ShowGuideText (GuideDialog.GuideTexts_v2 ["6.02.2"] , GuideDialogPosition.Bottom,
					delegate() { //OnTalkingFinish
					GuideDialog.DismissGuideText();
					
					PagesManager pm = MainGameController.RunningGame.pageManager;
					pm.TutorialControl.ShowFingerOnTarget(info.btnChangeLeader.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
				});
									
				
			});		

		}
	}
	
	public void onTutorialBlockMaskClick()
	{
		// Swaps the tutorial mask for the normal blocker before replaying the same guide chain.
		tutorialBlocker.enabled = false;
		blocker.enabled = true;
		
		GuideDialog.ShowGuideText (GuideDialog.GuideTexts_v2 ["6.02.1"] , GuideDialogPosition.Bottom,
			delegate() { //OnTalkingFinish
			
			GuideDialog.ShowGuideText (GuideDialog.GuideTexts_v2 ["6.02.2"] , GuideDialogPosition.Bottom,
				delegate() { //OnTalkingFinish
				GuideDialog.DismissGuideText();
				
				PagesManager pm = MainGameController.RunningGame.pageManager;
				pm.TutorialControl.ShowFingerOnTarget(info.btnChangeLeader.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
			});			
		});		

	}

    public void Show()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.popup_show_normal);  

        PagesManager pm = MainGameController.RunningGame.pageManager;
        // On these pages the popup is not opened, although the sound above has already played.
        if (pm._currentDisplayConetentLayer is PetDetailPage_v2 ||
            pm._currentDisplayConetentLayer is TeamArrangementPage ||
            pm._currentDisplayConetentLayer is CharacterBackpackPage ||
            pm._currentDisplayConetentLayer is ChatTemplatePage ||
            pm._currentDisplayConetentLayer is ItemBackpackPage)
        {
            return;
        }

        // Both panels are turned off first so info.Show starts from a hidden state with only info
        // active.
        info.gameObject.SetActive(false);
        rename.gameObject.SetActive(false);
        info.parent = this;
        info.Show();
        this.blocker.enabled = true;
        CheckTutorialFinger();
     
    }

    public void ShowRename()
    {
        info.black.gameObject.SetActive(false);
        rename.gameObject.SetActive(true);
        rename.parent = this;
        rename.Show();
    }

    public void Hide()
    {
        info.gameObject.SetActive(false);
        rename.gameObject.SetActive(false);
        this.blocker.enabled = false;
    }

    internal void SetLeader(string serialId)
    {
        // An empty serial or the current leader sends no request.
        if (!string.IsNullOrEmpty(serialId) && !serialId.Equals(info.leaderLast)) {
			Utility.showLoadingIndicator(false, 0.5f);
			StartCoroutine(this.APIChangeLeader(serialId));
		}
    }

    public IEnumerator APIChangeLeader(string serialId)
    {
        PlayerData me = MainGameController.RunningGame.playerInfo;
        // A serial missing from PetList sends nothing and falls through to the final hide.
        if(me.PetList.ContainsKey(serialId))
        {
            bool wait = true;
			string error = string.Empty;

            Hashtable param = new Hashtable();
			param.Add("pet_serial_id", serialId);
            
            APIRequest apiRequest = new APIRequest(APIPath.SetLeader, NetworkHandler.HTTP_METHOD_POST, param);
            APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, delegate (SimpleJSON.JSONNode node) {
                wait = false;
                // The local player data is updated only on success, inside the response callback.
                me.leaderPetSerial = serialId;
                me.LeaderPetData = me.PetList[serialId];
                if (MainPageController.instance != null)
                {
                    MainPageController.instance.RefreshLeader(true);
                }

                // The guild member list keeps its own copy of the leader, so it is patched and the
                // lobby member list is redrawn.
                TeamateData teamMe = GuildDataManager.Manager.GetGuildMember(me.GuildId, me.UserID);
                if (teamMe != null)
                {
                    teamMe.leaderPetSerial = serialId;
                    teamMe.LeaderPetData = me.LeaderPetData;

                    if (MainSceneController.Instance.pageGuild != null)
                    {
                        GuildPageCotorller guildController = MainSceneController.Instance.pageGuild.GetComponent<GuildPageCotorller>();
                        if (guildController != null)
                        {
                            GuildLobbyNavPage lobby = guildController.GuildLobbyPage;
                            if (lobby != null)
                            {
                                lobby.MembersPanel.RefreshDisplayList();
                            }
                        }
                    }
                }
            }, delegate (WWW www, APIError apiError) {
                wait = false;
				error = apiError.message;
            }, 
			15f, 30);
            // Either callback clears wait, so the loop ends on both success and error.
            while(wait)
            {
                yield return null;
            }

			Utility.hideHalfLoadingIndicator();

			if(string.IsNullOrEmpty(error))
			{
				MainPageController page = MainSceneController.Instance.pageMain.GetComponent<MainPageController>();
				if(page != null)
				{
					page.RefreshLeader(false);
				}
			}
			else
				Utility.ShowAlertMessageBox(Localization.Get("notice"), error);
        }
		// Runs on every path, including the missing-serial case.
		Utility.hideHalfLoadingIndicator();
    }


}
