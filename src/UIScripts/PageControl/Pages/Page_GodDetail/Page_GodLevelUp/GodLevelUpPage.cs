/*
 * Drives the star-board level-up screen for one god. importGodData lays out the StarNode chain
 * once from a per-god image and JSON, fetches the area's battle, fills each node's level,
 * materials and stat gain, and focuses the next level's node through setupDataByPoint.
 * setupDataByPoint fills the detail panel and, on levels that are multiples of 10, counts cleared
 * mission crowns into crownCount. onConfirmClicked reads currentPoint and crownCount to request a
 * normal level-up after a material check, request the advance once all missions are cleared, or
 * start the battle through enterBattle. Each success reloads god data and runs importGodData
 * again, and leaving the page reports godData and hadUpdate through pageIsClosed.
 */
using System;
using System.Timers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using SimpleJSON;
using GameStructure;
using GameEngine_Pet;
using GameEngine_Traveler;
using GameEngine_Battle;
using GameEnum_Item;
using GameEnum_Battle;
using MissionStruct;
using Savings.Datamanager;
using GameDataStructManager;
using Savings;
using SpecialItemStruct;
using GameEnum_SpecialItem;
using GameEnum_StaticItems;

public class GodLevelUpPage : PageControllerBase
{
	public ImageFromFile bgLoader;

	public GodIcon godIcon;
	public Transform godIconContainer;

	// Level up data
	public List<StarNode> pointList;
	/// <summary>
	/// Invoked from willDisappear with the final god data and whether a normal level-up succeeded
	/// on this page.
	/// </summary>
	public delegate void PageCloseDelegate(GodSerializedData godData, bool hadUpdate);
	public  PageCloseDelegate pageIsClosed;

	public UILabel nameLabel;

	// Attack Related
	[SerializeField]
	UILabel lb_atk;

	// HP Related
	[SerializeField]
	UILabel lb_hp;

	// Recovery Related
	[SerializeField]
	UILabel lb_rhp;

	// Active Skill Related
	[SerializeField]
	UILabel lb_aSkill;

	// Recovery Skill Related
	[SerializeField]
	UILabel lb_rSkill;

	// Passive Skill Related
	[SerializeField]
	UILabel lb_pSkill;

	// Active Skill Level
	[SerializeField]
	UILabel lb_aSkill_lv;

	// Recovery Skill Level
	[SerializeField]
	UILabel lb_rSkill_lv;

	// Passive Skill Level
	[SerializeField]
	UILabel lb_pSkill_lv;

	// Level Related
	[SerializeField]
	UILabel lb_level;

	// Detail title
	[SerializeField]
	UILabel pointDetailTitle;

	// Confirm button text
	[SerializeField]
	UILabel lb_confirmButton;

	// Current God Level
	[SerializeField]
	UILabel lb_godLevel;

	// Current God Max Level
	[SerializeField]
	UILabel lb_godMaxLevel;

	// Normal Point Info
	[SerializeField]
	UIWidget normalPointInfoContainer;

	[SerializeField]
	UIWidget starPanel;

	// Large Point Info
	public UIWidget battleDetailContainer;

	[SerializeField]
	List<ItemIconController> materialIconList;

	[SerializeField]
	List<UISprite> Crowns;

	[SerializeField]
	List<UILabel> MissionDescLabels;

	[SerializeField]
	UI2DSprite battleIcon;

	[SerializeField]
	GameObject friendSelectionPrefab;

	[SerializeField]
	GameObject levelUpResultPopupPerfab;

	/// <summary>
	/// Node whose details fill the panel; set by setupDataByPoint and dereferenced by
	/// onConfirmClicked without a null check.
	/// </summary>
	StarNode currentPoint;

	GodSerializedData godData;
	/// <summary>
	/// Battle of the current level area; read by the easy-mode path, the mission panel and the
	/// confirm button.
	/// </summary>
	BattleObject battleObj;
	/// <summary>
	/// Crowns lit during the last mission-panel setup; onConfirmClicked compares it with the
	/// mission count.
	/// </summary>
	int crownCount = 0;
	/// <summary>
	/// Set only after a normal level-up succeeds.
	/// </summary>
	bool hadUpdate = false;
	/// <summary>
	/// Keeps SetupBoard to one run per page instance, even when the board files are missing.
	/// </summary>
	bool boardReady = false;


	public override void pageSignature()
	{
		signature = PageSignature.GodLevelUpPage;
	}

	public override void TitleBarBeforeIn()
	{
		Title = "星位強化";
		base.TitleBarBeforeIn();
	}

	public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
	{
		base.willDisappear(isPageIn, nextPage);
		// The listener is optional; when set, it gets the god data and hadUpdate each time the
		// page disappears.
		if (pageIsClosed != null)
			pageIsClosed(godData, hadUpdate);

	}

	#region point
	// Signed angle from a to b
	float Angle(Vector2 a, Vector2 b)
	{
		// Vector2.Angle gives 0 to 180 degrees between the x axis and b − a; the sign flips when b
		// lies below a, giving −180 to 180. Example: a=(0,0), b=(0,−1) gives 90 × −1 = −90.
		return Vector2.Angle(Vector2.right, b - a) * (b.y < a.y ? -1f : 1f);
	}

	void SetupBoard()
	{
		// Both board files are looked for in the persistent assets folder; bgLoader gets the
		// relative image path, and the JSON sits beside the image with the same name.
		string boardFilePath = string.Format("/pet_gods/PetGod{0}/StarBoard.png", godData.pet_id);

		var filePath = Config.PersistentAssetsDirectory + boardFilePath;
		if (System.IO.File.Exists(filePath))
			bgLoader.LoadTex(boardFilePath);

		filePath = System.IO.Path.ChangeExtension(filePath, "json");
		if (System.IO.File.Exists(filePath))
		{
			string jsonString = System.IO.File.ReadAllText(filePath);
			// The JSON is an array of {x, y} entries in pointList order; extra entries are ignored
			// and nodes without an entry keep their current positions.
			var loadedPositions = JSONNode.Parse(jsonString) as JSONArray;
			Vector3 posFrom = Vector3.zero;
			Vector3 posTo = Vector3.zero;
			for (int i = 0; i < loadedPositions.Count; i++)
			{
				JSONNode item = loadedPositions[i];
				var posX = item["x"].AsFloat;
				var posY = item["y"].AsFloat;

				if (i < pointList.Count)
				{
					pointList[i].transform.localPosition = new Vector3(posX, posY, 0);
				}

				// Each link belongs to the later node and joins it to the previous one, so node
				// 0's link is never laid out. Nodes i−1 and i have been placed by the previous
				// pass and this one, which is why the link is computed here.
				if (i > 0 && i < pointList.Count)
				{
					var signT = pointList[i].linkAni.transform;
					posFrom = pointList[i - 1].point.transform.position;
					posTo = pointList[i].point.transform.position;
					// The link is centred between the two point sprites in world space and turned
					// to point from the previous node to this one. Example: previous (0,0), this
					// (30,40): Angle gives −126.87, plus 180 gives 53.13 degrees, the direction of
					// (30,40).
					signT.position = Vector3.Lerp(
							posFrom,
							posTo,
							0.5f);
					signT.rotation = Quaternion.Euler(0f, 0f, Angle(posTo, posFrom) + 180);

					// Strech
					posFrom = pointList[i - 1].transform.localPosition;
					posTo = pointList[i].transform.localPosition;

					// Length uses local positions and is rounded, so the example pair gives a
					// width of 50; the height is always 36.
					var diff = Vector3.Distance(posTo, posFrom);

					var distance = Mathf.RoundToInt(diff);
					pointList[i].linkOn.width = distance;
					pointList[i].linkOff.width = distance;

					var height = 36;
					pointList[i].linkOn.height = height;
					pointList[i].linkOff.height = height;
				}
			}
		}

		boardReady = true;
	}

	public void importGodData(GodSerializedData godData, bool easyMode = false)
	{
		this.godData = godData;

		if (!boardReady)
		{
			SetupBoard();
		}
		// Get the Value to calculate
		if(easyMode && battleObj != null)
		{
			// Easy mode reuses the battle and node data from the last fetch: if a node for the
			// next level exists, it only moves focus there and returns, skipping the fetch and the
			// icon refresh; otherwise it falls through to a full reload.
			int nextLv = (int)godData.currentLv + 1;
			for (int i = 0; i < pointList.Count; i++)
			{
				StarNode p = pointList[i];
				if (p.pointLevel == nextLv)
				{
					setupDataByPoint(p);
					return;
				}
			}
		}
		// At or above maxLv nothing is loaded, and the alert's callback backs out of the page.
		if ((int)godData.currentLv < godData.maxLv)
		{
			GodLevelUpAreaData areaData = godData.AreaData;
			// Get Battle Info
			battleObj = null;
			if (areaData != null)
			{
				Hashtable postData = new Hashtable();
				postData.Add("battle_id", areaData.AreaBattleID);

				APIRequest req = new APIRequest(APIPath.GetBattleObj, NetworkHandler.HTTP_METHOD_POST, postData);
				// The indicator shown here is hidden in both the success and the error callbacks.
				Utility.showLoadingIndicator(false, 0.5f);
				APIRequester.Instance.SendAPIRequestWithResponse(req,
				(responseJSONNode) =>
				{
					Utility.hideHalfLoadingIndicator();
					var battleNode = responseJSONNode["battle"];
					if (battleNode != null)
					{
						this.battleObj = new GameEngine_Battle.BattleObject(battleNode);

						List<int> ability_atk, ability_hp, ability_rhp;
						// The ValueGap results are indexed below by fromLv, one less than each
						// node's level.
						godData.CalcAbilityTable(out ability_atk, out ability_hp, out ability_rhp);
						var atkValue = Utility.ValueGap(ability_atk);
						var hpValue = Utility.ValueGap(ability_hp);
						var rhpValue = Utility.ValueGap(ability_rhp);

						// Stages follow the god's next level. Example: currentLv 13 gives nextLv
						// 14, so levels 11 to 13 are activated, 14 can activate and is focused,
						// and 15 and up are locked.
						int nextLv = (int)godData.currentLv + 1;

						for (int i = 0; i < pointList.Count; i++)
						{
							StarNode p = pointList[i];
							// Node i stands for level FromLevel + i and reads table entry
							// FromLevel + i − 1. Example: FromLevel 11 with ten nodes gives levels
							// 11 to 20, reading entries 10 to 19.
							int fromLv = areaData.FromLevel + i - 1;
							p.pointLevel = fromLv + 1;
							// The chain follows list order: the last node has no successor and
							// gets the area battle id, and every other node gets an empty id.
							p.nextNode = i < pointList.Count - 1 ? pointList[i + 1] : null;

							// Each node gets a new list holding the items its level requires.
							p.materialList = new List<ItemData>();
							foreach (ItemData material in godData.LevelUpMaterialTypeSetting
									 .getMaterialData(p.pointLevel).RequestItemDataList)
							{
								p.materialList.Add(material.Clone());
							}
							if (i == pointList.Count - 1)
							{
								p.battleID = areaData.AreaBattleID;
							}
							else
							{
								p.battleID = string.Empty;
							}

							p.atkValue = atkValue[fromLv];
							p.hpValue = hpValue[fromLv];
							p.rhpValue = rhpValue[fromLv];

							// Only the first positive gain is shown, checked as attack, then HP,
							// then recovery; with none, the value badge is hidden.
							if (atkValue[fromLv] > 0)
							{
								p.value_base.gameObject.SetActive(true);
								p.icon.spriteName = "Icon_Attack";
								p.lb_value.text = string.Format("+{0}", atkValue[fromLv]);
							}
							else if (hpValue[fromLv] > 0)
							{
								p.value_base.gameObject.SetActive(true);
								p.icon.spriteName = "Icon_HP";
								p.lb_value.text = string.Format("+{0}", hpValue[fromLv]);
							}
							else if (rhpValue[fromLv] > 0)
							{
								p.value_base.gameObject.SetActive(true);
								p.icon.spriteName = "Icon_Recovery";
								p.lb_value.text = string.Format("+{0}", rhpValue[fromLv]);
							}
							else
							{
								p.value_base.gameObject.SetActive(false);
							}

							// Setup default point stage
							if (p.pointLevel < nextLv)
							{
								p.changeStage(StarNode.PointStage.Activated);
							}
							else if (p.pointLevel == nextLv)
							{
								p.changeStage(StarNode.PointStage.CanActive);
							}
							else
							{
								p.changeStage(StarNode.PointStage.Locked);
							}

							// Focus the active point
							if (p.pointLevel == nextLv)
							{
								// If no node in this area matches the next level, the panel is not
								// set up by this response.
								setupDataByPoint(p);
							}
						}
					}
				}
				, (www, apiError) =>
				{
					Utility.hideHalfLoadingIndicator();
				});
			}

			// The icon prefab is created once and kept under godIconContainer; later imports only
			// refresh it.
			if (godIcon == null)
			{
				godIcon = Instantiate(Resources.Load("Prefabs/Common/GodIconPrefab") as GameObject).GetComponent<GodIcon>();
				godIcon.transform.parent = godIconContainer;
				godIcon.transform.localPosition = Vector3.zero;
				godIcon.transform.localScale = Vector3.one;
			}
			godIcon.SetGodIcon(godData, false, 1, false);
		}
		else
		{
			Utility.ShowAlertMessageBox("星位強化", "星位強化已達上限!", string.Empty, () =>
				{
					PagesManager.TapBackButton();
				});
		}
	}

	/// <summary>
	/// Setups the data by point.
	/// </summary>
	/// <param name="sender">Point.</param>
	protected void setupDataByPoint(StarNode sender)
	{
		// currentPoint is replaced even when sender is null, and in that case the panel keeps its
		// old content.
		currentPoint = sender;

		if (sender != null)
		{
			string greenColor = "01DF3A";
			string redColor = "FF0000";

			lb_level.text = sender.pointLevel.ToString();
			nameLabel.text = godData.Name;

			lb_atk.text = godData.Attack.ToString();
			lb_hp.text = godData.FullHP.ToString();
			lb_rhp.text = godData.RecoveryHP.ToString();

			lb_godLevel.text = godData.currentLv.ToString();
			lb_godMaxLevel.text = "/" + godData.maxLv;

			// Calculate the skill level
			int curClientSkillLevel = 0;
			// Picks a skill tier for the god's current level and one for the node's level: each
			// mapping key not above the level replaces the earlier pick, so with keys in ascending
			// order it is the largest such key. Example: keys 1, 10, 20 with currentLv 13 and
			// point level 20 give 10 and 20.
			int curServerSkillLevel = 0;
			foreach (int lv in ServerSetingDefaultValue.GodSkillActiveDataMapping.Keys)
			{
				if (lv <= (int)godData.currentLv)
				{
					curClientSkillLevel = lv;
				}

				if (lv <= sender.pointLevel )
				{
					curServerSkillLevel = lv;
				}
			}

			GodSkillActiveData currentSkillData = ServerSetingDefaultValue.GodSkillActiveDataMapping[curClientSkillLevel];
			GodSkillActiveData nextSkillData = ServerSetingDefaultValue.GodSkillActiveDataMapping[curServerSkillLevel];

			if (godData.ActiveSkills != null && godData.ActiveSkills.Count > 0)
			{
				lb_aSkill.text = godData.ActiveSkills[0].Name;
				// Shows the node's tier level, coloured green only when it is above the current
				// tier's level.
				lb_aSkill_lv.text = string.Format("[{0}]Lv.{1}[-]", nextSkillData.activeSkillLevel > currentSkillData.activeSkillLevel ? greenColor : "FFFFFFFF", nextSkillData.activeSkillLevel);
			}
			else
			{
				lb_aSkill.text = lb_aSkill_lv.text = string.Empty;
			}

			if (godData.SolidPassiveSkills != null)
			{
				lb_pSkill.text = godData.SolidPassiveSkills.Name;
				lb_pSkill_lv.text = string.Format("[{0}]Lv.{1}[-]", nextSkillData.passiveSkillLevel > currentSkillData.passiveSkillLevel ? greenColor : "FFFFFFFF", nextSkillData.passiveSkillLevel);
			}
			else
			{
				lb_pSkill.text = lb_pSkill_lv.text = string.Empty;
			}


			// Click on normal point (level not equal 10*n)
			if (sender.pointLevel % 10 != 0)
			{
				// Levels not divisible by 10 show materials; levels 10, 20 and so on take the else
				// branch, which shows the battle's missions.
				normalPointInfoContainer.gameObject.SetActive(true);
				battleDetailContainer.gameObject.SetActive(false);

				pointDetailTitle.text = "所需素材";
				lb_confirmButton.text = "強化";

				// List materail
				int materialCount = 0;
				// Icons are filled in order from the node's material list; surplus icons are
				// hidden, and materials beyond the icon count get no icon.
				foreach (ItemIconController icon in materialIconList)
				{
					if (materialCount < sender.materialList.Count)
					{
						var data = sender.materialList[materialCount] as ItemData;
						icon.gameObject.SetActive(true);

						Utility.Trace("[Level Up material list] " + data.ToString());
						icon.setupItemData(data, RestorePageId.GodLevelUp, godData.pet_id);

						// Calculate If meterial allow
						PlayerData player = MainGameController.RunningGame.playerInfo;
						int playerQty = 0;
						int requireQty = data.ItemQTY;
						if (player.itemDict.ContainsKey(data.Item_id))
						{
							playerQty = player.itemDict[data.Item_id].ItemQTY;
						}

						// Items absent from itemDict count as 0 owned; the owned count is red when
						// below the requirement, otherwise green. Example: 3 owned of 5 needed
						// shows a red 3 over 5.
						icon.lb_QTY.text = string.Format("[{0}]{1}[-][735D3F]/{2}[-]"
						                                 , playerQty < requireQty ? redColor : greenColor
						                                 , playerQty
						                                 , requireQty);
					}
					else
					{
						icon.gameObject.SetActive(false);
					}
					materialCount++;
				}
			}
			// Click on special point (level = 10*n)
			else
			{
				normalPointInfoContainer.gameObject.SetActive(false);
				battleDetailContainer.gameObject.SetActive(true);

				pointDetailTitle.text = "進階任務";

				int missionCount = 0;
				crownCount = 0;
				PlayerData playerData = MainGameController.RunningGame.playerInfo;

				// Get boss battle status
				JSONArray bossClearArray = null;
				// Clear records are read under event_battle_mission, key "1", then this battle's
				// id; the array found lists serials of missions already cleared.
				foreach (var dict in playerData.MetaNode["event_battle_mission"].JSONDict)
				{
					if (dict.Key == "1")
					{
						foreach (var data in dict.Value.JSONDict)
						{
							if (data.Key == battleObj.BattleId)
							{
								bossClearArray = data.Value.AsArray;
							}
						}
					}
				}

				// Missions map to Crowns and MissionDescLabels by index, so both lists need at
				// least as many entries as the battle has missions; crownCount counts the missions
				// whose serial is in the clear array.
				foreach (var item in battleObj.Meta.Missions)
				{
					if (bossClearArray != null)
					{
						foreach (JSONNode serial in bossClearArray.AsArray)
						{
							if (serial.Value == item.SerialId)
							{
								Crowns[missionCount].spriteName = "Crown_On";
								crownCount++;
								break;
							}
							Crowns[missionCount].spriteName = "Crown_Off";
						}
					}

					// Description text comes from the system config, looked up by mission id.
					MissionDescLabels[missionCount].text = Config.CurrentSetting[ConfigKey.kSysConfig]["battle_mission_setting"][item.MissionId]["description"].Value;
					missionCount++;
				}

				// All missions are obtained, la point can be lighten
				if (crownCount == battleObj.Meta.Missions.Count)
				{
					// With every crown lit, the last node in pointList is shown as activated and
					// the button switches to its advance label.
					pointList[pointList.Count - 1].changeStage(StarNode.PointStage.Activated);
					lb_confirmButton.text = "進階";
				}
				else
				{
					lb_confirmButton.text = "挑戰";
				}
			}
		}
	}

	/// <summary>
	/// Only traces the clicked node.
	/// </summary>
	public void pointClicked(StarNode sender)
	{
		if (sender != null)
		{
			Utility.Trace("pointClicked : " + sender.ToString());
		}
	}
	#endregion

	#region Button

	public void onConfirmClicked()
	{
		PlayerData playerData = MainGameController.RunningGame.playerInfo;

		// Normal point
		if (currentPoint.pointLevel % 10 != 0)
		{
			// Normal point: every required item must be owned in full, and the loop stops at the
			// first shortfall.
			bool materialAllow = true;
			foreach (ItemData requirement in currentPoint.materialList)
			{
				// Check meterial enough
				int playerQty = 0;
				int requireQty = requirement.ItemQTY;
				if (playerData.itemDict.ContainsKey(requirement.Item_id))
				{
					playerQty = playerData.itemDict[requirement.Item_id].ItemQTY;
				}

				if (playerQty < requireQty)
				{
					materialAllow = false;
					break;
				}
			}

			if (materialAllow)
			{
				// Call Api
				Hashtable postData = new Hashtable();
				// The request carries only the god and user ids, not the point level.
				postData.Add("pet_god_id", godData.pet_id);
				postData.Add("user_id", MainGameController.RunningGame.playerInfo.UserID);

				APIRequest req = new APIRequest(APIPath.GodLevelUp, NetworkHandler.HTTP_METHOD_POST, postData);
				Utility.showLoadingIndicator(false, 0.5f);

				// This sound plays when the request is sent, before any response.
				SoundManger.PlaySound(SoundManger.SoundEffectType.func_god_levelUp_normal);

				APIRequester.Instance.SendAPIRequestWithResponse(req,
				(responseJSONNode) =>
				{
					Utility.hideHalfLoadingIndicator();
					// Sucess
					if (responseJSONNode["pet_god_serial"] != null)
					{
						// Reached only when the response holds pet_god_serial; any other response
						// just hides the indicator.
						hadUpdate = true;

						// Stats are captured before setupData overwrites them so the gain can be
						// shown. The changeStage call below hits a CanActive node, so it plays the
						// activated animation, which also starts the next node's can-activate
						// change.
						int oldAtk = (int)godData.Attack;
						int oldHP = (int)godData.FullHP;
						int oldRHP = (int)godData.RecoveryHP;

						// Setup animation StarPoint animation
						currentPoint.changeStage(StarNode.PointStage.Activated);

						// Update the pettots
						godData.setupData(responseJSONNode["pet_god_serial"]);

						// Re import godData to update data
						importGodData(godData, true);

						// The easy-mode re-import above moves focus to the next level's node using
						// the existing battle, so the later changeStage on currentPoint applies to
						// that node, not to the one just activated, when it lies in this area.
						MainGameController.RunningGame.godInspector.checkSpecifyPrompt(godData.pet_id);

						// Show result
						string statusKey = string.Empty;
						int oldValue = 0;
						int newValue = 0;

						// Reports the first stat that rose, checked as attack, HP, then recovery.
						// Example: attack 120 to 135 shows +15. If none rose, the key stays empty
						// and the gain is 0.
						if ((int)godData.Attack > oldAtk)
						{
							statusKey = "attackPower";
							oldValue = oldAtk;
							newValue = (int)godData.Attack;
						}
						else if ((int)godData.FullHP > oldHP)
						{
							statusKey = "hp";
							oldValue = oldHP;
							newValue = (int)godData.FullHP;
						}
						else if ((int)godData.RecoveryHP > oldRHP)
						{
							statusKey = "recoverHp";
							oldValue = oldRHP;
							newValue = (int)godData.RecoveryHP;
						}

						PopupAlert.ShowAlertMessage(Localization.Get(statusKey) + "+" + (newValue - oldValue),
						                       2.0f, "08FC1C", 10002, true);

						// Recover those point already lighten
						currentPoint.changeStage(StarNode.PointStage.CanActive);
					}
				}
				, (www, apiError) =>
				{
					Utility.hideHalfLoadingIndicator();
				});
			}
			else
			{
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
				Utility.ShowAlertMessageBox(Localization.Get("God_levelUp_Material_not_enough_title"),
				                            Localization.Get("God_levelUp_Material_not_enough_message"));
			}
		}
		// Special Point
		else
		{
			// Execute
			if (crownCount == battleObj.Meta.Missions.Count)
			{
				// Call Api
				Hashtable postData = new Hashtable();
				// Reached only when every mission counted by setupDataByPoint is cleared;
				// otherwise the else branch starts the battle.
				postData.Add("pet_god_id", godData.pet_id);
				postData.Add("user_id", MainGameController.RunningGame.playerInfo.UserID);

				APIRequest req = new APIRequest(APIPath.GodLevelUp, NetworkHandler.HTTP_METHOD_POST, postData);
				Utility.showLoadingIndicator(false, 0.5f);
				APIRequester.Instance.SendAPIRequestWithResponse(req,
				(responseJSONNode) =>
				{
					Utility.hideHalfLoadingIndicator();
					// This sound plays in the success callback before the pet_god_serial check.
					SoundManger.PlaySound(SoundManger.SoundEffectType.func_god_levelUp_bigPoint);
					// Sucess
					if (responseJSONNode["pet_god_serial"] != null)
					{
						// Update the pettots
						godData.setupData(responseJSONNode["pet_god_serial"]);
						MainGameController.RunningGame.godInspector.checkSpecifyPrompt(godData.pet_id);

						// The effect is parented to starPanel and scaled 5×; it is set to be
						// destroyed after 4 s only when it has a SkeletonAnimation.
						GameObject lvup = (GameObject)Instantiate(Resources.Load("Prefabs/Other/LvUp"));
						lvup.transform.parent = starPanel.transform;
						lvup.transform.localScale = new Vector3(5, 5, 1);
						lvup.transform.localPosition = Vector3.zero;
						Utility.ResetRenderOrder(lvup, 205, true);
						SkeletonAnimation lvAnimate = lvup.GetComponentInChildren<SkeletonAnimation>();

						if (lvAnimate != null)
						{
							lvAnimate.state.SetAnimation(0, "play", false);
							Destroy(lvup, 4.0f);
						}

						// Recover those crown
						foreach (UISprite crown in Crowns)
						{
							// Crowns are reset before a full reload without easy mode, which
							// clears battleObj and fetches the battle and node data again.
							crown.spriteName = "Crown_Off";
						}

						// Setup the data
						importGodData(godData);
					}
				}
				, (www, apiError) =>
				{
					Utility.hideHalfLoadingIndicator();
				});
			}
			// Fight battle
			else
			{
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_battle);
				enterBattle(battleObj);
			}
		}
	}

	void enterBattle(BattleObject battleObject)
	{
		// Check AP
		int needAP = battleObject.Meta.ApCost;
		// CheckAPBeforeBattle is added to this object once and reused; its callback checks AP
		// again, and the battle starts only when the player holds at least ApCost.
		CheckAPBeforeBattle isAPEnough = gameObject.AddMissingComponent<CheckAPBeforeBattle>();
		isAPEnough.CheckAP(needAP, ()=>{
			PlayerData player = MainGameController.RunningGame.playerInfo;
			if (player.APAmount >= needAP)
			{
				Hashtable hash = new Hashtable();
				hash.Add("god_id", godData.pet_id);

				// The battle is set to return to the god detail page with god_id passed along,
				// then the friend selection page is pushed.
				BattleManager.PrepareBattle(battleObject, RestorePageId.GodDetail, hash);
				FriendSelectionPage.PushPage(battleObject);
			}		
		});



	}



	#endregion

}
