/*
 * Runs the character menu page, from which the player opens team editing, the god list and the
 * summoned and non-summoned pet lists. Each time the page appears it resets the team button and
 * the blocker, rechecks the god and pet prompt markers and loads the banner texture. After
 * appearing, it points the tutorial finger at the button for the current tutorial step. Taps
 * arrive through btn_clicked or the OnClick_ handlers. Each plays a sound, then pushes a
 * configured page as a new navigation layer over this one. restorePageActionImplementation replays
 * one of these taps from the game's saved RestorePageAction so a detail page can be reopened. The
 * banner is loaded in willAppear and unloaded in didDisappear, so the two calls stay paired.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterMenuControllerPage : PageControllerBase
{
    /// <summary>
    /// Records which submenu was opened last; OnClick_Team is the only handler here that sets it.
    /// </summary>
    public enum WhichShowing
    {
        Main,
        Team,
        God,
        Summon,
        NonSummon
    }
	
	public WhichShowing current = WhichShowing.Main;

	public ImageFromFile banner;
	
	/// <summary>
	/// These four buttons are compared by reference in btn_clicked to decide which page to open.
	/// </summary>
	[SerializeField] private CharacterMenuButton _teamBtn;
	[SerializeField] private CharacterMenuButton _godButton;
	[SerializeField] private CharacterMenuButton _summonedPet;
	[SerializeField] private CharacterMenuButton _nonSummonedPet;
	
	[SerializeField] private GameObject _tapFinger;
	
    public UI2DSprite characterPageBackground;
    public UI2DSprite characterFriendBackground;

	private PagesManager tempNavPageController;
	
	void OnDestory()
	{
		Resources.UnloadUnusedAssets();
	}

	public override void pageSignature()
	{
		signature = PageSignature.PetMenuControllerPage;
	}
  
	/// <summary>
	/// Hides the shared nav title bar's left and sort buttons after the base title bar setup has
	/// run.
	/// </summary>
	public override void TitleBarBeforeIn()
	{
		
		Title = "角色";
		base.TitleBarBeforeIn();
		
		NavTitleBar navTitleBar = NavBar.shardedNavBar.navTitleBar;
		navTitleBar.leftBtn.button.gameObject.SetActive(false);
		navTitleBar.sortBtn.button.gameObject.SetActive(false);
		
	}

	/// <summary>
	/// When non-null, a tap on the team button is refused with this blocker's Tips text. willAppear
	/// clears it every time the page appears.
	/// </summary>
	protected BlockSysGuide teamEditBlocker = null;
	
	/// <summary>
	/// Maps the current tutorial step to a button. GodPetAddTeam and TeamEdit point at the team
	/// button, PetLevelUp at the summoned-pet button and GodPetSummon at the god button. Any other
	/// step shows no finger.
	/// </summary>
	void CheckTutorialFinger()
	{
		PagesManager controller = MainGameController.RunningGame.pageManager;
		
		// Show Finger
		TutorialStepID currentStep = TutorialManager.CurrentTutorial.CurrentTutorialStep();
		
		switch (currentStep)
		{
			case TutorialStepID.GodPetAddTeam:
			case TutorialStepID.TeamEdit:
				controller.TutorialControl.ShowFingerOnTarget(_teamBtn.GetComponent<UIWidget>());
				break;

			case TutorialStepID.PetLevelUp:
				controller.TutorialControl.ShowFingerOnTarget(_summonedPet.GetComponent<UIWidget>());
				break;

			case TutorialStepID.GodPetSummon:
				controller.TutorialControl.ShowFingerOnTarget(_godButton.GetComponent<UIWidget>());

				break;
		}
		
		
	}

	public override void WillBeBack()
	{
		// Prompts are rechecked with true when returning to this page and with false in
		// willAppear.
		godPromptRoot.checkPrompt(true);
		petPromptRoot.checkPrompt(true);
	}
	
	/// <summary>
	/// Not an iterator itself, so all of this setup runs at once when the method is called. Only
	/// the base enumerator it returns is stepped later.
	/// </summary>
	public override IEnumerator willAppear()
	{
		_teamBtn.GetComponent<UIButton>().defaultColor = Color.white;
		teamEditBlocker = null;

		godPromptRoot.checkPrompt(false);
		petPromptRoot.checkPrompt(false);

		banner.LoadTex();
		
		return base.willAppear();
		
	}

	public override void didAppear()
	{
		base.didAppear();
		// The finger is placed after the base appear logic, and the nav back button is then hidden
		// for this page.
		CheckTutorialFinger();
		
		NavBar.shardedNavBar.navBackButton.Visible(false,true);

	}
	
	public override void didDisappear()
	{
		banner.Unload();
		
		base.didDisappear();
	}
	
	#region for Pages Controll Back Button
	/// <summary>
	/// Re-points the tutorial finger when this page is shown again through the page manager's back
	/// button.
	/// </summary>
	public void BackFromPagesBackButton()
	{
		
		CheckTutorialFinger();
	}
	#endregion
	
	
	protected override void resizeContentPanel(RectOffset offsetZone, contentFitType fitType)
	{
		base.resizeContentPanel(offsetZone, fitType);
	}

	#region RestorePage Action
	/// <summary>
	/// GodDetail reopens the god list. PetDetail_nonSummoned replays a tap on the non-summoned
	/// button. PetDetail_Summoned and both quality-up ids replay the summoned button. Any other id
	/// does nothing.
	/// </summary>
	public override void restorePageActionImplementation()
	{
		RestorePageAction action = MainGameController.RunningGame.RestorePageAction;
		
		switch (action.PageId) {
			case RestorePageId.GodDetail:
				OnClick_God();
				break;
			case RestorePageId.PetDetail_nonSummoned:
			{
				btn_clicked(_nonSummonedPet);
			}
			break;
			case RestorePageId.PetDetail_Summoned:
			case RestorePageId.Pet_QualityUp:
			case RestorePageId.Pet_QualityUp_RedirectPopup:
			{
				btn_clicked(_summonedPet);
			}
			break;
		} //End of switch
	}
	#endregion RestorePage Action


	#region for Pages Controll Push Function
	/// <summary>
	/// Instantiates the prefab and pushes its PageControllerBase as a new nav layer under this
	/// page's transform. The instance is returned so the caller can configure the new page.
	/// </summary>
	GameObject pushToNextPage(GameObject pagePerfab)
	{
		GameObject g = UnityEngine.Object.Instantiate(pagePerfab) as GameObject;
		MainGameController.RunningGame.pageManager.PushNewNavPageLayer(g.GetComponent<PageControllerBase>(), gameObject.transform, true);
		return g;
	}
	
	/// <summary>
	/// Order matters. The finger is recycled first, then the tutorial is updated, then the blocker
	/// check runs, and only after that is a page opened. A button whose connectPagePrefab is null
	/// opens nothing.
	/// </summary>
	public void btn_clicked(CharacterMenuButton sender)
	{
		PagesManager.RecycleFinger();
		
		// for Tutorial
		if( !MainGameController.RunningGame.playerInfo.localSetting.isSystemTutorialFinished(GameSystemBlocker.BlockedSystemType.TeamPetEdit) && sender == _teamBtn )
		{
			MainGameController.RunningGame.playerInfo.localSetting.setTutorialID(GameSystemBlocker.BlockedSystemType.TeamPetEdit, true);
			PagesManager controller = MainGameController.RunningGame.pageManager;
			controller.TutorialControl.Hide();
		}
		// The team tutorial is marked finished before this check, so a blocked tap still records
		// it as done.
		if( teamEditBlocker != null && sender == _teamBtn )
		{
			SoundManger.PlaySound( SoundManger.SoundEffectType.btn_blocked );
			
			string messageText = teamEditBlocker.Tips;
			
			PopupAlert.ShowAlertMessage(messageText, 2.0f, "eb3b1e", 10002);
			return;
		}
		
		
		// The team button always opens the team editor through TeamArrangementPage.PushPage and
		// skips the prefab path.
		if( sender == _teamBtn )
		{
			SoundManger.PlaySound( SoundManger.SoundEffectType.btn_nonFooter );
			TeamArrangementPage.PushPage( TeamArrangementPage.TeamPageMode.TeamEditor);
			return ;
		}
		
		GameObject pagePerfab = sender.connectPagePrefab;
		
		if( pagePerfab != null )
		{
			SoundManger.PlaySound( SoundManger.SoundEffectType.btn_nonFooter );
			GameObject g = pushToNextPage( pagePerfab );
		if( sender == _teamBtn)
		{
			TeamArrangementPage nextPage = g.GetComponent<TeamArrangementPage>();
			nextPage.setupMode(TeamArrangementPage.TeamPageMode.TeamEditor);
	 	}
		 else if( sender == _godButton)
		{
		}
		else if( sender == _summonedPet)
		{
			// Summoned pets open the backpack with setupPetListOutMode(true), and non-summoned
			// pets with false. The god button opens its page without extra setup.
			CharacterBackpackPage nextPage = g.GetComponent<CharacterBackpackPage>();
			nextPage.setupPetListOutMode(true);
		}
		else if( sender == _nonSummonedPet)
		{
			CharacterBackpackPage nextPage = g.GetComponent<CharacterBackpackPage>();
			nextPage.setupPetListOutMode(false);
			return ;
		}
	     }
	}
	#endregion
	
	public void OnClick_Team()
	{
		SoundManger.PlaySound( SoundManger.SoundEffectType.btn_nonFooter );

		TeamArrangementPage.PushPage(TeamArrangementPage.TeamPageMode.TeamEditor);
		// Only this handler updates current.
		current = WhichShowing.Team;
	}
	
	public void OnClick_God()
	{
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        // The god list comes from MainSceneController. Its mode is set to AllGodBackpack before
        // the page is pushed.
        GodsPackPage nextPage = MainSceneController.Instance.GetGodList(false).GetComponent<GodsPackPage>();
        nextPage.Mode = CharacterBackpackPage.CharacterBackpackMode.AllGodBackpack;

        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(nextPage, this.transform, true);
	}
	
	public void OnClick_Summon()
	{
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        CharacterBackpackPage nextPage = MainSceneController.Instance.GetSummonList().GetComponent<CharacterBackpackPage>();
        // Summoned list is opened in one-pet mode with argument false.
        nextPage.setupOnePetMode(false);

		MainGameController.RunningGame.pageManager.PushNewNavPageLayer(nextPage, this.transform, true);
	}
	
	public void OnClick_NonSummon()
	{
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        CharacterBackpackPage nextPage = MainSceneController.Instance.GetNonSummonList().GetComponent<CharacterBackpackPage>();
        // Configured the same way as the non-summoned path in btn_clicked.
        nextPage.setupPetListOutMode(false);

		MainGameController.RunningGame.pageManager.PushNewNavPageLayer(nextPage, this.transform, true);
	}

    #region Prompts

    /// <summary>
    /// Prompt roots whose checkPrompt is called on appear and on return.
    /// </summary>
    [SerializeField]
    [Header("Prompts")]
    protected PromptRoot godPromptRoot;
    [SerializeField]
    protected PromptRoot petPromptRoot;
    


    #endregion Prompts
}
