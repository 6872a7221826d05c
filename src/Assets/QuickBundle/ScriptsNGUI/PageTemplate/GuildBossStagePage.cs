/*
 * Drives the guild raid boss page. Awake sends three server requests: mission progress, which
 * lights crown sprites, the player's own buff, and the list of active guild buffs. It then builds
 * one floor cell per battle wave from the cached raid settings. Selecting a floor shows its
 * rewards and creates that floor's enemy pet panels once, caching them by floor index. Update
 * ticks the raid countdown, drops expired buffs and keeps one icon per active buff id, and the
 * battle button waits for the global socket to register before handing the battle object and the
 * user's buff to the battle manager.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using SimpleJSON;

using GameEngine_Battle;
using GameEngine_Pet;
using GameEngine_Pet.Skill;

public class GuildBossStagePage : MonoBehaviour {

	/// <summary>
	/// Assigned in Awake so other code can reach the live page.
	/// </summary>
	public static GuildBossStagePage instance;

	public UIScrollView rewardScrollView;
	public UIGrid rewardGrid;

	public UIScrollView floorScrollView;

	public UIScrollView skillIconScrollView;
	public UIGrid skillIconGrid;

	public GameObject headGO;
	public GameObject bottonGO;

	public UIPanel topUIPanel;

	[Header(" - Prefabs - ")]
	public GameObject floorPrefab;
	public GameObject hpBarPrefab;
	public GameObject skillListPopupPrefab;
	public GameObject skillUpdatePopupPrefab;
	public GameObject skillIconPrefab;

	public Transform towerParent;

	/// <summary>
	/// Stays -1 until updateBattleRemainText sets it to the first wave with a living enemy, or to
	/// the last wave. After that it tracks the selected floor, and SetUp uses it as the unlock
	/// threshold, so floors 0..floorIndex are unlocked.
	/// </summary>
	int floorIndex = -1;

	public UISprite[] growns;

	public List<GuildRaidFloorCell> floorCellList;

	public GameObject clearGroup;

	public UIPanel floorPanel;
	public UIPanel endTimePanel;

	public UILabel endTimeLabel;
	public UILabel floorNameLabel;
	public UILabel floorIndexLabel;

	public UIButton activeSkillBtn;
	public UIButton refreshSkillBtn;
	public UILabel refreshCostLabel;

	public UILabel skillNameLabel;
	public ImageFromFile skillSprite;

	public UILabel battleAmountLabel;
	public UILabel BattleMaxLabel;
	public UIButton batlleBtn;

	/// <summary>
	/// Maps a wave index to the enemy panels built for it, so returning to a floor reactivates its
	/// panels instead of creating new ones.
	/// </summary>
	Dictionary<int, List<PetPanel>> floorPetDict;
	JSONNode raidNode;

	GuildCoopBattleObject _battleObject;

	PetBattleDetailPopup _petBattleDetailPopup;
	SkillAlert _skillAlert;
	/// <summary>
	/// True from the moment the detail popup opens until touch or mouse is released, so the long
	/// press that opened it does not close it in Update.
	/// </summary>
	bool infoPopupTouched;

	GuildRaidSkillData _userSkillData;
	List<GuildRaidSkillData> _skillList;

	/// <summary>
	/// Stand-by slots: regular enemies use standPositionIndex - 1 and the boss always uses slot 5.
	/// </summary>
	Vector3[] enyPos = new Vector3[6] {
		new Vector3(90, 357, 400),
		new Vector3(120, 241, 200),
		new Vector3(200, 378, 500),
		new Vector3(230, 310, 300),
		new Vector3(260, 200, 100),
		new Vector3(190, 295, 100)
	};

	/// <summary>
	/// One icon per buff id that has at least one unexpired buff; Update reconciles it every frame.
	/// </summary>
	Dictionary<string, GuildRaidSkillIcon> iconDict = new Dictionary<string, GuildRaidSkillIcon>();
	public GuildRaidRewardPopUpPage rewardPopup;
	/// <summary>
	/// Number of leading waves whose enemies all have zero HP, set in updateBattleRemainText.
	/// </summary>
	public int clearFloorCount;

	void Awake() {
		instance = this;
		// The top panel stays hidden until a pet is long-pressed.
		topUIPanel.gameObject.SetActive(false);
		// server reward setting read
		APIRequest apiMissionReq = new APIRequest(APIPath.GetUserGuildMission, NetworkHandler.HTTP_METHOD_GET); // server req

		APIRequester.Instance.SendAPIRequestWithResponse(apiMissionReq,
			(responseJSONNode) => {
				Utility.hideHalfLoadingIndicator();

				// index advances only for missions found in settings, so crowns and labels fill
				// slots in response order and unknown ids are skipped. The dictionary is rebuilt
				// on each response, and a duplicate mission_id makes Add throw.
				int index = 0;
				MainGameController.RunningGame.userGuildRaidMissionDict =  new Dictionary<string, int>();
				if (responseJSONNode["user_guild_boss_mission"] != null) {
					foreach (JSONNode mData in responseJSONNode["user_guild_boss_mission"].AsArray) {
						string mID = mData["mission_id"].Value;
						int count = mData["current_score"].AsInt;
						MainGameController.RunningGame.userGuildRaidMissionDict.Add(mID, count);
						if (ServerSettingManager.SharedManager.dict_AllGuildMissionSetting.ContainsKey(mID)) {
							GuildMissionSetting missonSetting = ServerSettingManager.SharedManager.dict_AllGuildMissionSetting[mID];
							// The crown lights once the score reaches the target, for example a
							// score of 100 against a target of 100.
							if(count >= missonSetting.targetScore) {
								UISprite grownSprite = growns[index];
								string crownOn = "Crown_On";
								rewardPopup.missionCrowns[index].spriteName = crownOn;
								grownSprite.spriteName = crownOn;
							}

							rewardPopup.missionLabels[index].text = missonSetting.description;
							index++;
						}
					}
				}

			},
			(www, apiError) => {
				Utility.hideHalfLoadingIndicator();
			}
		);

		// GetUserSkillData
		APIRequest apiUserSkillReq = new APIRequest(APIPath.GetGuildRaidCurrentUserBuff, NetworkHandler.HTTP_METHOD_GET); // server req

		Utility.showLoadingIndicator(false, 0.5f);
		APIRequester.Instance.SendAPIRequestWithResponse(apiUserSkillReq,
			(responseJSONNode) => {
				GuildRaidSkillData _skillData = null;
				if (responseJSONNode["user_buff_data"] != null) {
					_skillData = new GuildRaidSkillData(responseJSONNode["user_buff_data"]);
				}

				// With no user_buff_data this receives null, which disables both skill buttons and
				// sets the cost to 0.
				SetCurrentkill(_skillData);

				// Live buff activations are subscribed only after the user buff loads; OnDestroy
				// clears the subscription.
				CoopBossSocket.Instance.onSkillActive = SkillsStatusUpdate;

				Utility.hideHalfLoadingIndicator();
			},
			(www, apiError) => {
				Utility.hideHalfLoadingIndicator();

				SetCurrentkill(null);
			}
		);

		APIRequest apiReq = new APIRequest(APIPath.GetGuildRaidCurrentBuffs, NetworkHandler.HTTP_METHOD_GET); // server req

		Utility.showLoadingIndicator(false, 0.5f);
		APIRequester.Instance.SendAPIRequestWithResponse(apiReq,
			(responseJSONNode) => {
				// This local shadows the field; SetSkills stores it.
				List<GuildRaidSkillData> _skillList = new List<GuildRaidSkillData>();
				if (responseJSONNode["current_buff_list"] != null) {
					foreach (JSONNode skill in responseJSONNode["current_buff_list"].AsArray) {
						_skillList.Add(new GuildRaidSkillData(skill));
					}
				}

				SetSkills(_skillList);

				Utility.hideHalfLoadingIndicator();
			},
			(www, apiError) => {
				Utility.hideHalfLoadingIndicator();
			}
		);

		rewardPopup.SetRewardData();

		// The raid settings are read synchronously. loading() has no yield before its end, so
		// StartCoroutine runs its whole body here.
		raidNode = ServerSettingManager.SharedManager.guildRaidNode;

		floorPetDict = new Dictionary<int, List<PetPanel>>();

		rewardPopup.OnClose();
		StartCoroutine(loading());
	}

	void Update() {
		if (_battleObject != null) {
			// With more than a day left this shows days and hours, otherwise H:MM:SS; 2h 5m 9s
			// shows as "2:05:09".
			if (Utility.GetServerNow(false) < _battleObject.raidEndDate) {
				System.TimeSpan span = _battleObject.raidEndDate - Utility.GetServerNow(false);
				if (span.Days > 0) {
					endTimeLabel.text = span.Days + Localization.Get("day") + span.Hours + Localization.Get("hour");
				} else {
					endTimeLabel.text = span.Hours.ToString("D1") + ":" + span.Minutes.ToString("D2") + ":" + span.Seconds.ToString("D2");
				}
			} else {
				endTimeLabel.text = Localization.Get("ended");
			}
		}

		// skill Update
		if (_skillList != null && _skillList.Count > 0) {
			long now = Utility.CurrentUnixTime();
			Dictionary<string, List<GuildRaidSkillData>> boostDict = new Dictionary<string, List<GuildRaidSkillData>>();
			List<GuildRaidSkillData> removeSkill = new List<GuildRaidSkillData>();
			foreach (GuildRaidSkillData skill in _skillList) {
				// Only buffs with a known setting are handled. Those with an end time of 0 or in
				// the past are queued for removal; unknown ids are left in the list untouched.
				if (ServerSettingManager.SharedManager.dict_AllGuildRaidSkillSetting.ContainsKey(skill.buffID)) {
					if (skill.buffEndTime > 0 && skill.buffEndTime > now) {
						if (!boostDict.ContainsKey(skill.buffID)) {
							boostDict.Add(skill.buffID, new List<GuildRaidSkillData>());
						}
						boostDict[skill.buffID].Add(skill);
					} else {
						removeSkill.Add(skill);
					}
				}
			}

			foreach (GuildRaidSkillData skill in removeSkill) {
				_skillList.Remove(skill);
				// When the player's own buff expires, the refresh button is enabled again.
				if (skill.userID == MainGameController.RunningGame.playerInfo.UserID) {
					SetupButtonStatus(refreshSkillBtn, true);
				}
			}

			List<string> removeKey = new List<string>();
			// Icons whose buff id has no active buff left are destroyed.
			foreach (string foundID in iconDict.Keys.ToList()) {
				if (!boostDict.ContainsKey(foundID)) {
					removeKey.Add(foundID);
				}
			}
			foreach (string toDestroy in removeKey) {
				Destroy(iconDict[toDestroy].gameObject);
				skillIconGrid.Reposition();
				iconDict.Remove(toDestroy);
			}

			foreach (string id in boostDict.Keys.ToList()) {
				if (!iconDict.ContainsKey(id)) {
					GameObject icon = GameObject.Instantiate<GameObject>(skillIconPrefab);
					GuildRaidSkillIcon skillIcon = icon.GetComponent<GuildRaidSkillIcon>();
					if (skillIcon != null) {
						iconDict.Add(id, skillIcon);

						skillIcon.name = "skilIcon_" + iconDict.Count;
						// prefabclone's parent setup
						skillIcon.transform.parent = skillIconGrid.transform;
						skillIconGrid.Reposition();
					}
					// Delayed slightly so the scroll bar is reset after the new icon has been
					// added to the grid.
					Invoke("ResetSkillScrollBar", 0.05F);
				}
				long skillEndTime = 0;
				foreach (GuildRaidSkillData skill in boostDict[id]) {
					// The icon shows the number of active buffs with this id and the earliest end
					// time; end times 500 and 300 give 300.
					if (skillEndTime == 0 || skillEndTime > skill.buffEndTime) {
						skillEndTime = skill.buffEndTime;
					}
				}
				iconDict[id].SetData(id, boostDict[id].Count, Utility.TimeString(skillEndTime, now));
			}
		}

		if (infoPopupTouched){
			// The flag stays set while a press is held. After release, the next press closes the
			// popup, unless a skill alert is open.
			infoPopupTouched = Input.touchCount > 0 || Input.GetMouseButton(0);
		} else if (_petBattleDetailPopup != null && (Input.touchCount > 0 || Input.GetMouseButton(0)) && _skillAlert == null) {
			Destroy(_petBattleDetailPopup.gameObject);
			topUIPanel.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Called through Invoke by its method name, so renaming it silently breaks that call.
	/// </summary>
	public void ResetSkillScrollBar() {
		skillIconScrollView.horizontalScrollBar.value = 1;
	}

	public IEnumerator loading() {
		// create wave panel
		_battleObject = new GuildCoopBattleObject(raidNode["coop_battle_list"][0]);
		updateBattleRemainText();

		floorCellList = new List<GuildRaidFloorCell>();
		for (int i = 0; i < _battleObject.WaveCount; i++) {
			BattleWave wave = _battleObject.Meta.Waves[i];
			GameObject floorGO = (GameObject)GameObject.Instantiate(floorPrefab);
			floorGO.transform.parent = towerParent;
			floorGO.transform.localScale = Vector3.one;
			// Floors are stacked 95 units apart from y=40, and the head sits 53 above the top
			// floor; with 5 waves the top floor is at y=420 and the head at y=473.
			floorGO.transform.localPosition = new Vector3(0, i * 95 + 40, 0);

			floorCellList.Add(floorGO.GetComponent<GuildRaidFloorCell>());

			floorCellList[i].SetUp(i, wave, floorIndex >= i);
			floorCellList[i].selectCallBack = SelectFloor;
			if (i + 1 == _battleObject.WaveCount) {
				headGO.transform.localPosition = new Vector3(0, i * 95 + 93, 0);
			}
		}

		// floorIndex is still -1 here only if updateBattleRemainText found no waves.
		if (floorIndex < 0) {
			floorIndex = 0;
		}
			
		floorScrollView.verticalScrollBar.value = 1;
		// Selecting a cell that is not yet selected calls SelectFloor, which builds the rewards
		// and enemies for the starting floor.
		floorCellList[floorIndex].Select(true);
		yield break;

	}

	public void UpdateRewardCell(GameObject go, object data) {
		RewardIconController rewardIcon = go.GetComponent<RewardIconController>();
		// data must be a RewardData, otherwise the cast throws.
		rewardIcon.SetupRewardData((RewardData)data);
	}

	public void SelectFloor(GuildRaidFloorCell floorCell) {
		// On the first call floorIndex already equals the cell's index, so no cell is deselected.
		if (floorCell.index != floorIndex) {
			floorCellList[floorIndex].Select(false);
		}
		clearGroup.SetActive(floorCell.isClear);
		BattleWave wave = floorCell.wave;
		List<object> rewardData = new List<object>();
		rewardGrid.RemoveAllChild();
		// Rewards are looked up by floor index, and the icons are rebuilt on every selection after
		// the grid is cleared.
		for (int i = 0; i < ServerSettingManager.SharedManager.dict_AllGuildRaidFloorRewards[floorCell.index].Count; i++) {
			RewardData data = ServerSettingManager.SharedManager.dict_AllGuildRaidFloorRewards[floorCell.index][i];
			GameObject rewardIcon = Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject;
			rewardIcon.GetComponent<RewardIconController>().SetupRewardData(data);
			rewardIcon.transform.parent = rewardGrid.transform;
			rewardIcon.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
			rewardIcon.name = "RewardIcon_" + i;
		}

		rewardGrid.Reposition();
		rewardScrollView.horizontalScrollBar.value = 0;

		// Relies on floorIndex still holding the previous floor, so it must be reassigned only at
		// the end of this method.
		if (floorPetDict.ContainsKey(floorIndex)) {
			foreach (PetPanel petPanel in floorPetDict[floorIndex]) {
				petPanel.gameObject.SetActive(false);
			}
		}

		if (floorPetDict.ContainsKey(floorCell.index)) {
			foreach (PetPanel petPanel in floorPetDict[floorCell.index]) {
				petPanel.gameObject.SetActive(true);
			}
		} else {
			List<PetPanel> petPanels = new List<PetPanel>();
			List<PetSerializedData_v2> emenies = wave.Enemies;
			for (int i = 0; i < emenies.Count; i++) {
				PetPanel panel = CreatePetPanelObject(emenies[i]);
				// Panels that come back null are left out of the cache.
				if (panel != null) {
					petPanels.Add(panel);
				}
			}
			floorPetDict.Add(floorCell.index, petPanels);
		}
		floorIndex = floorCell.index;
		floorIndexLabel.text = floorCell.floorIndexLabel.text;
	}

	public PetPanel CreatePetPanelObject(PetSerializedData_v2 petData)
	{
		PetPanel panel = null;
		// panel is whatever the callback assigned before AssetsManager returns; if the callback
		// runs later, null is returned and SelectFloor skips it.
		AssetsManager.CreatePetPanelObject(petData, false, this.gameObject, (PetPanel value) => {
			panel = value;
			Pet pet = panel._petObject.GetComponent<Pet>();
			pet.IdlePlay();
			MeshRenderer mr = pet.SkeletonAnim.GetComponent<MeshRenderer>();
			if (mr != null && mr.sharedMaterial != null) {
				mr.sortingOrder = 5;

			}
			// The negative x flips the skeleton horizontally.
			pet.SkeletonAnim.transform.localScale = new Vector3(-65, 65, 0);
			pet.SetupSkill(false);
			// Boss goes to slot 5, standPositionIndex 3 to enyPos[2], and values of 0 or less are
			// clamped to slot 0.
			int petIndex = petData.IsBoss ? 5 : (petData.standPositionIndex - 1);
			if (petIndex < 0) {
				petIndex = 0;
			}
			panel.transform.localPosition = new Vector3(0, -130, 0);

			panel.setStandByPostion(enyPos[petIndex]);

			// The panel's own HP bar is replaced by an hpBarPrefab instance at the same parent and
			// position, and the old bar is deactivated.
			GameObject hpBarObj = Instantiate(hpBarPrefab);
			hpBarObj.transform.parent = panel._hpBarObject.transform.parent;
			hpBarObj.transform.localPosition = panel._hpBarObject.transform.localPosition;
			hpBarObj.transform.localScale = Vector3.one;
			panel._hpBarObject.SetActive(false);
			panel._hpBarObject = hpBarObj;

			PetHpBar hpBar = panel._hpBarObject.GetComponent<PetHpBar>();
			hpBar.GetComponent<UIPanel>().sortingOrder = 5;
			hpBar.Setup(pet);
			// The HP bar's y is capped at 168.
			if (hpBar.transform.localPosition.y > 168) {
				hpBar.transform.localPosition = new Vector3(hpBar.transform.localPosition.x, 168, hpBar.transform.localPosition.z);
			}

			// The collider is sized to the pet sprite so a long press reaches the trigger, whose
			// delegate calls ShowPetDetailAndSkill by name with this pet.
			BoxCollider collider = panel._petObject.AddComponent<BoxCollider>();
			collider.size = new Vector3(pet.GetComponent<UISprite>().width,pet.GetComponent<UISprite>().height, 0);
			SymeniaAPI.NGUI_Editor.Interaction.SymeniaEventTrigger trigger = panel._petObject.AddComponent<SymeniaAPI.NGUI_Editor.Interaction.SymeniaEventTrigger>();
			EventDelegate eDelegate = new EventDelegate(this, "ShowPetDetailAndSkill"); 
			eDelegate.parameters[0] = new EventDelegate.Parameter(pet);

			trigger.onLongPress.Add(eDelegate);
		});
		return panel;
	}

	public void ShowPetDetailAndSkill(Pet pet) {
		topUIPanel.gameObject.SetActive(true);
		SkillInfo_v2 activeSkill = Extensions.First<SkillInfo_v2>(pet.PetData.ActiveSkills, null);
		if (activeSkill != null && activeSkill.Properties != null && activeSkill.Properties.Count > 0) {
			bool canLaunch = !pet.IsEnemy;
			canLaunch &= !pet.negative.Silenced;
			canLaunch &= !pet.negative.Paralysis;
			canLaunch &= !pet.negative.Sleep;
			canLaunch &= pet.PetData.ActiveSkills.Count > 0;
			canLaunch &= pet.GetSkillCD() <= 0;

			// The alert is created once and reused. Its cancel callback closes the detail popup
			// and the top panel and clears the reference.
			if (_skillAlert == null) {
				GameObject alertGO = (GameObject)Instantiate(Resources.Load("Prefabs/PuzzleGame/UI/NGUI Pro/SkillAlert"));
				alertGO.name = "SkillAlert";
				alertGO.transform.parent = topUIPanel.transform;
				alertGO.transform.localScale = Vector3.one;
				alertGO.transform.localPosition = Vector3.zero;
				_skillAlert = alertGO.GetComponent<SkillAlert>();
				_skillAlert._pet = pet;
				_skillAlert.disableLaunch = !canLaunch;
				_skillAlert._description.transform.parent.GetComponent<UIPanel>().sortingOrder = 22;
				_skillAlert.onLaunchCancelled = (bool isCancelled) => {
					if (_petBattleDetailPopup != null) {
						Destroy(_petBattleDetailPopup.gameObject);
					}
					topUIPanel.gameObject.SetActive(false);
					_skillAlert = null;
				};
			}

			if (_skillAlert != null) {
				_skillAlert._pet = pet;
				_skillAlert.seat = -1;
				_skillAlert.disableLaunch = !canLaunch;
				_skillAlert.UpdateUI();
				UIPanel alertPanel = _skillAlert.GetComponent<UIPanel>();
				alertPanel.sortingOrder = 20;
				alertPanel.depth = 15;
			}
		}

		// The popup is created once. infoPopupTouched is set so the same long press does not close
		// it in Update.
		if (_petBattleDetailPopup == null) {
			GameObject popupGO = Instantiate<GameObject>(Resources.Load("Prefabs/PuzzleGame/UI/NGUI Pro/PetBattleDetail/PetBattleDetailPopup") as GameObject);
			popupGO.transform.parent = topUIPanel.transform;
			popupGO.transform.localPosition = new Vector3(0, 143, 0);
			popupGO.transform.localScale = Vector3.one;
			_petBattleDetailPopup = popupGO.GetComponent<PetBattleDetailPopup>();
			infoPopupTouched = true;
		}
		_petBattleDetailPopup.ImportPet(pet, -1);
	}

	IEnumerator NextPage() {
		// Keeps reconnecting and re-registering until the global socket reports registration.
		while (!GlobalSocket.Instance.isRegistered) {
			Utility.showLoadingIndicator(false, 0.5F);
			yield return StartCoroutine(GlobalSocket.Connect());
			yield return StartCoroutine(GlobalSocket.Instance.CallWithRetry(GlobalSocket.RegisterClient, GlobalSocket.RegisterFail));
			Utility.hideHalfLoadingIndicator();
		}

		// The player's buff is attached to the battle before the team page is pushed.
		_battleObject.boostData = _userSkillData;
		BattleManager.PrepareBattle(_battleObject, RestorePageId.GuildBoss);
		TeamArrangementPage.PushPage(TeamArrangementPage.TeamPageMode.BattleWithoutTeamate, true);
		coNextPage = null;
	}

	Coroutine coNextPage;

	public void OnBattleBtnCleck() {
		if (Utility.IsGuildBossBattleOpen()) {
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_battle);
			// A second tap restarts the coroutine instead of running two at once.
			if (coNextPage != null) {
				StopCoroutine(coNextPage);
			}
			coNextPage = StartCoroutine(NextPage());
		} else {
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
			Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("battleClosed"));
		}
	}


	public void SetSkills(List<GuildRaidSkillData> skillList) {
		_skillList = skillList;
	}

	public void SkillsStatusUpdate(JSONNode node) {
		GuildRaidSkillData skillData = new GuildRaidSkillData(node);
		// buff_end_time is parsed explicitly; if parsing fails it becomes 0, which Update treats
		// as expired.
		long.TryParse(node["buff_end_time"].Value, out skillData.buffEndTime);
		_skillList.Add(skillData);
		SetSkills(_skillList);
	}

	public void SetCurrentkill(GuildRaidSkillData skillData) {
		_userSkillData = skillData;

		if (_userSkillData == null) {
			refreshCostLabel.text = "0";
			SetupButtonStatus(activeSkillBtn, false);
			SetupButtonStatus(refreshSkillBtn, false);
		} else {
			GuildRaidSkillSetting setting = _userSkillData.setting;

			// The cost doubles per restCount: 0 gives 10 and 3 gives 80.
			int cost = 10;
			for (int i = 0; i < _userSkillData.restCount; i++) {
				cost *= 2;
			}

			long now = Utility.CurrentUnixTime();

			// Activate is enabled only while buffEndTime is 0; refresh is enabled once the end
			// time has passed, which includes 0.
			SetupButtonStatus(activeSkillBtn, _userSkillData.buffEndTime == 0);
			SetupButtonStatus(refreshSkillBtn, _userSkillData.buffEndTime < now);

			skillNameLabel.text = setting.name;

			skillSprite.LoadTex("/guildskill/" + GuildRaidSkillSetting.GetIconFile(skillData.buffID));

			refreshCostLabel.text = cost.ToString();
		}
	}

	public void SetupButtonStatus(UIButton button, bool enable) {
		button.isEnabled = enable;
		// Sets both the enabled flag and the visual state so the button looks as it behaves.
		button.state = enable ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled;
	}

	public void ShowMissionAndRewardPopup() {
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		rewardPopup.Reorder(200);
		rewardPopup.OpenPopup();
		rewardPopup.transform.localPosition = Vector3.zero;
	}

	public void ShowGuildRaidSkillActivePopup() {
		GameObject obj = CommonMethod.ShowPopUpPage(skillUpdatePopupPrefab, false);
		GuildRaidSkillUpdatePopup skillUpdatePopup = obj.GetComponent<GuildRaidSkillUpdatePopup>();
		skillUpdatePopup.SetupPopup(_userSkillData, _battleObject);
		skillUpdatePopup.SetupForActive();
		// When the popup closes, its result is fed back so the skill buttons and labels refresh.
		skillUpdatePopup.onCloseUpdate = SetCurrentkill;
	}

	public void ShowGuildRaidSkillRefreshPopup() {
		GameObject obj = CommonMethod.ShowPopUpPage(skillUpdatePopupPrefab, false);
		GuildRaidSkillUpdatePopup skillUpdatePopup = obj.GetComponent<GuildRaidSkillUpdatePopup>();
		skillUpdatePopup.SetupPopup(_userSkillData, _battleObject);
		// Same as the activate popup, but without SetupForActive.
		skillUpdatePopup.onCloseUpdate = SetCurrentkill;
	}

	public void ShowGuildRaidSkillList() {
		GameObject obj = CommonMethod.ShowPopUpPage(skillListPopupPrefab, false);
	}

	void OnDestroy() {
		// Drops the socket callback so it no longer points at this destroyed page.
		CoopBossSocket.Instance.onSkillActive = null;
	}

	public void DidApper() {
		// Deferred to the end of the frame before panel sorting orders are adjusted.
		StartCoroutine(DelayDidApper());
	}

	void updateBattleRemainText() {
		int bossBattleLeft = MainGameController.RunningGame.playerGuildData.MemberList[MainGameController.RunningGame.playerInfo.UserID].DataGuildMember.BossBattleLeft;
		battleAmountLabel.text = bossBattleLeft.ToString();
		// The maximum is shown as a fixed 3.
		BattleMaxLabel.text = "/" + 3;
		floorNameLabel.text = _battleObject.BattleName;

		// With waves 0 and 1 cleared and wave 2 alive, clearFloorCount and floorIndex are both 2.
		// With all 4 waves cleared, floorIndex is 3 and clearFloorCount is 4.
		for (int j = 0; j < _battleObject.Meta.Waves.Count; j ++) {
			bool allDead = true;
			foreach (PetSerializedData_v2 pet in _battleObject.Meta.Waves[j].Enemies) {
				if (pet.CurrentHP > 0) {
					allDead = false;
					break;
				}
			}
			if (!allDead) {
				clearFloorCount = j;
				floorIndex = j;
				break;
			} else {
				if (j + 1 == _battleObject.Meta.Waves.Count) {
					floorIndex = j;
					clearFloorCount = j + 1;
				}
			}
		}

		bool completeAllStage = clearFloorCount == _battleObject.Meta.Waves.Count;
		// Battle is allowed only with battles left and at least one uncleared wave.
		batlleBtn.isEnabled = bossBattleLeft > 0 && !completeAllStage;
		batlleBtn.SetState(bossBattleLeft > 0 && !completeAllStage ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, false);
	}

	public IEnumerator DelayDidApper() {
		yield return new WaitForEndOfFrame();

		// Orders are raised relative to their current values, so each call adds again; pets and HP
		// bars are forced back to order 5.
		GetComponent<UIPanel>().sortingOrder += 2;

		rewardScrollView.GetComponent<UIPanel>().sortingOrder += 3;

		skillIconScrollView.GetComponent<UIPanel>().sortingOrder += 3;

		floorPanel.sortingOrder += 2;
		endTimePanel.sortingOrder += 3;

		topUIPanel.sortingOrder = 20;

		updateBattleRemainText();

		foreach (List<PetPanel> floor in floorPetDict.Values.ToList()) {
			foreach (PetPanel petPanel in floor) {
				MeshRenderer mr = petPanel.PetObj.SkeletonAnim.GetComponent<MeshRenderer>();
				if (mr != null && mr.sharedMaterial != null) {
					mr.sortingOrder = 5;
				}
				petPanel._hpBarObject.GetComponent<UIPanel>().sortingOrder = 5;
			}
		}
	}
}

public class GuildMissionSetting {
	public string id;
	public string description;
	public int targetScore;
	public bool active;

	/// <summary>
	/// Keys that are missing keep the field defaults.
	/// </summary>
	public GuildMissionSetting(JSONNode node) {
		if(node["id"] != null) {
			id = node["id"].Value;
		}

		if (node["description"] != null) {
			description = node["description"].Value;
		}

		if (node["target_score"] != null) {
			targetScore = node["target_score"].AsInt;
		}

		if (node["active"] != null) {
			active = node["active"].AsBool;
		}
	}
}

public class GuildRaidFloorCell : MonoBehaviour {

	public GameObject frame;
	public GameObject bossFrame;
	public GameObject selectFrame;

	public GameObject chainLayer;
	public GameObject clearLayer;

	public UISprite bossMark;

	public UILabel floorIndexLabel;

	public RewardIconController rewardIcon;

	bool _isSelect;

	public bool isClear;
	public BattleWave wave;
	public int index;

	public System.Action<GuildRaidFloorCell> selectCallBack;

	public bool isSelectFloor {
		get {
			return _isSelect;
		}
	}

	public void SetUp(int index, BattleWave wave, bool isUnLock) {
		this.index = index;
		this.wave = wave;

		// A wave counts as clear when no enemy has HP above 0, which includes a wave with no
		// enemies.
		isClear = true;
		foreach (PetSerializedData_v2 hp in wave.Enemies) {
			if (hp.CurrentHP > 0) {
				isClear = false;
				break;
			}
		}
		floorIndexLabel.text = Localization.Get("floorLabel").Replace("@num", (index + 1).ToString());

		floorIndexLabel.gameObject.SetActive(!wave.isBossWave);
		bossFrame.SetActive(wave.isBossWave);
		bossMark.gameObject.SetActive(wave.isBossWave);

		clearLayer.SetActive(isClear);

		// The chain overlay marks a locked floor.
		chainLayer.SetActive(!isUnLock);

		selectFrame.SetActive(false);

		// The reward icon is made once per cell and shows the floor's first reward, and only if
		// the floor has any.
		if (rewardIcon == null) {
			if (ServerSettingManager.SharedManager.dict_AllGuildRaidFloorRewards[index].Count > 0) {
				rewardIcon = (Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject).GetComponent<RewardIconController>();
				rewardIcon.SetupRewardData(ServerSettingManager.SharedManager.dict_AllGuildRaidFloorRewards[index][0]);
				rewardIcon.transform.parent = this.transform;
				rewardIcon.transform.localPosition = new Vector3(-40f, 0, 0);
				rewardIcon.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
				Utility.AddRenderOrder(rewardIcon.gameObject, 1);
			}
		}
	}

	public void Select(bool isSelect) {
		// Reselecting an already selected cell does nothing, so the callback is not fired twice;
		// deselecting never fires it.
		if (this._isSelect && isSelect) {
			return;
		}

		_isSelect = isSelect;

		selectFrame.SetActive(this._isSelect);
		if (this._isSelect && selectCallBack != null) {
			selectCallBack(this);
		}
	}

	/// <summary>
	/// Parameterless entry point that selects this cell.
	/// </summary>
	public void OnSelect() {
		Select(true);
	}
}
