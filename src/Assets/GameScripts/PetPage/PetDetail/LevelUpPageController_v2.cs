/*
 * Drives a pet level-up popup. The player picks a target level between the pet's current level and
 * maxLv with tap or hold buttons, and each change runs updataInfo to recompute the exp cost,
 * projected ATK/HP/RHP and button colours. setUpTargetPetInfo must run first, because it stores
 * the petData that every other method reads. Confirm posts the target level and exp to the server.
 * On success it reloads the pet, notifies onLevelUpFinished and the parent page, plays an effect
 * and may continue the tutorial.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelUpPageController_v2 : PopupPageContainer
{
	// Delegated
	public delegate void ClosePetLevelUpPageDelegate(GameEngine_Pet.PetSerializedData_v2 newPetData, bool hadUpdate);
	/// <summary>
	/// Invoked only after a successful level-up response, with the refreshed pet data and true.
	/// </summary>
	public ClosePetLevelUpPageDelegate onLevelUpFinished;

	// Data
	public PetDetailPage_v2 parent;
	public TweenAlpha popAlpha;
	public TweenScale popScale;
	//
	protected string petDataFormat_level = "[{0}]{1}[-]/{2}";
	protected string petDataFormat_add = "+{0}";
	//
	protected int lvUpCost;
	protected long finalTotalExp;
	protected int totalFeedExp;
	protected int resultATK;
	protected int resultHP;
	protected int resultRHP;

	// Prefabs
	[SerializeField] protected PetIconController_v2 targetPet;
	protected GameEngine_Pet.PetSerializedData_v2 petData;
	// Prefabs - Ability bars
	[SerializeField]
	protected LevelUpAbilityBar ATKBar;
	[SerializeField]
	protected LevelUpAbilityBar HPBar;
	[SerializeField]
	protected LevelUpAbilityBar RHPBar;
	// Prefabs - Labels
	[SerializeField] protected UILabel lb_cost;
	[SerializeField] protected UILabel lb_level;
	[SerializeField] protected UILabel lb_AddLevel;
	// Prefabs - Others
	[SerializeField] private UISprite btn_add;
	[SerializeField] private UISprite btn_reduce;
	[SerializeField] private UISprite btn_close;
	[SerializeField] private UISprite btn_confirm;
	[SerializeField] private UIWidget levelupBlocker;
	[SerializeField] private GameObject levelControl;
	private bool targetPetAnimateFlag;
	[SerializeField] private UILabel lb_levelupBlobkMsg;
	// Animation
	private GameObject _lvUpObj;
	private TweenScale _tweenScale;
	// Reference
	public UISprite btn_icon_inc;
	public UISprite btn_icon_dec;
	public UILabel accRankMax;
	public UIWidget petAbilityContainer;

	// Fields
	protected int targetLevel;
	protected long cost;

	/// <summary>
	/// onPressFlag is +1 while add is held, -1 while reduce is held and 0 otherwise.
	/// onPressTimerLimit is the delay before the next repeated step, and onPressLevelCount counts
	/// the steps taken in this hold.
	/// </summary>
	protected int onPressFlag = 0;
	protected float onPressTimer = 0;
	protected float onPressTimerLimit = 0.3333f;
	protected int onPressLevelCount = 0;

	protected GameObject _fingerObj;

	int timesOfLvUp = -1;

	bool canLevelUp = true;

	static APIRequester.OnAPIFailedResponse bkz;

	/// <summary>
	/// Hold-to-repeat: the first step comes after 0.3333 s. The interval then shrinks as steps
	/// accumulate, to 0.2 s after more than 2 steps, 0.1 s after more than 8, 0.05 s after more
	/// than 20 and 0.025 s after more than 40. The count is checked before it is incremented, so
	/// each speed-up applies from the following step.
	/// </summary>
	void Update() {
		if (onPressFlag != 0) {
			onPressTimer += Time.deltaTime;
			if (onPressTimer >= onPressTimerLimit) {
				bool upFlag = true;
				onPressTimer = 0;
				if (Math.Abs(onPressLevelCount) > 2) {
					onPressTimerLimit = 1.0f / 5;
				}
				if (Math.Abs(onPressLevelCount) > 8) {
					onPressTimerLimit = 1.0f / 10;
				}
				if (Math.Abs(onPressLevelCount) > 20) {
					onPressTimerLimit = 1.0f / 20;
				}
				if (Math.Abs(onPressLevelCount) > 40) {
					onPressTimerLimit = 1.0f / 40;
				}
				onPressLevelCount += onPressFlag;
				targetLevel += onPressFlag;
				// Reaching either bound clamps the level and ends the hold. A clamped step plays
				// the down sound.
				if (targetLevel > petData.maxLv) {
					targetLevel = petData.maxLv;
					resetOnPress();
					upFlag = false;
				}
				if (targetLevel < petData.currentLv) {
					targetLevel = petData.currentLv;
					resetOnPress();
					upFlag = false;
				}
				SoundManger.PlaySound(upFlag ? SoundManger.SoundEffectType.mnu_pet_up : SoundManger.SoundEffectType.mnu_pet_down);
				updataInfo();
				tutorialCheck();
			}
		}

	}

	/// <summary>
	/// Only acts during the PetLevelUp tutorial step. Once the target reaches the tutorial
	/// threshold, it stops any hold and points at confirm. Otherwise it keeps pointing at the add
	/// button. levelControl is passed along in both cases.
	/// </summary>
	public void tutorialCheck() {
		if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.PetLevelUp) {
			List<GameObject> objs = new List<GameObject>(); objs.Add(levelControl);
			if ((TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.PetLevelUp) && (targetLevel >= ETutorial.TUTORIAL_LEVEL_UP_THREASHOLD)) {
				resetOnPress();
				PagesManager pageManager = MainGameController.RunningGame.pageManager;
				pageManager.TutorialControl.ShowFingerOnTarget(
					btn_confirm.GetComponent<UIWidget>(),
					TutorialManager.TutorialMode.Forcibly,
					() => {
						pageManager.TutorialControl.Hide();
					},
					false,
					objs);
			} else {
				PagesManager pageManager = MainGameController.RunningGame.pageManager;
				pageManager.TutorialControl.ShowFingerOnTarget(
					btn_add.GetComponent<UIWidget>(),
					TutorialManager.TutorialMode.Forcibly,
					null,
					false,
					objs);
			}
		}
	}

	private void resetTargetPetInfo() {
		lb_level.text = "-";
		lb_AddLevel.text = string.Empty;
		lb_cost.text = "0";
		//
		ATKBar.resetAbilityBar();
		HPBar.resetAbilityBar();
		RHPBar.resetAbilityBar();
	}

	/// <summary>
	/// Resets the labels and bars, then redraws everything for petdata. The icon is created only
	/// once and is reused on later calls. Limits are set before current values because each bar
	/// setter redraws with whatever limit it holds. targetLevel returns to the current level, so
	/// the preview starts with no gain.
	/// </summary>
	public void setUpTargetPetInfo(GameEngine_Pet.PetSerializedData_v2 petdata) {
		resetTargetPetInfo();
		petData = petdata;

		if (targetPet == null) {
			GameObject savedObject = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Common/PetIconPrefab"));
			targetPet = savedObject.GetComponent<PetIconController_v2>();
			targetPet.transform.parent = petAbilityContainer.transform;
			targetPet.transform.localPosition = new Vector3(0, 35f, 0.0f);
			targetPet.transform.localScale = Vector3.one;
		}
		targetPet.setupIcon(petdata, PetIconController_v2.Mode.PetDetailIcon, false, true);
		targetPet.setDepth(RHPBar.GetComponent<UIWidget>().depth);

		lb_level.text = string.Format(petDataFormat_level, "BBFF00FF", petData.LvDisplayString, petData.maxLv);
		//
		ATKBar.AbilityLimit = ServerSettingManager.SharedManager.Pet_Global_ATK__limit;
		ATKBar.CurrentAbility = (int)petData.Attack;
		//
		HPBar.AbilityLimit = ServerSettingManager.SharedManager.Pet_Global_HP__limit;
		HPBar.CurrentAbility = (int)petData.CurrentHP;
		//
		RHPBar.AbilityLimit = ServerSettingManager.SharedManager.Pet_Global_RHP__limit;
		RHPBar.CurrentAbility = (int)petData.RecoveryHP;
		//
		targetLevel = petdata.currentLv;
		updataInfo();
		updateBlock();
	}

	#region === Calculation ===
	/// <summary>
	/// Computes base + (max - base) * ((level - 1) / (limit - 1))^growth, then rounds. Level 1
	/// gives base and level == limit gives max. For example, base 100, max 300, limit 200, level
	/// 100 and growth 1 give 100 + 200 * 99/199 = 199.5, which rounds to 199.
	/// </summary>
	int calFinalPetValueByLevel(int targetLevel, int levelLimit, float baseValue, float maxValue, float growth_parameter) {
		return (int)System.Math.Round(baseValue + (maxValue - baseValue) * System.Math.Pow(1.0f * (targetLevel - 1) / (levelLimit - 1), growth_parameter));
	}
	#endregion

	// === Handling Event ===
	public void btnConfirmClicked() {
		// canLevelUp is last set by updataInfo, so a blocked confirm only plays a sound.
		if (canLevelUp) {
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
		} else {
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
			return;
		}
		//
		long targetExp = petData.calTotalExpToLevel(targetLevel);
		long currExp = petData.calTotalExpToLevel(targetLevel) - petData.EXP;
		Hashtable paramsHashtable = new Hashtable();
		paramsHashtable.Add("coins_used", cost);
		paramsHashtable.Add("pet_serial_id", petData.SerialId);
		paramsHashtable.Add("total_exp", targetExp);
		paramsHashtable.Add("exp_add", currExp);
		paramsHashtable.Add("target_level", targetLevel);

		APIRequest request = new APIRequest(APIPath.PetLevelUp, NetworkHandler.HTTP_METHOD_POST, paramsHashtable);
		Utility.showLoadingIndicator(false, 0.5f);
		APIRequester.Instance.SendAPIRequestWithResponse(request,
			(SimpleJSON.JSONNode responseJSONNode) => {
				Utility.hideHalfLoadingIndicator();
				SoundManger.PlaySound(SoundManger.SoundEffectType.func_pet_levelUp);

				// setUpTargetPetInfo redraws from the updated data, which also resets targetLevel
				// to the new current level.
				if (responseJSONNode["target_pet"] != null) {
					petData.setupData(responseJSONNode["target_pet"]);
				}

				setUpTargetPetInfo(petData);

				if (onLevelUpFinished != null) {
					onLevelUpFinished(petData, true);
				}

				// The effect is parented to the pet icon. It is destroyed after 4 seconds only
				// when it contains a SkeletonAnimation.
				GameObject objLvUp = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Other/LvUp"));
				objLvUp.transform.parent = targetPet.gameObject.transform;
				objLvUp.transform.localScale = new Vector3(1.7f, 1.7f, 1.1f);
				objLvUp.transform.localPosition = Vector3.zero;
				Utility.ResetRenderOrder(objLvUp, 211, true);
				SkeletonAnimation objAnim = objLvUp.GetComponentInChildren<SkeletonAnimation>();
				if (objAnim != null) {
					objAnim.state.SetAnimation(0, "play", false);
					GameObject.Destroy(objLvUp, 4);
				}

				// In the tutorial, the step is saved and two guide texts are shown in order. Then
				// the finger points at close, and parent.setupPetData runs only after that tap.
				// Outside the tutorial the parent refreshes at once.
				if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.PetLevelUp) {
					Utility.showLoadingIndicator(false, 0.5f);
					PagesManager pageManager = MainGameController.RunningGame.pageManager;
					TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.PetLevelUp, true.ToString(), (success) => {
						Utility.hideHalfLoadingIndicator();
						pageManager.TutorialControl.Hide();
						GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["5.05.0"], GuideDialogPosition.Bottom, () => {
							GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["5.05.1"], GuideDialogPosition.Bottom, () => {
								GuideDialog.DismissGuideText();
								pageManager.TutorialControl.ShowFingerOnTarget(
									btn_close.GetComponent<UIWidget>(),
									TutorialManager.TutorialMode.Forcibly,
									() => {
										parent.setupPetData(true);
										pageManager.TutorialControl.Hide();
									},
									false,
									null
								);
							});
						});
					});
				} else {
					parent.setupPetData(true);
				}
				PlayerData.UploadPvpDefKizuna();
			},
			(WWW www, APIError apiError) => {
				Utility.Trace("[Level up fail]!!!!!");
				Utility.hideHalfLoadingIndicator();
			},
			15.0f,
			30
		);
	}

	/// <summary>
	/// A single tap moves one level within [currentLv, maxLv]. updataInfo runs even when the level
	/// did not change.
	/// </summary>
	public void targetLevelBtnClicked(UISprite sender) {
		if (sender == btn_add) {
			if (targetLevel + 1 <= petData.maxLv) {
				targetLevel = targetLevel + 1;
				tutorialCheck();
			}
		} else if (sender == btn_reduce) {
			if (targetLevel - 1 >= petData.currentLv) {
				targetLevel -= 1;
			}
		}
		updataInfo();
	}

	/// <summary>
	/// Shows the blocker with a fixed message once the current level has reached maxLv. Otherwise
	/// the blocker is hidden.
	/// </summary>
	protected void updateBlock() {
		bool up_flag = false;
		string blockMsg = string.Empty;
		if (petData.currentLv >= petData.maxLv) {
			up_flag = true;
			blockMsg = "已達玩家等級上限";
		}
		if (up_flag) {
			levelupBlocker.gameObject.SetActive(true);
			lb_levelupBlobkMsg.text = blockMsg;
		} else {
			levelupBlocker.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Recomputes everything shown for targetLevel. Confirm stays enabled only when the target is
	/// above the current level and the player has enough coins.
	/// </summary>
	protected void updataInfo() {
		canLevelUp = true;
		if (petData.currentLv > petData.maxLv) {
			canLevelUp = false;
		}

		if (targetLevel <= petData.currentLv) {
			canLevelUp = false;
		}

		// btn_add_size counts levels already added and drives the reduce button's colour.
		// btn_reduce_size counts levels left to maxLv and drives the add button's colour.
		int btn_add_size = targetLevel - petData.currentLv;
		int btn_reduce_size = petData.maxLv - targetLevel;

		string LvColor = (targetLevel > petData.currentLv) ? "FFFF00FF" : "FFFFFFFF";
		lb_AddLevel.text = (targetLevel > petData.currentLv) ? ("+" + (targetLevel - petData.currentLv)) : string.Empty;
		lb_level.text = string.Format(petDataFormat_level, LvColor, targetLevel, petData.maxLv);
		//
		long tempcost = 0;
		if (targetLevel > petData.currentLv) {
			// The cost is the exp still needed, charged one coin per exp. For example, 5000 total
			// exp to the target minus 4200 current EXP costs 800.
			tempcost = petData.calTotalExpToLevel(targetLevel) - petData.EXP ;
		}
		this.cost = tempcost * 1;
		//
		string resultColor = "[FFFFFFFF]";
		bool notEnoughCoins = MainGameController.RunningGame.playerInfo.CoinsAmount < cost;
		if (notEnoughCoins) {
			resultColor = "[FF0000FF]";
			canLevelUp = false;
		}
		lb_cost.text = resultColor + cost + "[-]";

		// 計算升級後之結果數值
		int calATK = calFinalPetValueByLevel(targetLevel     , 200,      petData.base_atk,      petData.max_atk,      petData.ATK_growth);
		int calHP  = calFinalPetValueByLevel(targetLevel     , 200,      petData.base_hp,       petData.max_hp,       petData.HP_growth );
		int calRHP = calFinalPetValueByLevel(targetLevel     , 200,      petData.base_rhp,      petData.max_rhp,      petData.RHP_growth);

		// == Quality
		float QualityExtraPercent = petData.QualityData.AbilityAddition;
		int QualityExtraATK = 0;
		int[] extraValueMapping = (int[])ServerSetingDefaultValue.PetQualityExtraValueMapping[petData.rarity].Clone();
		for (int i = 0; i < extraValueMapping.Length; ++i) {
			if (petData.QualityData.Id >= i) {
				QualityExtraATK += extraValueMapping[i];
			}
		}
		UnityEngine.Vector3 _proprotion = (petData.ClanList.Count > 0) ? ServerSetingDefaultValue.PetQualityExtraValueProportionMapping[petData.ClanList[0].ID] : UnityEngine.Vector3.one;
		float _sum = _proprotion.x + _proprotion.y + _proprotion.z;
		resultATK = Mathf.FloorToInt((calATK + (QualityExtraATK * _proprotion.y/_sum)) * (1.0f + QualityExtraPercent));
		resultHP = Mathf.FloorToInt((calHP + (QualityExtraATK * _proprotion.x / _sum)) * (1.0f + QualityExtraPercent));
		resultRHP = Mathf.FloorToInt((calRHP + (QualityExtraATK * _proprotion.z / _sum)) * (1.0f + QualityExtraPercent));

		// 將資料設定到UI上
		ATKBar.NewAbility = resultATK;
		HPBar.NewAbility = resultHP;
		RHPBar.NewAbility = resultRHP;

		//change the button color
		Color color_reduce = (btn_add_size > 0) ? Color.white : Color.gray;
		btn_reduce.color = btn_icon_dec.color = color_reduce;
		Color color_continue = (btn_reduce_size > 0 && !notEnoughCoins) ? Color.white : Color.gray;
		btn_add.color = btn_icon_inc.color = color_continue;

		if (canLevelUp) {
			btn_confirm.color = Color.white;
		} else {
			btn_confirm.color = Color.grey;
		}
	}

	/// <summary>
	/// Starts a hold only when a step in that direction is possible. Switching direction first
	/// resets the hold counters so the speed-up starts over.
	/// </summary>
	public void onPressedTargetLvButton(UISprite sender) {
		if (sender == btn_add) {
			if (targetLevel + 1 <= petData.maxLv) {
				if (onPressFlag == -1) {
					resetOnPress();
				}
				onPressFlag = 1;
			}
		} else if (sender == btn_reduce) {
			if (targetLevel - 1 >= petData.currentLv) {
				if (onPressFlag == 1) {
					resetOnPress();
				}
				onPressFlag = -1;
			}
		}
	}

	public void onReleaseTargetLvButton(UISprite sender) {
		resetOnPress();
	}

	protected void resetOnPress() {
		onPressFlag = 0;
		onPressTimer = 0;
		onPressLevelCount = 0;
		onPressTimerLimit = 0.3333f;
	}

	/// <summary>
	/// Activates the popup at render order 100 and plays its scale and alpha tweens forward.
	/// </summary>
	public void OnClick_Show() {
		this.gameObject.SetActive(true);
		Utility.ResetRenderOrder(this.gameObject, 100, true);
		StartCoroutine(PopupOpen());
	}

	public IEnumerator PopupOpen() {
		popScale.PlayForward();
		popAlpha.PlayForward();
		yield return new WaitForSeconds(0.15f);
	}

	public void OnClick_Hide() {
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
		StartCoroutine(PopupClose());
	}

	/// <summary>
	/// Plays the tweens backward and deactivates the popup after 0.15 s, which matches the open
	/// duration.
	/// </summary>
	public IEnumerator PopupClose() {
		popScale.PlayReverse();
		popAlpha.PlayReverse();
		yield return new WaitForSeconds(0.15f);
		this.gameObject.SetActive(false);
	}


}
