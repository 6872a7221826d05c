/*
 * Runs the summon reveal: it hides the navigation bar, plays a Spine summon animation or skips it,
 * then hands off to a pet or god detail page for one result or to a multi-result page for several.
 * Both entry points reset state and call playerTaped, whose first pass starts the animation
 * through changePet. The animation's End callback calls ShowSummonResult. The multi path destroys
 * this object at once, while the single path waits for the detail page's skip callback to pop to
 * root, raise OnFinished and destroy it.
 */
using UnityEngine;
using System.Collections.Generic;

public class SummonResultPageController : MonoBehaviour {
	public delegate void OnSummonFinished();
	public OnSummonFinished OnFinished;
	
	private const int SAFE_BORDER_SPACE = 12;
	
	[SerializeField]private SkeletonAnimation _anim_summon;
	[SerializeField]private Animator _wordAnimation_s;
	
	public UIPanel resultPanel;
	public UI2DSprite topSprite;
	public UI2DSprite result_white_sprite;
	public UI2DSprite result_black_sprite;
	public UI2DSprite petSprite;
	public UITexture petTexture;
	public GameEngine_Pet.PetSerializedData_v2 petData;
	public GameEngine_Pet.GodSerializedData godData;
	public GameObject BlingParticle;
	
	GameObject wordObj;
	
	bool canStart;
	bool canClick;
	bool didEnd;
	public bool IsPetGod; 

	/// <summary>
	/// Set true only by onDetailClicked. After that, resetResultScene leaves the overlays alone,
	/// openBlack hides the black overlay at once and playSummonAnaimation shows the result without
	/// the animation.
	/// </summary>
	private bool _skipAni;
	private string _petID;
	private int _fragments;

	private List<SummonPetData> _resultDataList;
	private bool _multiResult;

	private int _machineID;
	private PetDetailPage_v2 petDetailUI;
	private GodDetailPage_v2 godDetailUI;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	/// <summary>
	/// resetResultScene may set canStart true; forcing it false afterwards makes the next
	/// playerTaped call start the reveal through changePet instead of only fading the black
	/// overlay.
	/// </summary>
	private void resetUI(){
		reset();
		resetResultScene();
		canClick = true;
		canStart = false;
	}
	public void SetResultDetail(string PetID, bool IsGod, int fragments)
	{
		resetUI();
		_multiResult = false;
		IsPetGod = IsGod;
		_petID = PetID;
		_fragments = fragments;
		playerTaped();
	}

	public void SetMultiResultDetail(int MachineID, List<SummonPetData> ResultList)
	{
		_multiResult = true;
		_machineID = MachineID;
		_resultDataList = ResultList;
		PlaySummoningFlow();
	}
	
	/// <summary>
	/// When the animation plays, the result appears only in the Spine End callback, after track 0
	/// has played once without looping.
	/// </summary>
	private void playSummonAnaimation(bool skipAni = false){
		NavBar navBar = NavBar.shardedNavBar;
		navBar.navTopBar.Visible(false, false);
		navBar.navTitleBar.Visible(false, false);
		navBar.navBottomBar.Visible(false, false);
		navBar.navBackButton.Visible(false, false);
		navBar.navChatButton.Visible(false, false);

		if (skipAni) {
			resultPanel.alpha = 1f;
			reset ();
			ShowSummonResult();
		} else {
			_anim_summon.gameObject.SetActive (true);
			_anim_summon.state.SetAnimation(0, "animation", false);
			_anim_summon.state.End += (state, trackIndex) => {
				resultPanel.alpha = 1f;
				reset();
				ShowSummonResult();
			};
		}
	}
	
	/// <summary>
	/// Returns the page stack to root and notifies OnFinished before destroying this GameObject.
	/// </summary>
	private void endEvolutionResult(){
		Utility.Trace("End evolution result");

		if (_resultDataList != null) {
			_resultDataList.Clear();
		}
		_resultDataList = null;

		MainGameController.RunningGame.pageManager.PopAllToRoot ();
		if (OnFinished != null) {
			OnFinished ();
		}
		Destroy (this.gameObject);
	}
	
	private void reset(){
		_anim_summon.transform.localPosition =new Vector3(0,0,0);
		_anim_summon.gameObject.SetActive (false);
		_anim_summon.Reset();
	}
	
	/// <summary>
	/// Unless skipping, hides the result panel and makes both overlays opaque so the reveal can
	/// fade in from them.
	/// </summary>
	private void resetResultScene(){
		if (!_skipAni) {
			resultPanel.alpha = 0;
			result_white_sprite.alpha = 1f;
			result_black_sprite.alpha = 1f;
			canStart = true;
		}
		if(wordObj!=null){
			GameObject.Destroy(wordObj);
			wordObj=null;
		}
	}
	
	/// <summary>
	/// Blocks taps while the reveal runs; the main scene deactivated here is re-enabled when a
	/// result page is pushed.
	/// </summary>
	public void startAnaimtion(){
		canClick = false;
		MainSceneController.ActivateMainScene(false);
		playSummonAnaimation(_skipAni);
		canStart = false;		
	}
	
	/// <summary>
	/// After resetUI, canClick is true and canStart false, so the first call resets and starts the
	/// reveal; a tap while canStart is true only fades the black overlay. Once didEnd is set, it
	/// instead shows the guide mask when guide mode, a summon record and the matching battle count
	/// all hold.
	/// </summary>
	public void playerTaped()
	{
		if(canClick)
		{
			if(didEnd)
			{
				if(Config.isGuideMode && MainGameController.RunningGame.playerInfo.hasSummonRecord() && Config.FinishedBattleCount == Config.SummonGuideOnBattleCount)
				{
					GameObject summonGuide = MainSceneController.Instance._GuideMask;
					if(summonGuide)
					{
						summonGuide.SetActive(true);
					}
				}
			}
			else
			{
				if(canStart){
					openBlack();
				}else{
					reset();
					resetResultScene();
					changePet(_petID);
				}
			}
		}
		else
		{
			Utility.Trace("Can't Click");
		}
	}
	
	void openBlack(){
		if (!_skipAni) {
			result_black_sprite.alpha = 1f;
			TweenAlpha.Begin(result_black_sprite.gameObject,0.8f,0f); 
		}else{
			result_black_sprite.alpha = 0;
		}			
	}
	
	/// <summary>
	/// Scales the sprite to 64% of its texture rect and lowers taller sprites: a 500 by 1000 rect
	/// gives 320 by 640 and y = -180 - 640 * 0.16 = -282.4.
	/// </summary>
	public void importPetGodSprite(Sprite godSprite){
		petSprite.sprite2D = godSprite;
		petSprite.SetDimensions((int)(godSprite.textureRect.width * 0.64),(int)(godSprite.textureRect.height * 0.64));
		Vector3 newLocation = petSprite.transform.localPosition;
		newLocation.x = 0;
		newLocation.y = -180 - petSprite.height*0.16f;
		petSprite.transform.localPosition =newLocation;
		startAnaimtion();
		openBlack();
	}
	
	/// <summary>
	/// petID is not read; the reveal uses _petID.
	/// </summary>
	public void changePet(string petID)
	{
		startAnaimtion();
		openBlack();
	}
	#region Private

	#region SummoningFlow

	private void PlaySummoningFlow()
	{
		resetUI();
		playerTaped();
	}
	
	/// <summary>
	/// Removes and returns the first queued result, or null when the list is null or empty.
	/// </summary>
	private SummonPetData shiftResultData()
	{
		SummonPetData result = null;
		if (_resultDataList != null && _resultDataList.Count > 0) {
			result = _resultDataList[0];
			_resultDataList.Remove(result);
		}
		
		return result;
	}


	/// <summary>
	/// If the multi page lacks a SummonMultiResultPage component, nothing is pushed and this object
	/// is not destroyed.
	/// </summary>
	private void ShowSummonResult()
	{
		if(_multiResult)
		{
			GameObject SummonMultiResultUI = MainSceneController.Instance.GetMultiSummonPage();
			SummonMultiResultPage SummonMultiResult = SummonMultiResultUI.GetComponent<SummonMultiResultPage>();
			if(SummonMultiResult!=null)
			{
				SummonMultiResult.SetMultiResult(_machineID, _resultDataList);
				MainSceneController.ActivateMainScene(true);
				MainGameController.RunningGame.pageManager.PushNewNavPageLayer(SummonMultiResult, null, true);
				Destroy (this.gameObject);
			}

		}
		else
		{
			showPetDetail();
		}
	}

	/// <summary>
	/// Does nothing if the ID is missing from the pet or god table or if its serialized data is
	/// null. Otherwise it pushes a full-screen detail page with onDetailClicked as its skip
	/// callback and, unless skipping, fades the white overlay out over 0.4 seconds after a 0.1
	/// second delay.
	/// </summary>
	void showPetDetail()
	{
		GameEngine_Pet.CharacterBaseInfo_v2 basePetInfo = null;
		if(!IsPetGod)
		{
			
			if(ServerSettingManager.SharedManager.dict_AllPetBaseInfo.ContainsKey(_petID))
			{
				basePetInfo = ServerSettingManager.SharedManager.dict_AllPetBaseInfo[_petID];
				GameEngine_Pet.PetSerializedData_v2 petData = basePetInfo.SerialPetData;
				if(petData !=null)
				{
					MainSceneController.ActivateMainScene(true);
					GameObject PetDetailUI = MainSceneController.Instance.GetPetDetail(false);
					PetDetailPage_v2 petDetailPage = PetDetailUI.GetComponent<PetDetailPage_v2>();
					petDetailPage.StartupUIMode = NavBar.NavBarMode._6FullScreen;
					petDetailPage.changeMode(PetDetailPage_v2.DisplayMode.Summoning);
					petDetailPage.onSkipToNext = onDetailClicked;
					petDetailPage.ImportSummonPetData(petData, _fragments, false);
					MainGameController.RunningGame.pageManager.PushNewNavPageWithBuffer(petDetailPage);

					if (!_skipAni) {
						TweenAlpha.Begin(result_white_sprite.gameObject, 0.4f, 0f).delay = 0.1f;
					}
				}
			}
		}
		else
		{
			if(ServerSettingManager.SharedManager.dict_AllGodBaseInfo.ContainsKey(_petID))
			{
				basePetInfo = ServerSettingManager.SharedManager.dict_AllGodBaseInfo[_petID];
				GameEngine_Pet.GodSerializedData godData = basePetInfo.SerialGodData;
				if(godData !=null)
				{
					MainSceneController.ActivateMainScene(true);
					GameObject GodDetailUI = MainSceneController.Instance.GetGodDetail();
					godDetailUI = GodDetailUI.GetComponent<GodDetailPage_v2>();
					godDetailUI.StartupUIMode = NavBar.NavBarMode._6FullScreen;
					godDetailUI.onSkipToNext = onDetailClicked;
					godDetailUI.ImportSummonGodData(godData, _fragments);
					MainGameController.RunningGame.pageManager.PushNewNavPageWithBuffer(godDetailUI);

					if (!_skipAni) {
						TweenAlpha.Begin(result_white_sprite.gameObject, 0.4f, 0f).delay = 0.1f;
					}
				}
			}
		}
	}

	/// <summary>
	/// For multiple results this only sets the skip flag; a single result also ends the whole flow.
	/// </summary>
	private void onDetailClicked()
	{
		_skipAni = true; 
		if (!_multiResult) {
			endEvolutionResult();
		}
	}
	#endregion

	#endregion
}
