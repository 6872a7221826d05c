/*
 * Adds cooperative multiplayer to the link-match battle over a Socket.IO connection. Start,
 * loadBattleData and createPlayerPets set up the host flag, the four-seat turn queue, the member
 * map and per-seat pet icons; OnbattleDataFinishedLoading builds the damage log and registers the
 * socket handlers. Each outgoing action is built by CreateBoardcastJson and sent by
 * Coop_Boardcast, which stamps a per-sender sequence number "i". OnBoardcast routes incoming
 * messages by "key": some are handled at once, the rest are parked in latest-only signal fields or
 * sorted wait lists that Update drains when the game state allows. The host drives turn order,
 * timers and kicks, clients follow its "playturn" messages, and Disconnect can hand the host role
 * to another member or fall back to single play.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using LitJson;
using SocketIO;
using GameEngine_Battle;
using GameEngine_Pet;
using SymeniaAPI.NGUI_Editor.Interaction;
/// <summary>
/// Coop layer over GameSystem_LinkMatch; most overrides act only when IsCoopBattle (or _isCoopMode
/// / IsGuildBoss) holds and otherwise defer to the base class.
/// </summary>
public class Coop_LinkMatch : GameSystem_LinkMatch {
	#region superMember
	/// <summary>
	/// Set after base.Start finishes; UpdateStart measures a non-host's wait for the first
	/// "playturn" from this value and moves it forward after each timeout so the check does not
	/// fire every frame.
	/// </summary>
	[HideInInspector]
	public float sceneEntryTime = 0;  // Time in scene (=0 while loading)

	/// <summary>
	/// Incremented before each send and written as "i", so this client's first message carries 1;
	/// receivers order and dedupe by that number through IsNewer and SortSignals.
	/// </summary>
	public int boardcastCount = 0;
	/// <summary>
	/// Filled in pairs by OnBoardcast with messages whose key matches no handler; NextBoardcast
	/// reads the "key" field back out of waitProcess.
	/// </summary>
	public List<string> waitProcessKeys = new List<string>(); // (signaling)
	/// <summary>
	/// Filled from "board" messages and kept sorted by "i"; TakeOver strips the entries sent by a
	/// kicked member.
	/// </summary>
	public List<JSONObject> waitBoard = new List<JSONObject>();	      // (signal) wait Board
	/// <summary>
	/// Drained one entry per frame by UpdateMessage while playing or selecting a skill.
	/// </summary>
	public List<JSONObject> waitDestroy = new List<JSONObject>();     // (signal) wait Destroy

	/// <summary>
	/// Filled from "sblock" messages, kept sorted by "i" and purged per sender like waitBoard.
	/// </summary>
	public List<JSONObject> waitSBlock = new List<JSONObject>();    // (signal) wait special blocks
	public List<JSONObject> waitProcess = new List<JSONObject>();   // (signals)
	/// <summary>
	/// Drained by UpdateMessage and WaitHostDoneAndNoticeImDone; OnReplaceBlock appends an entry
	/// back to the end when the board is not ready yet.
	/// </summary>
	public List<JSONObject> waitReplace = new List<JSONObject>();   // (signals) waitReplace
	/// <summary>
	/// One flag per seat, set when that seat's holder sends "clientDone"; the host's wait loop also
	/// marks its own seats and bot seats, and Coop_PlayTurn_MembersDoneProcess clears all four.
	/// </summary>
	public bool[] waitDone = new bool[4];     // (signal) wait done
	/// <summary>
	/// Serialized array of the last broadcast link, so an unchanged drag is not sent twice; cleared
	/// after a destroy so the next link is always sent.
	/// </summary>
	public string lastLink = string.Empty; // (signal) last blocks

	/// <summary>
	/// Latest-only slots: each holds the newest message of its key by "i", older arrivals are
	/// dropped, and UpdateStart or UpdateMessage applies it and sets it back to null.
	/// </summary>
	public JSONObject signalSelectEnemy = null;
	public JSONObject signalPlayTurn = null;
	public JSONObject signalTurnTimer = null;   // (signal)
	public JSONObject signalLinking = null;     // (signal)
	/// <summary>
	/// Set when the host's "hostDone" arrives; WaitHostDoneAndNoticeImDone waits on it and resets
	/// it after replying.
	/// </summary>
	public bool waitHostDone = false;   // (signal) wait all pets done

	/// <summary>
	/// Seconds left in the current turn; UpdateTimer counts it down only during the local player's
	/// or a bot's turn.
	/// </summary>
	public float coopTimer;
	/// <summary>
	/// Host-only deadline of coopTimer plus Config.coopOverWait; when it reaches zero during
	/// someone else's turn, KickTimeOver removes that player.
	/// </summary>
	public float coopHostTimer;
	/// <summary>
	/// Timeouts still allowed before the local player kicks itself; each timeout subtracts one, and
	/// Coop_DestroyBlocks refills it after a real move when Config.kickSelfIfContinue is set.
	/// </summary>
	public int coopOverChance;
	public UILabel coopTimeClock;
	public CoopNotice coopNotice;
	public UIWidget coopChat;
	/// <summary>
	/// True while an easter answer is awaited; OnAnsReborn clears it.
	/// </summary>
	public bool coopWaitEaster;
	/// <summary>
	/// Parsed from the host's "ansEaster" reply; decides whether AskEaster runs the revive.
	/// </summary>
	public bool coopShouldReborn;
	/// <summary>
	/// Easter messages that arrive before _gameEnd are held here until UpdateMessage can apply
	/// them.
	/// </summary>
	public JSONObject signalAskReborn;
	public JSONObject signalAnsReborn;
	/// <summary>
	/// User ids already removed from the battle; messages from them are ignored and Coop_Kick will
	/// not kick the same id twice.
	/// </summary>
	public List<string> coopKicked = new List<string>();

	#region Coop UI
	public UIWidget coopPetGourp;
	/// <summary>
	/// Index i of the holder and name arrays is the seat index used by coopQueue and
	/// battle.coopPets.
	/// </summary>
	public UIWidget[] coopPetsHolder = new UIWidget[4];
	public UILabel[] coopPetsName = new UILabel[4];
	/// <summary>
	/// Running move coroutine per holder, kept so ReorderPetsIcon can stop an unfinished slide
	/// before starting the next one.
	/// </summary>
	protected Coroutine[] coopPetsMover = new Coroutine[4];
	/// <summary>
	/// Current visual slot of each holder; ReorderPetsIcon rewrites it on each turn change.
	/// </summary>
	protected int[] coopPetsSeat = new int[4] { 0, 1, 2, 3 };
	/// <summary>
	/// Local X of each visual slot: slot 0 sits at 10 and slot 3 at 342.
	/// </summary>
	protected float[] coopPetsPosX = new float[4] { 10f, 166f, 254f, 342f };
	#endregion

	#region Animation Control
	private bool lostFocus = false;
	#endregion
	#endregion

	#region Controller
	/// <summary>
	/// Waits for base.Start, then for coop battles sets the host flag and marks the local user as
	/// entered with a non-null member value.
	/// </summary>
	protected override IEnumerator Start() {
		yield return StartCoroutine(base.Start());
		// Battle socket
		sceneEntryTime = Time.timeSinceLevelLoad;
		BattleObject battle = BattleManager.GetCurrentBattle();
		PlayerData me = MainGameController.RunningGame.playerInfo;
		if (battle.IsCoopBattle) {
			hostId = battle.coopHostId;
			isHost = hostId.Equals(me.UserID);
			shouldShareGameBoard = battle.IsCoopBattle;
			// A non-null value marks a member as heard from; CheckAllEntered requires every value
			// to be non-null.
			coopMembers[me.UserID] = new object();
			// The host opens the battle on seat 0 with its own turn and copies the bot flags for
			// seats 1–3; bots are marked entered at once because they never send messages.
			if (isHost) {
				// battle info
				coopNextPly = 0;
				coopNextUid = me.UserID;
				coopIsMyTurn = true;
				coopIsBot[coopNextPly] = false;
				for (int i = 1; i < 4; i++) {
					coopIsBot[i] = battle.coopBot[i];
					if (coopIsBot[i]) {
						var botID = battle.coopMembers[i];
						coopMembers[botID] = new object();
					}
				}
			}
			// Both the turn clock and the timeout allowance start from config values.
			coopTimer = Config.coopTimeLimit;
			coopOverChance = Config.kickSelfAfterNoAction;
			if (coopTimeClock != null) {
				coopTimeClock.text = Mathf.CeilToInt(coopTimer).ToString();
			}
			// Alive
			InvokeRepeating("Coop_Alive", 1f, 5f);
			coopNotice.gameObject.SetActive(true);
			coopChat.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// In coop the team is the whole party (coopGod plus every coopPets entry), and the turn queue
	/// is copied in seat order before base.loadBattleData runs.
	/// </summary>
	protected override void loadBattleData() {
		if (IsCoopBattle) {
			PlayerData me = MainGameController.RunningGame.playerInfo;
			BattleObject battle = BattleManager.GetCurrentBattle();
			hostId = battle.coopHostId;
			isHost = hostId.Equals(me.UserID);
			_myTeam = new PlayerBattleTeam();
			if (battle.coopGod != null) {
				_myTeam.GodList.Add(battle.coopGod);
			}
			foreach (PetSerializedData_v2 pet in battle.coopPets) {
				_myTeam.PetList.Add(pet);
			}
			// seats in turn order; members count as entered once they are heard from
			coopQueue.Clear();
			coopQueue.AddRange(battle.coopMembers);
			// Every member starts as not entered; OnBoardcast fills in a value when their first
			// message arrives.
			foreach (string id in battle.coopMembers) coopMembers[id] = null;
		}
		base.loadBattleData();
	}
	/// <summary>
	/// Coop branch: hides the normal pet grid, builds one pet panel and icon per seat, spreads the
	/// god bonuses over all pets, labels seats with player names and sums the team HP.
	/// </summary>
	protected override void createPlayerPets() {
		if (IsCoopBattle) {
			PlayerData me = MainGameController.RunningGame.playerInfo;
			BattleObject battle = BattleManager.GetCurrentBattle();
			modeCoop.SetupPetsPosition(4);
			// holder
			if (_PetHoldPlayers == null) {
				_PetHoldPlayers = new GameObject("Player Side", typeof(UIWidget));
				_PetHoldPlayers.layer = 27;
				_PetHoldPlayers.transform.SetParent(_PetHoldPanel.transform);
				_PetHoldPlayers.transform.localPosition = Vector3.zero;
				_PetHoldPlayers.transform.localRotation = Quaternion.identity;
				_PetHoldPlayers.transform.localScale = Vector3.one;
			}
			// disable default pet grid
			_playerPetsGrid.gameObject.SetActive(false);
			coopPetGourp.gameObject.SetActive(true);
			// create player pet sprite
			var shader = Shader.Find("Unlit/Transparent Colored Additive");
			// Seat 0's pet stands in for any empty seat below.
			var serialID = battle.coopPets[0].SerialId;
			var petCount = 0;
			for (int i = 0; i < 4; i++) {
				if (battle.coopPets[i] != null) {
					petCount++;
				}
			}
			#region God Buff
			// Each enabled god stat is scaled by godInTeamPercent before being added to every pet;
			// e.g. a god hpMax of 1000 with percent 0.1 adds 100 HP per pet.
			float addGodHp = 0f;
			float addGodAtk = 0f;
			float addGodRhp = 0f;
			if (_godPet != null) {
				var godPetAbility = _godPet.Ability;
				if (Config.godHPInTeam) { addGodHp += godPetAbility.hpMax; }
				if (Config.godATKInTeam) { addGodAtk += godPetAbility.atk; }
				if (Config.godRecoverInTeam) { addGodRhp += godPetAbility.rhp; }
				float percent = Config.godInTeamPercent;
				addGodHp *= percent;
				addGodAtk *= percent;
				addGodRhp *= percent;
			}
			#endregion
			// create pet sprite
			for (int tag = 0; tag < 4; tag++) {
				var petData = battle.coopPets[tag];
				#region from teammates icon
				// Empty seat: it inherits seat 0's owner and seat 0's pet serial and gets only an
				// icon, no pet panel, so that seat plays with seat 0's pet.
				if (petData == null) {
					coopQueue[tag] = coopQueue[0];
					coopOwnedPet.Add(serialID);
					CreateCoopIcon(shader, battle.coopPets[0], tag);
					continue;
				} else if (coopQueue[tag] == me.UserID) {
					coopOwnedPet.Add(petData.SerialId);
				}
				#endregion
				// The for variable is shared across iterations, so the callback captures this
				// per-iteration copy instead.
				var index = tag;
				createPetPanelObject(petData, true, (value) => {
					PetPanel panel = value;
					panel.transform.parent = _PetHoldPlayers.transform;
					Vector3 pos = Mode.GetPlayerPosition(index);
					panel.setStandByPostion(pos);

					Pet pp = panel._petObject.GetComponent<Pet>();
					pp.core = this;
					pp.transform.localScale = petScale;
					pp._tag = index;
					pp.setIsEnemy(false);
					_playerPets.Add(pp);
					// add kizuna
					if (pp.kizunaOpen && battle.coopKizuna.ContainsKey(petData.SerialId)) {
						pp.kizuna.Clear();
						pp.kizuna.AddRange(KizunaManager.GetActive(
							petData.pet_id,
							battle.coopKizuna[petData.SerialId]));
						foreach (var item in pp.kizuna) {
							if (item != null && item.affect != null) {
								item.affect.AffectTo(pp, item.value);
							}
						}
					}
					// God buff
					BattleAbility gdab = pp.GodAbility;
					BattleAbility gdar = pp.GodAbility;
					gdab.hp = gdar.hpMax += addGodHp;
					pp.GodAbility.atk += addGodAtk;
					pp.GodAbility.rhp += addGodRhp;
					#region icon
					// The collider is sized to the pet sprite so the long-press trigger covers the
					// whole pet.
					BoxCollider box = panel._petObject.AddComponent<BoxCollider>();
					box.size = new Vector3(pp.GetComponent<UISprite>().width, pp.GetComponent<UISprite>().height, 0f);      // 设定碰撞盒大小
					SymeniaEventTrigger trigger = panel._petObject.AddComponent<SymeniaEventTrigger>();
					EventDelegate onLongPressed = new EventDelegate(this, "onPetLongpressed");
					onLongPressed.parameters[0] = new EventDelegate.Parameter(pp);
					trigger.onLongPress.Add(onLongPressed);
					pp.battleIcon = CreateCoopIcon(shader, petData, index);
					#endregion
				});
			}
			#region update pet name
			// Names follow the order the coopNames keys enumerate: two players alternate A,B,A,B;
			// three give A,B,C,A; four map one-to-one. Other counts leave the labels untouched.
			var keys = new List<string>(_currentBattle.coopNames.Keys);
			if (keys.Count == 2) {
				coopPetsName[0].text = _currentBattle.coopNames[keys[0]];
				coopPetsName[1].text = _currentBattle.coopNames[keys[1]];
				coopPetsName[2].text = _currentBattle.coopNames[keys[0]];
				coopPetsName[3].text = _currentBattle.coopNames[keys[1]];
			} else if (keys.Count == 3) {
				coopPetsName[0].text = _currentBattle.coopNames[keys[0]];
				coopPetsName[1].text = _currentBattle.coopNames[keys[1]];
				coopPetsName[2].text = _currentBattle.coopNames[keys[2]];
				coopPetsName[3].text = _currentBattle.coopNames[keys[0]];
			} else if (keys.Count == 4) {
				coopPetsName[0].text = _currentBattle.coopNames[keys[0]];
				coopPetsName[1].text = _currentBattle.coopNames[keys[1]];
				coopPetsName[2].text = _currentBattle.coopNames[keys[2]];
				coopPetsName[3].text = _currentBattle.coopNames[keys[3]];
			}
			#endregion
			CheckPassiveSkills(true);
			#region Set player hp
			// Player HP is the sum of every team pet's max HP after passives; pets of 1200, 800
			// and 1000 give a bar of 3000/3000.
			float hp = 0;
			foreach (var pet in GetPlayerTeam(true)) {
				float maxHP = pet.GetMaxHP(true);
				pet.setHP(maxHP);
				hp += maxHP;
			}
			Mode.PlayerHP = (SecretInt)Mathf.FloorToInt(hp);
			if (currentMode.ui.playerHpBar != null) {
				currentMode.ui.playerHpBar.Set(Mathf.FloorToInt(hp), Mathf.FloorToInt(hp));
			}
			#endregion
			if (Config.battlePetMoveIn) {
				// This position will move back @ PetGridMoveIn
				_PetHoldPlayers.transform.localPosition = new Vector3(-400f, 0f, 0f);
			}
		} else {
			base.createPlayerPets();
		}
	}

	/// <summary>
	/// Creates one 85×85 battle icon under the seat's holder, wires its click handlers and anchors
	/// the seat's name label to it.
	/// </summary>
	private PetIconController_v2 CreateCoopIcon(Shader shader, PetSerializedData_v2 petData, int index) {
		// pet icon
		GameObject obj = Instantiate(_petIconPrefab);
		obj.name = petData.pet_id;
		obj.transform.parent = coopPetsHolder[index].transform;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;
		obj.GetComponent<UIWidget>().width = 85;
		obj.GetComponent<BoxCollider>().size = new Vector3(85, 85, 0f);
		var cc = obj.GetComponent<PetIconController_v2>();
		cc._iconClicked = onPetIconClicked;
		cc.longPressed = onPetIconLongpressed;
		cc.setupIcon(petData, PetIconController_v2.Mode.BattleIcon, false, true);
		NGUITools.AddMissingComponent<SkillReadyLightControl>(coopPetGourp.gameObject).Add(cc._petSkillReadyMask);
		cc.Tag = index;
		cc.SetAttackChargeValue(0, false);
		cc.rarity.gameObject.SetActive(false);  // rarity
		// Only the first icon built for a serial is registered in _petIconControllers; later
		// duplicates, such as empty seats showing seat 0's pet, hide their ready mask and cooldown
		// display.
		if (_petIconControllers.ContainsKey(petData.SerialId)) {
			cc._petSkillReadyMask.gameObject.SetActive(false);
			cc.skillCdGroup.SetActive(false);
		} else {
			_petIconControllers[petData.SerialId] = cc;
		}
		// Name
		UILabel lb = coopPetsName[index];
		// The label spans the icon's width and sits in a strip from 1 to 19 units above the icon's
		// top edge.
		lb.leftAnchor.target = lb.rightAnchor.target =
			lb.bottomAnchor.target = lb.topAnchor.target = obj.transform;
		lb.leftAnchor.Set(0f, 0f);
		lb.rightAnchor.Set(1f, 0f);
		lb.bottomAnchor.Set(1f, -1f);
		lb.topAnchor.Set(1f, 19f);
		lb.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
		#region Buff Sheild Shader
		if (shader != null) {
			cc._petSkillReadyMask.shader = shader;
		}
		cc._petSkillReadyMask.GetComponent<UITweener>().enabled = false;
		#endregion
		return cc;
	}

	#region battleData_LINK override
	/// <summary>
	/// For coop and guild-boss battles, builds one array per wave with a zeroed damage/heal record
	/// per enemy, then opens the socket handlers.
	/// </summary>
	protected override void OnbattleDataFinishedLoading() {
		base.OnbattleDataFinishedLoading();
		if (_isCoopMode || IsGuildBoss) {
			_damageLogProtectionData = JSON.Parse("[]");
			// sendRoundEndLogData reads these arrays by wave - 1, so the order must match _waves.
			for (int w = 0; w < _waves.Count; w++) {
				BattleWave wave = _waves[w];
				SimpleJSON.JSONNode arr = JSON.Parse("[]");
				for (int e = 0; e < wave.Enemies.Count; e++) {
					SimpleJSON.JSONNode eDat = JSON.Parse("{}");
					eDat.Add("pet_id", new JSONData(wave.Enemies[e].pet_id));
					eDat.Add("damage", new JSONData(0));
					eDat.Add("heal", new JSONData(0));
					eDat.Add("totalDamage", new JSONData(0));
					eDat.Add("totalHeal", new JSONData(0));
					arr.Add(eDat);
				}
				_damageLogProtectionData.Add(arr);
			}
			initSocket();
		}
	}

	public override void OnFinishedWorking() {
		base.OnFinishedWorking();
		// The turn notice is shown automatically only for the first wave.
		if (IsCoopBattle && Mode.wave <= 1) {
			ShowNotice();
		}
	}

	/// <summary>
	/// After every accepted state change the "waiting for someone" blocker is refreshed.
	/// </summary>
	internal override bool changeGameState(GameState state) {
		if (base.changeGameState(state)) {
			if (IsCoopBattle) {
				WaitSomeone();
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// The blocker is shown while any member is in coopNotAvail, except during the local player's
	/// own playing turn so it can still move.
	/// </summary>
	private void WaitSomeone() {
		if (IsCoopBattle) {
			bool isAnybody = coopNotAvail.Count > 0;
			if (_gameState == GameState.GAME_PLAYING && coopIsMyTurn) {
				isAnybody = false;
			}
			autoBattleBlocker.gameObject.SetActive(isAnybody);
			autoBattleLabel.gameObject.SetActive(isAnybody);
		}
	}

	/// <summary>
	/// Host or guild boss sends per-enemy damage and heal for the wave just played.
	/// waitRoundEndPassToServer stays set until OnBattleRoundEndResponse arrives, and is cleared at
	/// once when there is no logLastRound snapshot.
	/// </summary>
	protected override void sendRoundEndLogData() {
		if (_isCoopMode || IsGuildBoss) {
			waitRoundEndPassToServer = hasSocket;
			if (hasSocket) {
				if (isHost || IsGuildBoss) {
					if (logLastRound != null) {
						int wv = (int)Mode.wave;
						long lvDmg = 0;
						var dat = _damageLogProtectionData[wv - 1];
						var arr = JSON.Parse("[]");
						// Each record's per-wave values are sent, folded into the totals and
						// zeroed; e.g. damage 500 with totalDamage 1200 sends 500, leaves total
						// 1700 and damage 0.
						for (int e = 0; e < dat.Count; e++) {
							var dt = dat[e];
							var ed = JSON.Parse("{}");
							int ldmg = dt["damage"].AsInt;
							int lhel = dt["heal"].AsInt;
							lvDmg += ldmg;
							ed.Add("pet_id", new JSONData(dt["pet_id"].Value));
							ed.Add("damage", new JSONData(ldmg));
							ed.Add("heal", new JSONData(lhel));
							arr.Add(ed);
							dt["totalDamage"] = new JSONData(ldmg + dt["totalDamage"].AsInt);
							dt["totalHeal"] = new JSONData(lhel + dt["totalHeal"].AsInt);
							dt["damage"] = new JSONData(0);
							dt["heal"] = new JSONData(0);
						}
						var battleTalk = JSON.Parse("{}");
						battleTalk.Add("battle_log_id", BattleManager.GetCurrentBattle().Meta.BattleLogId);
						battleTalk.Add("oldwaves", logLastRound);
						battleTalk.Add("wave", arr);
						battleTalk.Add("wave_id", new JSONData(wv - 1));
						GlobalSocket.Socket.Emit("battle_round_end", battleTalk);
						if (IsGuildBoss) {
							modeGuildBoss.missionMarker.totalDamage += lvDmg;
							modeGuildBoss.missionMarker.CheckComplete();
						}
					} else {
						waitRoundEndPassToServer = false;
					}
				}
			}
		}
	}
	/// <summary>
	/// Enemy stat snapshot taken in StepPlayRound and sent as "oldwaves"; while null no round log
	/// is sent.
	/// </summary>
	public JSONArray logLastRound = null;
	protected override void StepPlayRound() {
		base.StepPlayRound();
		if (IsCoopBattle || IsGuildBoss) {
			logLastRound = new JSONArray();
			foreach (var pp in _enemyPets) {
				if (pp != null) {
					var ppl = JSON.Parse("{}");
					ppl["pet_id"] = pp.PetData.pet_id;
					ppl["level"] = pp.PetData.currentLv.ToString();
					ppl["full_hp"] = ((int)pp.Ability.hpMax).ToString();
					ppl["current_hp"] = ((int)pp.Ability.hp).ToString();
					ppl["current_atk"] = ((int)pp.Ability.atk).ToString();
					ppl["current_rhp"] = ((int)pp.Ability.rhp).ToString();
					ppl["cd"] = pp.GetSkillCD().ToString();
					ppl["isboss"] = pp.PetData.IsBoss.ToString();
					logLastRound.Add(ppl);
				}
			}
		}
	}

	/// <summary>
	/// The host picks the next seat from the round count: with 4 seats and roundTotal 6, (6 - 1) %
	/// 4 gives seat 1.
	/// </summary>
	public override void Coop_NextMember() {
		PlayerData me = MainGameController.RunningGame.playerInfo;
		if (isHost) {
			coopNextPly = (int)Mode.roundTotal - 1;
			coopNextPly %= coopQueue.Count;
			coopNextUid = coopQueue[coopNextPly];
			coopIsMyTurn = coopNextUid.Equals(me.UserID);
			coopIsBotTurn = coopIsBot[coopNextPly];
			// A bot seat counts as the host's own turn because the host plays it.
			if (coopIsBotTurn) {
				coopIsMyTurn = true;
			}
			// Each bot skill flag is true with a 60% chance.
			for (int i = 0; i < 4; i++) {
				coopBotSkill[i] = UnityEngine.Random.value.CompareTo(0.6f) < 0;
			}

			Coop_ResetTimer();
			ReorderPetsIcon();
			ShowNotice();
		} else if (coopRound <= (int)Mode.round) {
			coopIsMyTurn = false;
			coopIsBotTurn = false;
		} else {
			coopIsMyTurn = coopNextUid.Equals(me.UserID);
			coopIsBotTurn = false;
			coopTimer = Config.coopTimeLimit;
		}
	}

	/// <summary>
	/// Shows "your turn" (and highlights blocks 2.5 s later) for a human local turn; otherwise
	/// counts the seats from the next player up to the local user.
	/// </summary>
	private void ShowNotice() {
		if (coopIsMyTurn && !coopIsBot[coopNextPly]) {
			coopNotice.ShowMyTurn();
			Invoke("displayAvailableBlocks", 2.5f);
		} else {
			var me = MainGameController.RunningGame.playerInfo;
			var mine = 0;
			// E.g. queue [A,B,C,D], next seat 1, local user D: B and C come first, so mine is 2.
			// If the local user is not in the queue, mine equals the queue length.
			for (int i = 0; i < coopQueue.Count; i++) {
				var someone = coopQueue[(coopNextPly + i) % coopQueue.Count];
				if (someone.Equals(me.UserID)) { break; }
				mine++;
			}
			coopNotice.ShowMemberTurn(mine);
		}
	}

	/// <summary>
	/// The host's deadline always trails the player's clock by Config.coopOverWait.
	/// </summary>
	public override void Coop_ResetTimer() {
		base.Coop_ResetTimer();
		coopTimer = Config.coopTimeLimit;
		coopHostTimer = coopTimer + Config.coopOverWait;
	}

	/// <summary>
	/// The text pops left of the pet by half its sprite width, 10% of its height above and one unit
	/// in front.
	/// </summary>
	public void damageOnPetFromOthers(int damage, Pet pet, string nickname,
		Spine.Event hitEvent = null,
		int fromBlockTypeInt = 0, bool isCritical = false) {
		Vector3 position = new Vector3(
			pet._standbyPosition.x - pet.gameObject.GetComponent<UISprite>().width * 0.5f,
			pet._standbyPosition.y + pet.gameObject.GetComponent<UISprite>().height * 0.1f,
			pet._standbyPosition.z - 1f);
		string text = string.Format(Localization.Get("inflictDamagePoint"), nickname, damage);
		displayMiniDamage(text, position);
	}

	public void healOnPetFromOthers(int healingPoint, Pet pet) {
		Vector3 position = new Vector3(
			pet._standbyPosition.x - pet.gameObject.GetComponent<UISprite>().width * 0.5f,
			pet._standbyPosition.y + pet.gameObject.GetComponent<UISprite>().height * 0.1f,
			pet._standbyPosition.z - 1f);
		string text = string.Format(Localization.Get("healHP"), pet.PetData.Name, healingPoint);
		displayMiniDamage(text, position);
	}

	/// <summary>
	/// Loads and instantiates the label prefab on each call, parents it to _panel and pops the text
	/// from the given point.
	/// </summary>
	public void displayMiniDamage(string value, Vector3 fromPos) {
		GameObject gameObject = (GameObject)Instantiate(Resources.Load("Prefabs/PuzzleGame/UI/NGUI Pro/CoopDamageLabel"));
		gameObject.transform.parent = _panel.transform;
		gameObject.GetComponent<UILabel>().fontSize = 25;
		(gameObject.AddMissingComponent<DamageLabel>()).Pop(value, _panel, fromPos);
	}

	protected void reorderPlayers() {
	}

	/// <summary>
	/// Out-of-range indices are clamped; e.g. 7 becomes 3 before the seat table lookup.
	/// </summary>
	protected override int GetPetsSeat(int idx) {
		if (IsCoopBattle) {
			if (coopPetsSeat != null && coopPetsSeat.Length > 0) {
				idx = Mathf.Clamp(idx, 0, coopPetsSeat.Length - 1);
				return coopPetsSeat[idx];
			}
		}
		return base.GetPetsSeat(idx);
	}
	#endregion
	#endregion

	#region SocketIO
	/// <summary>
	/// Registers the response handlers on the shared GlobalSocket; joins at once only when a
	/// "SocketIO" object already existed, otherwise joining waits for OnAuthResponse after
	/// registration.
	/// </summary>
	void initSocket() {
		Utility.Log("initSocket");
		// 创建背景Socket
		GameObject go_socket = GameObject.Find("SocketIO");
		bool hasSocketObject = false;
		if (go_socket == null) {
			go_socket = new GameObject("SocketIO");
			hasSocketObject = false;
		} else {
			hasSocketObject = true;
		}
		SocketIOComponent _socket_c = GlobalSocket.Socket;
		_socket_c.On("register_response", OnAuthResponse);
		_socket_c.On("battle_round_end_response", OnBattleRoundEndResponse);
		_socket_c.On("battle_end_response", OnBattleEndResponse);
		_socket_c.On("user_leave_battle", OnPlayerQuited);
		_socket_c.On("test_socket_response", OnBoardcast);
		if (hasSocketObject) {
			JoinBattle();
		}
		hasSocket = true;
	}
	/// <summary>
	/// The "d" field is the SHA-1 of "id#token#time", sent with that time in "t" and the user id
	/// and name.
	/// </summary>
	public void Register() {
		Utility.Log("Register");
		PlayerData dat = MainGameController.RunningGame.playerInfo;
		long ut = Utility.CurrentUnixTime(false, true);
		string nk = Utility.sha1Hashed(dat.UserID + '#' + dat.UserToken + '#' + ut);
		var nudt = JSON.Parse("{}");
		nudt.Add("n", dat.PlayerName);
		nudt.Add("u", dat.UserID);
		nudt.Add("d", nk);
		nudt.Add("t", ut.ToString());
		Utility.Log("nudt: " + dat.UserID);
		GlobalSocket.Socket.Emit("register", nudt);    // "觸發SocketIO端register事件"
	}

	/// <summary>
	/// Joins with the first pet of the player's normal team and the current battle's log and coop
	/// ids.
	/// </summary>
	public void JoinBattle() {
		var data = JSON.Parse("{}");

		PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
		data.Add("pet_id", playerInfo.battleTeams[playerInfo.localSetting.NormalTeamID].PetList[0].pet_id);
		data.Add("battle_log_id", BattleManager.GetCurrentBattle().Meta.BattleLogId);
		data.Add("battle_coop_id", BattleManager.GetCurrentBattle().Meta.BattleCoopId);

		GlobalSocket.Socket.Emit("join_battle", data);
	}

	public void TestOpen(SocketIOEvent e) {
		Utility.Log("[SocketIO] Open received: " + e.name + " " + e.data);
		Register();
	}
	public void TestError(SocketIOEvent e) {
		Utility.Log("[SocketIO] Error received: " + e.name + " " + e.data);
		_socket.Close();
	}
	public void TestClose(SocketIOEvent e) {
		Utility.Log("[SocketIO] Close received: " + e.name + " " + e.data);
	}
	/// <summary>
	/// Joins the battle only when the register response reports success.
	/// </summary>
	public void OnAuthResponse(SocketIOEvent e) {
		Utility.Log("[SocketIO] OnAuthSuccess received: " + e.name + " " + e.data);
		if (isSucceedResponse(e.data)) {		// "isSucceedResponse为自定义的返回值status检查方法"
												// 用户授权成功，发送JoinBattle事件给服务器
			JoinBattle();
		}
	}
	public void OnBattleRoundEndResponse(SocketIOEvent e) {
		Utility.Log("[SocketIO] OnBattleRoundEndResponse received: " + e.name + " " + e.data);
		Utility.hideHalfLoadingIndicator();
		waitRoundEndPassToServer = false;
	}
	public void OnBattleEndResponse(SocketIOEvent e) {
		Utility.hideHalfLoadingIndicator();
		Utility.Log("[SocketIO] OnBattleEndResponse received: " + e.name + " " + e.data);
		waitBattleEndPassToServer = false;
	}
	/// <summary>
	/// Ignored after the game ends. If the host or the local user left, Disconnect takes over;
	/// otherwise only the host acts, giving the leaver's seats to itself and rechecking whether
	/// everyone is in.
	/// </summary>
	public void OnPlayerQuited(SocketIOEvent e) {
		if (!_gameEnd) {
			// Response: {"user_id":"string","nickname":"string"}
			string me = MainGameController.RunningGame.playerInfo.UserID;
			string bye = (e.data["user_id"] != null) ? e.data["user_id"].str : string.Empty;
			string nam = (e.data["nickname"] != null) ? e.data["nickname"].str : string.Empty;
			if (bye == hostId || bye == me) {
				Disconnect(bye == me, bye == hostId);
			} else if (isHost) {
				// host take over
				Coop_Kick(bye, me);
				// Check kick and replace
				CheckAllEntered();
			}
		}
	}
	/// <summary>
	/// Both overloads read the response's "success" field as a boolean.
	/// </summary>
	private bool isSucceedResponse(JSONNode responseNode) { return responseNode["success"].AsBool; }
	private bool isSucceedResponse(JSONObject responseObject) { return responseObject["success"].b; }
	#endregion

	#region Update
	protected override void battleEnd(System.Action<JSONNode> callback) {
		base.battleEnd(callback);
		CancelInvoke("Coop_Alive");
	}

	/// <summary>
	/// Coop only: a lost socket is handled first and ends the frame; until the battle starts and
	/// everyone is in, only start logic runs, and message draining begins afterwards. Timers and
	/// availability run every frame.
	/// </summary>
	public override void Update() {
		base.Update();
		if (!IsCoopBattle) {
			return;
		}
		if (hasSocket && IsSocketDisconnected) {
			Disconnect();
			return;
		}
		if (!isBattleStarted || !coopAllEntered) {
			UpdateStart();
		} else if (hasSocket) {
			UpdateMessage();
		}
		UpdateTimer();
		UpdateNotAvail();
	}

	/// <summary>
	/// A non-host starts the battle as soon as the first "playturn" arrives; if none comes within
	/// Config.coopStartWait seconds, it treats the host as gone.
	/// </summary>
	void UpdateStart() {
		if (!isHost) {
			if (signalPlayTurn != null) {
				OnPlayTurn(signalPlayTurn);
				signalPlayTurn = null;
				StartCoroutine(StartBattle(0.0f));
			} else if (!showAlertDisconnect) {
				if ((Time.timeSinceLevelLoad - sceneEntryTime).CompareTo(Config.coopStartWait) >= 0) {
					Disconnect(false, true);
					sceneEntryTime = Time.timeSinceLevelLoad;
				}
			}
		}
	}

	/// <summary>
	/// The host kicks any member unavailable for at least Config.coopWaitMember seconds by Unix
	/// time; lost focus at 100 with a limit of 30 kicks at 130, giving the seats to the host.
	/// </summary>
	private void UpdateNotAvail() {
		if (coopNotAvail.Count > 0) {
			if (isHost) {
				var keys = new List<string>(coopNotAvail.Keys);
				foreach (var key in keys) {
					var t1 = coopNotAvail[key];
					var t2 = Utility.CurrentUnixTime(false, true) - t1;
					if (t2 >= Config.coopWaitMember) {
						// Kick!
						if (!coopKicked.Contains(key)) {
							Coop_Kick(key, hostId);
						}
					}
				}
			} else if (coopNotAvail.ContainsKey(hostId)) {
				var t1 = coopNotAvail[hostId];
				var t2 = Utility.CurrentUnixTime(false, true) - t1;
				if (t2 >= Config.coopWaitHost && Config.coopTakeOverHost) {
				}
			}
		}
	}

	/// <summary>
	/// Counts only in the four interactive states and only when Config.coopTimeCouting is on.
	/// </summary>
	void UpdateTimer() {
		if (_gameState == GameState.GAME_PLAYING ||
			_gameState == GameState.GAME_SELECTING_SKILL ||
			_gameState == GameState.GAME_SWAP_BLOCK ||
			_gameState == GameState.GAME_SELECT_BLOCK) {
			if (Config.coopTimeCouting) {
				if (coopIsMyTurn || coopIsBotTurn) {
					if (!isKickedMe) {
						coopTimer -= Time.deltaTime;
						var remSec = Mathf.CeilToInt(coopTimer);
						var oldSec = 0;
						// The previous second is read back from the clock label, so Coop_Timer
						// broadcasts only when the whole-second value changes; coopTimeClock must
						// be set here.
						int.TryParse(coopTimeClock.text, out oldSec);
						if (oldSec != remSec) {
							Coop_Timer(remSec);
						}
						coopTimeClock.text = remSec.ToString();
						// A timeout during a swap ends the swap with zero remaining. Any other
						// timeout costs one chance: with coopOverChance 3, the third timeout
						// without a real move kicks the local player.
						if (remSec <= 0) { // TimeOver!
							if (_gameState == GameState.GAME_SWAP_BLOCK) {
								Coop_SkillSwap(0);
								EndSwapBlock();
								Coop_ResetTimer();
							} else {
								coopIsNoMove = true;
								if ((coopOverChance -= 1) <= 0) {
									coopKicked.Add(MainGameController.RunningGame.playerInfo.UserID);
									// Force quit
									KickMe();
								} else {
									CoopTimeOver();
								}
							}
						}
					}
				}
				// The host also times other players' turns and removes whoever outlasts the grace
				// deadline.
				if (isHost && !coopIsMyTurn) { // host cutting
					coopHostTimer -= Time.deltaTime;
					if (coopHostTimer.CompareTo(0) <= 0) { // TimeAmountOver!
						KickTimeOver();
					}
				}
			}
		}
	}

	/// <summary>
	/// Applies at most one latest-only signal of each kind per frame; linking and enemy selection
	/// wait for GAME_PLAYING so they do not disturb other states.
	/// </summary>
	void UpdateMessage() {
		if (_gameEnd) {
			// easter
			if (signalAskReborn != null) {
				OnAskReborn(signalAskReborn);
				signalAskReborn = null;
			}
			if (signalAnsReborn != null) {
				OnAnsReborn(signalAnsReborn);
				signalAnsReborn = null;
			}
		}
		// signal first
		if (signalPlayTurn != null) {
			OnPlayTurn(signalPlayTurn);
			signalPlayTurn = null;
		}
		if (signalTurnTimer != null) {
			OnTurnTimer(signalTurnTimer);
			signalTurnTimer = null;
		}
		if (_gameState == GameState.GAME_PLAYING &&
			signalLinking != null) {
			OnLinking(signalLinking);
			signalLinking = null;
		}
		if (_gameState == GameState.GAME_PLAYING &&
			signalSelectEnemy != null) {
			OnSelectEnemy(signalSelectEnemy);
			signalSelectEnemy = null;
		}
		if (_gameState == GameState.GAME_PLAYING ||
			_gameState == GameState.GAME_SWAP_BLOCK) {
			// Only the entries present at the start are processed, so ones OnReplaceBlock puts
			// back wait for a later frame instead of looping forever.
			int pendingReplace = waitReplace.Count;
			while (pendingReplace-- > 0 && waitReplace.Count > 0) {
				var obj = waitReplace[0];
				OnReplaceBlock(obj);
				waitReplace.RemoveAt(0);
			}
		}
		if (_gameState == GameState.GAME_PLAYING ||
			_gameState == GameState.GAME_SELECTING_SKILL) {
			// One destroy per frame while playing or selecting a skill, in "i" order.
			if (waitDestroy.Count > 0) {
				var obj = waitDestroy[0];
				OnDestroyBlocks(obj);
				waitDestroy.RemoveAt(0);
			}
		}
	}

	/// <summary>
	/// Broadcasts each focus change with server caching; receivers record a focus loss in
	/// coopNotAvail through OnAppFocus.
	/// </summary>
	void OnApplicationFocus(bool focus) {
		string me = MainGameController.RunningGame.playerInfo.UserID;
		var node = CreateBoardcastJson(false);
		node["key"] = "AppFocus";
		node["who"] = me;
		node["focus"] = new JSONData(focus);
		Coop_Boardcast("test_socket", node, true);
		lostFocus = focus;
	}

	/// <summary>
	/// Setting the deadline to infinity makes it fire once until the next timer reset; the late
	/// player's seats go to the host and the turn is ended as a timeout.
	/// </summary>
	void KickTimeOver() {
		coopHostTimer = float.PositiveInfinity;
		string me = MainGameController.RunningGame.playerInfo.UserID;

		if (!coopKicked.Contains(coopNextUid)) {
			Coop_Kick(coopNextUid, me);
			CoopTimeOver();
		}
	}

	/// <summary>
	/// Ends the turn by releasing the current selection, destroying the selected blocks and
	/// restoring the full clock.
	/// </summary>
	void CoopTimeOver() {
		coopTimer = 0;
		PopAll();
		DestroySelectedBlocks();
		coopTimer = Config.coopTimeLimit; ;
	}

	/// <summary>
	/// Picks the first other member as takeover, requests the kick, shows an alert that ends the
	/// game when closed and closes the local socket.
	/// </summary>
	void KickMe() {
		isKickedMe = true;
		PopAll();
		string me = MainGameController.RunningGame.playerInfo.UserID;
		string ta = string.Empty;
		foreach (var someone in coopMembers.Keys) {
			if (!someone.Equals(me)) {
				ta = someone;
				break;
			}
		}
		Coop_Kick(me, ta);
		showMsgBox = Utility.ShowAlertMessageBox(string.Empty, "限時內沒有操作，強制退出房間。", string.Empty, () => {
			StartCoroutine(GameOver("TimeOver Kicked", false));
		}, NGUIText.Alignment.Center);
		showMsgBox.TouchBlocker(true);
		if (_socket != null) { _socket.Close(); UnityEngine.Object.Destroy(_socket); }
	}

	/// <summary>
	/// Returns the "key" of the waitProcess entry at idx, or an empty string when there is none.
	/// </summary>
	string NextBoardcast(int idx = 0) {
		string key = string.Empty;
		if (waitProcess.Count > idx) {
			waitProcess[idx].GetField(ref key, "key");
		}
		return key;
	}
	#endregion

	#region Socket Boardcast [OK]
	/// <summary>
	/// Entry point for every broadcast. The payload sits under response.test when the message has a
	/// "success" field. Any message from a member clears their not-available flag before filtering.
	/// </summary>
	public void OnBoardcast(SocketIOEvent e) {
		if (!_socket.IsConnected) { return; }
		JSONObject test = e.data["success"];
		JSONObject data = (test != null) ? e.data["response"]["test"] : e.data;
		JSONNode node = JSON.Parse(data.ToString());
		BattleObject battle = BattleManager.GetCurrentBattle();
		PlayerData me = MainGameController.RunningGame.playerInfo;
		string key = node["key"].Value;
		string who = node["u"].Value;
		if (coopNotAvail.ContainsKey(who)) {
			coopNotAvail.Remove(who);
			WaitSomeone();
		}
		// Empty keys, kicked senders, a kicked local user and chat messages stop processing here.
		if (string.IsNullOrEmpty(key)) { return; }
		if (coopKicked.Contains(who)) { return; }
		if (coopKicked.Contains(me.UserID)) { return; }
		if (key.Equals("chat")) {
			return;
		}
		// add joined member
		if (coopMembers.ContainsKey(who) && coopMembers[who] == null) {
			coopMembers[who] = new object();
		}
		// Until everyone is in, each message lets the host recheck and start the first turn.
		if (!coopAllEntered) {
			CheckAllEntered();
		}
		if (key.Equals("AppFocus")) {
			OnAppFocus(data);
		}
		// easter
		if (key.Equals("askEaster")) {
			if (_gameEnd) {
				OnAskReborn(data);
			} else if (signalAskReborn == null || IsNewer(data, signalAskReborn)) {
				signalAskReborn = data;
			}
		} else if (key.Equals("ansEaster")) {
			if (_gameEnd) {
				OnAnsReborn(data);
			} else if (signalAnsReborn == null || IsNewer(data, signalAnsReborn)) {
				signalAnsReborn = data;
			}
		}
		// kick
		if (key.Equals("alive")) { return; }
		if (key.Equals("kick")) { OnKick(data); }
		if (key.Equals("LogSent")) { signalLogSent = data; }
		if (key.Equals("EndSent")) { signalEndSent = data; }
		// After the game ends, board and turn messages are ignored.
		if (_gameEnd) { return; }
		// randomTalbe
		if (key.Equals("randTable")) {
			var table = data.GetString("r");
			byte[] bt = Convert.FromBase64String(table);
			_arcR.source = System.Text.Encoding.ASCII.GetString(bt);
			_arcR.base64 = table;
			_arcR.RenewTable(bt);
			coopReceiveRandom = true;
		} else if (key.Equals("hostDone")) {
			waitHostDone = true;
		} else if (key.Equals("clientDone")) {
			// A member can hold several seats after takeovers, so every seat held by the sender is
			// marked done.
			for (int i = 0; i < coopQueue.Count; i++) {
				if (coopQueue[i] == who) {
					waitDone[i] = true;
				}
			}
		} else if (!who.Equals(me.UserID)) {
			// Host notice ActEvent
			if (key.Equals("selectEnemy")) {
				if (signalSelectEnemy == null || IsNewer(data, signalSelectEnemy)) {
					signalSelectEnemy = data;
				}
			} else if (key.Equals("playturn")) {
				if (signalPlayTurn == null || IsNewer(data, signalPlayTurn)) {
					signalPlayTurn = data;
				}
			} else if (key.Equals("turntimer")) {
				if (signalTurnTimer == null || IsNewer(data, signalTurnTimer)) {
					signalTurnTimer = data;
				}
			} else if (key.Equals("linking")) {
				if (signalLinking == null ||
					IsNewer(data, signalLinking)) {
					signalLinking = data;
				}
			// boards: replaceBlocks
			} else if (key.Equals("skillswap")) {
				OnSkillSwap(data);
			} else if (key.Equals("replace")) {
				// Queued kinds are kept sorted by "i", so they apply in send order even when they
				// arrive out of order.
				waitReplace.Add(data);
				SortSignals(waitReplace);
			// boards: destroy / specialBlocks
			} else if (key.Equals("board")) {
				waitBoard.Add(data);
				SortSignals(waitBoard);
			} else if (key.Equals("destroy")) {
				waitDestroy.Add(data);
				SortSignals(waitDestroy);
			} else if (key.Equals("sblock")) {
				waitSBlock.Add(data);
				SortSignals(waitSBlock);
			// blockSelectSkill
			} else if (key.Equals("skillnotice")) { OnSkillNotice(data);
			} else if (key.Equals("godnotice")) { OnGodNotice(data);
			} else if (key.Equals("skillcancel") || key.Equals("godcancel")) { OnSkillCancel(data);
			} else if (key.Equals("skillcast")) { OnSkillCast(data);
			} else if (key.Equals("godcast")) { OnGodCast(data);
			} else {
				waitProcessKeys.Add(key);
				waitProcess.Add(data);
			}
		}
		// access
		if (!isHost && !coopAllEntered) {
			coopAllEntered = coopReceiveRandom;
		}
	}

	/// <summary>
	/// Host only: all are in when every member value is non-null, and each such call broadcasts
	/// "playturn".
	/// </summary>
	void CheckAllEntered() {
		if (isHost) {
			coopAllEntered = true;
			foreach (var someone in coopMembers) {
				coopAllEntered &= !(someone.Value == null);
			}
			if (coopAllEntered) {
				Coop_PlayTurn();
			}
		}
	}

	/// <summary>
	/// Replaces _arcR.map with the base64 JSON map a sender attached, so both sides continue from
	/// the same state; an empty decode gives an empty map.
	/// </summary>
	void FindRandUpdate(JSONObject json) {
		if (json.HasField("rand")) {
			string base64 = json.GetString("rand");
			string ascii = System.Text.Encoding.UTF8.GetString(
				System.Convert.FromBase64String(base64));
			if (string.IsNullOrEmpty(ascii)) { ascii = "{}"; }
			_arcR.map = JsonMapper.ToObject<Dictionary<string, int>>(ascii);
		}
	}

	/// <summary>
	/// A value starting with "Y" sets the matching skip flag; any other value clears it.
	/// </summary>
	void FindBattleConfig(JSONObject json) {
		if (json.HasField("petSkillAni")) {
			modeCoop.skipPetSkillAni = json.GetString("petSkillAni").StartsWith("Y");
		}
		if (json.HasField("godSkillAni")) {
			modeCoop.skipGodSkillAni = json.GetString("godSkillAni").StartsWith("Y");
		}
	}

	/// <summary>
	/// A missing "i" counts as 0, and an equal index counts as newer so a later arrival replaces
	/// the held one.
	/// </summary>
	bool IsNewer(JSONObject x, JSONObject y) {
		return (x.GetInt("i", 0).CompareTo(y.GetInt("i", 0)) >= 0);
	}
	/// <summary>
	/// Ascending by "i"; the counters are per sender, so messages from different senders interleave
	/// only by number.
	/// </summary>
	void SortSignals(List<JSONObject> list) {
		list.Sort((x, y) => (x.GetInt("i", 0).CompareTo(y.GetInt("i", 0))));
	}
	#endregion

	#region Send Boardcast [OK]
	/// <summary>
	/// Common envelope: battle ids, cipher "s" and sender "u". "key" defaults to "alive" and
	/// callers overwrite it; withRand adds _arcR.map as base64 JSON for FindRandUpdate.
	/// </summary>
	SimpleJSON.JSONNode CreateBoardcastJson(bool withRand = false) {
		BattleObject battle = BattleManager.GetCurrentBattle();
		PlayerData dat = MainGameController.RunningGame.playerInfo;
		long t1 = Utility.CurrentUnixTime(false, true);
		var root = JSON.Parse("{}");
		root.Add("battle_log_id", battle.Meta.BattleLogId);
		root.Add("battle_coop_id", battle.Meta.BattleCoopId);
		root.Add("key", "alive");
		root.Add("s", coopCipher.Value);
		root.Add("u", dat.UserID);
		if (withRand) {
			root["rand"] = Convert.ToBase64String(
				System.Text.Encoding.UTF8.GetBytes(
				JsonMapper.ToJson(_arcR.map)));
		}
		return root;
	}

	/// <summary>
	/// Stamps "i" (and with serverCache a millisecond time adjusted by the socket's time offset),
	/// then either loops the message back into OnBoardcast in single mode or emits it.
	/// </summary>
	protected void Coop_Boardcast(string socket,
		SimpleJSON.JSONNode json, bool serverCache = false) {
		if (IsCoopBattle) {
			string idx = (++boardcastCount).ToString();
			json["i"] = idx;
			if (serverCache) {
				long ms = Utility.CurrentUnixTime(true, false);
				json["time"] = (ms + GlobalSocket.Instance.timeOffset).ToString();
			}
			if (switchToSingle) {
				OnBoardcast(
					new SocketIOEvent(socket, new JSONObject(json.ToString()))
					);
			} else if (hasSocket) {
				GlobalSocket.Socket.Emit(socket, json);
			}
		}
	}

	protected override void Coop_Alive() {
		SimpleJSON.JSONNode json = CreateBoardcastJson(false);
		Coop_Boardcast("test_socket", json, false);
	}

	protected override void Coop_RandomTable() {
		SimpleJSON.JSONNode json = CreateBoardcastJson(false);
		json["key"] = "randTable";
		json["r"] = _arcR.base64;
		Coop_Boardcast("test_socket", json, true);
	}

	/// <summary>
	/// "p" joins x and y digits (x 3, y 5 gives "35"); receivers read one character each, so the
	/// format holds only for coordinates 0–9.
	/// </summary>
	protected override void Coop_ReplaceBlock(
		int x, int y, int type,
		bool effect, float delay) {
		if (shouldShareGameBoard) {
			SimpleJSON.JSONNode json = CreateBoardcastJson(false);
			json["key"] = "replace";
			json["p"] = x.ToString() + y.ToString();
			json["t"] = type.ToString();
			json["e"] = effect.ToString();
			json["d"] = delay.ToString("F2");
			Coop_Boardcast("test_socket", json, true);
		}
	}

	//boardcast the request for destroy all blocks.
	protected override void Coop_DestroyBlocks(List<Block> dBlocks) {
		// Sent only on the local turn: positions come from the current link _stackBlock, together
		// with the random map and targets so others resolve the same destroy.
		if (coopIsMyTurn && shouldShareGameBoard) {
			SimpleJSON.JSONArray randArray = new SimpleJSON.JSONArray();
			foreach (Block block in _stackBlock) {
				int p0 = (int)block._posInBoard.x;
				int p1 = (int)block._posInBoard.y;
				string p2 = p0.ToString() + p1.ToString();
				randArray.Add(p2);
			}
			SimpleJSON.JSONNode json = CreateBoardcastJson(true);
			json["key"] = "destroy";
			json["d"] = randArray;
			AddTargetedEnemy(json);
			Coop_Boardcast("test_socket", json, true);
			lastLink = string.Empty;
			// A real move refills the timeout allowance when configured; a move forced by timeout
			// does not.
			if (Config.kickSelfIfContinue && !coopIsNoMove) {
				coopOverChance = Config.kickSelfAfterNoAction;
			}
			coopIsNoMove = false;
		}
	}

	protected override void Coop_HostDone() {
		SimpleJSON.JSONNode json = CreateBoardcastJson(false);
		json["key"] = "hostDone";
		Coop_Boardcast("test_socket", json, true);
	}

	protected override void Coop_RoundLogSent() {
		SimpleJSON.JSONNode json = CreateBoardcastJson(false);
		json["key"] = "LogSent";
		Coop_Boardcast("test_socket", json, true);
	}

	protected override void Coop_BattleEndSent() {
		SimpleJSON.JSONNode json = CreateBoardcastJson(false);
		json["key"] = "EndSent";
		Coop_Boardcast("test_socket", json, true);
	}

	protected override void Coop_ClientDone() {
		SimpleJSON.JSONNode json = CreateBoardcastJson(false);
		json["key"] = "clientDone";
		Coop_Boardcast("test_socket", json, true);
	}

	/// <summary>
	/// Host only: tells everyone the next seat, user and round, plus the random map and animation
	/// skip flags.
	/// </summary>
	protected override void Coop_PlayTurn() {
		if (isHost && shouldShareGameBoard && !_gameEnd) {
			SimpleJSON.JSONNode json = CreateBoardcastJson(true);
			json["key"] = "playturn";
			json["idx"] = coopNextPly.ToString();
			json["nxt"] = coopNextUid;
			json["rou"] = Mode.round.ToString();
			json["petSkillAni"] = modeCoop.skipPetSkillAni ? "Y" : string.Empty;
			json["godSkillAni"] = modeCoop.skipGodSkillAni ? "Y" : string.Empty;
			Coop_Boardcast("test_socket", json, true);
		}
	}

	Coroutine coLinking = null;
	/// <summary>
	/// Restarts a 0.15 s delay on each call, so during a fast drag only the last link within that
	/// window is sent.
	/// </summary>
	protected override void Coop_Linking(List<Block> list) {
		if (coLinking != null) { StopCoroutine(coLinking); }
		coLinking = StartCoroutine(Coop_Linking(list, 0.15f));
	}

	IEnumerator Coop_Linking(List<Block> list, float delay) {
		yield return new WaitForSeconds(delay);
		// Links are sent only on the local turn with coopShowLinking on, and only when they differ
		// from lastLink; they are not server-cached.
		if (coopIsMyTurn && shouldShareGameBoard && Config.coopShowLinking) {
			SimpleJSON.JSONArray arrayList = new SimpleJSON.JSONArray();
			foreach (Block current in list) {
				int p1 = (int)current._posInBoard.x;
				int p2 = (int)current._posInBoard.y;
				string p3 = p1.ToString() + p2.ToString();
				arrayList.Add(p3);
			}
			string link = arrayList.ToString();
			if (!lastLink.Equals(link)) {
				SimpleJSON.JSONNode json = CreateBoardcastJson(false);
				json["key"] = "linking";
				json["lnk"] = arrayList;
				Coop_Boardcast("test_socket", json, false);
				lastLink = link;
			}
		}
		coLinking = null;
	}

	Coroutine coSelectEnemy = null;
	/// <summary>
	/// Same debounce pattern with 0.5 s, so quick target changes send one "selectEnemy".
	/// </summary>
	protected override void Coop_SelectEnemy() {
		if (coSelectEnemy != null) { StopCoroutine(coSelectEnemy); }
		coSelectEnemy = StartCoroutine(Coop_SelectEnemy(0.5f));
	}

	IEnumerator Coop_SelectEnemy(float delay) {
		yield return new WaitForSeconds(delay);
		SimpleJSON.JSONNode json = CreateBoardcastJson(false);
		json["key"] = "selectEnemy";
		AddTargetedEnemy(json);
		Coop_Boardcast("test_socket", json, true);
	}

	/// <summary>
	/// Targets are sent as listIndex values; OnSelectEnemy maps them back into _enemyPets and drops
	/// any out of range.
	/// </summary>
	void AddTargetedEnemy(SimpleJSON.JSONNode node) {
		SimpleJSON.JSONArray rands = new SimpleJSON.JSONArray();
		foreach (Pet pet in targetedPets) {
			rands.Add(new JSONData(pet.listIndex));
		}
		node["tars"] = rands;
	}

	#region SKill
	/// <summary>
	/// Asks the turn owner to cast the named pet's skill and blocks with a loading indicator until
	/// a "skillcast" or "skillcancel" arrives.
	/// </summary>
	protected override void Coop_SkillNotice(string pet) {
		SimpleJSON.JSONNode json = CreateBoardcastJson(false);
		json["key"] = "skillnotice";
		json["pet"] = pet;
		Coop_Boardcast("test_socket", json, true);
		coopWaitSkill = true;
		Utility.showLoadingIndicator(false, 0f);
	}

	/// <summary>
	/// "dont" names the requester whose skill request is refused.
	/// </summary>
	protected override void Coop_SkillCancel(string who) {
		SimpleJSON.JSONNode json = CreateBoardcastJson(false);
		json["key"] = "skillcancel";
		json["dont"] = who;
		Coop_Boardcast("test_socket", json, true);
	}

	/// <summary>
	/// Carries the random map and targets so every client resolves the cast the same way.
	/// </summary>
	protected override void Coop_SkillCast(string pet) {
		SimpleJSON.JSONNode json = CreateBoardcastJson(true);
		json["key"] = "skillcast";
		json["pet"] = pet;
		AddTargetedEnemy(json);
		json["own"] = string.Empty;
		Coop_Boardcast("test_socket", json, true);
	}

	protected override void Coop_SkillSwap(int remain) {
		SimpleJSON.JSONNode json = CreateBoardcastJson(false);
		json["key"] = "skillswap";
		json["num"] = remain.ToString();
		Coop_Boardcast("test_socket", json, true);
	}
	#endregion

	#region GOD
	/// <summary>
	/// God-skill counterpart of Coop_SkillNotice; "main" tells which god skill was asked for.
	/// </summary>
	protected override void Coop_GodNotice(bool firstSkill) {
		SimpleJSON.JSONNode json = CreateBoardcastJson(false);
		json["key"] = "godnotice";
		json["main"] = firstSkill.ToString();
		Coop_Boardcast("test_socket", json, true);
		coopWaitSkill = true;
		Utility.showLoadingIndicator(false, 0f);
	}

	protected override void Coop_GodCast(bool firstSkill) {
		SimpleJSON.JSONNode json = CreateBoardcastJson(true);
		json["key"] = "godcast";
		AddTargetedEnemy(json);
		json["main"] = firstSkill.ToString();
		Coop_Boardcast("test_socket", json, true);
	}
	#endregion

	/// <summary>
	/// Only the turn owner broadcasts its clock; bot turns qualify on the host because
	/// Coop_NextMember sets coopIsMyTurn for them.
	/// </summary>
	protected override void Coop_Timer(int remain) {
		if (coopIsMyTurn) {
			SimpleJSON.JSONNode json = CreateBoardcastJson(false);
			json["key"] = "turntimer";
			json["sec"] = remain.ToString();
			Coop_Boardcast("test_socket", json, true);
		}
	}

	/// <summary>
	/// Host only, once per id: broadcasts the kick, then reassigns every seat of who to takeover
	/// locally, records each such seat's pet (seat 0's for an empty seat) as owned, and passes the
	/// current turn on if it was theirs.
	/// </summary>
	protected override void Coop_Kick(string who, string takeover) {
		if (isHost && !coopKicked.Contains(who)) {
			SimpleJSON.JSONNode json = CreateBoardcastJson(false);
			json["key"] = "kick";
			json["who"] = who;
			json["take"] = takeover;
			Coop_Boardcast("test_socket", json, true);
			BattleObject battle = BattleManager.GetCurrentBattle();
			coopKicked.Add(who);
			// Kick current
			for (int i = 0; i < coopQueue.Count; i++) {
				if (coopQueue[i].Equals(who)) {
					coopQueue[i] = takeover;
					coopOwnedPet.Add((battle.coopPets[i] ?? battle.coopPets[0]).SerialId);
				}
			}
			if (coopNotAvail.ContainsKey(who)) {
				coopNotAvail.Remove(who);
				WaitSomeone();
			}
			if (coopNextUid.Equals(who)) {
				coopIsMyTurn = (takeover == MainGameController.RunningGame.playerInfo.UserID);
				coopNextUid = takeover;
			}
		}
	}
	#endregion

	#region Host Recive Boardcast

	/// <summary>
	/// In swap state the replace applies at once; otherwise it is pushed back while the battle has
	/// not started or blocks are refilling.
	/// </summary>
	void OnReplaceBlock(JSONObject json) {
		if (_gameState == GameState.GAME_SWAP_BLOCK) {
		} else if (!isBattleStarted || refillingBlocks) {
			waitReplace.Add(json);
			return;
		}

		string position = string.Empty;
		int type = 0;
		bool play = false;
		float delay = 0.0f;
		try {
			json.GetField(ref position, "p");
			type = int.Parse(json.GetField("t").str);
			play = bool.Parse(json.GetField("e").str);
			delay = float.Parse(json.GetField("d").str);

			// Decodes the single-digit x and y written by Coop_ReplaceBlock.
			int px = int.Parse(position.Substring(0, 1));
			int py = int.Parse(position.Substring(1, 1));
			Block block = _tiles[px, py];

			// Types above 200 become special blocks, lower ones colour blocks; any parse or index
			// failure drops the message.
			if (type > 200) {
				replaceWithBlock(pushNewSpecialBlockObjectForType((BlockType)type, BlockItemGroup.SBG_UNKNOWN, false), block, play, delay, false);
			} else {
				replaceWithBlock(pushNewColorBlock(type, false), block, play, delay, false);
			}
		} catch {
		}
	}

	/// <summary>
	/// Rebuilds the sender's link from positions, skipping bad ones, applies targets and random map
	/// before destroying so damage and refill match, then clears the link visuals.
	/// </summary>
	void OnDestroyBlocks(JSONObject json) {
		if (isBattleStarted) {
			var arr = json["d"].list;
			if (arr != null && arr.Count > 0) {
				_stackBlock.Clear();
				foreach (var item in arr) {
					try {
						int px = int.Parse(item.str.Substring(0, 1));
						int py = int.Parse(item.str.Substring(1, 1));
						_stackBlock.Add(_tiles[px, py]);
					} catch {
					}
				}
			}
			OnSelectEnemy(json);
			FindRandUpdate(json);
			changeGameState(GameState.GAME_PLAYING);
			DestroySelectedBlocks();
			groupDots.Reset();
			groupConnects.Reset();
		}
	}

	/// <summary>
	/// Missing fields keep the current values. Before the battle starts only the turn state is
	/// recorded; afterwards the next move begins, and icons and notice update only when the seat
	/// changed.
	/// </summary>
	void OnPlayTurn(JSONObject json) {
		PlayerData me = MainGameController.RunningGame.playerInfo;
		coopLastPly = coopNextPly;
		coopNextPly = json.GetInt("idx", coopNextPly);
		coopNextUid = json.GetString("nxt");
		coopRound = json.GetInt("rou", coopRound);
		coopIsMyTurn = coopNextUid.Equals(me.UserID);
		coopTimer = Config.coopTimeLimit;
		FindRandUpdate(json);
		FindBattleConfig(json);
		if (isBattleStarted) {
			NextMove();
			if (coopLastPly != coopNextPly) {
				ReorderPetsIcon();
				ShowNotice();
			}
			coopLastPly = coopNextPly;
		}
	}

	/// <summary>
	/// Mirrors another player's drag; fewer than two positions clears it, and the sound depends on
	/// whether the link grew or shrank. Outside GAME_PLAYING the link is cleared.
	/// </summary>
	void OnLinking(JSONObject json) {
		if (isBattleStarted && !coopIsMyTurn) {
			if (_gameState == GameState.GAME_PLAYING) {
				var oldCount = _stackBlock.Count;
				var blockList = json["lnk"].list;
				_stackBlock.Clear();
				if (blockList != null && blockList.Count >= 2) {
					foreach (var posi in blockList) {
						try {
							int px = int.Parse(posi.str.Substring(0, 1));
							int py = int.Parse(posi.str.Substring(1, 1));
							_stackBlock.Add(_tiles[px, py]);
						} catch {
						}
					}
				}
				if (_stackBlock.Count > oldCount) {
					SoundManger.PlaySound(SoundManger.SoundEffectType.battle_connet_new_rune);
				}
				if (_stackBlock.Count < oldCount) {
					SoundManger.PlaySound(SoundManger.SoundEffectType.battle_roll_back_rune);
				}
				this.groupDots.Show(_stackBlock);
				this.groupConnects.Show(_stackBlock);
			} else {
				_stackBlock.Clear();
				groupConnects.Reset();
				groupDots.Reset();
			}
		}
	}

	/// <summary>
	/// Targets are always cleared first; without a "tars" array they stay empty.
	/// </summary>
	void OnSelectEnemy(JSONObject json) {
		targetedPets.Clear();
		if (json["tars"] != null && json["tars"].IsArray) {
			var pets = new List<Pet>();
			foreach (var rand in json["tars"].list) {
				int idx = 0;
				if (int.TryParse(rand.str, out idx)) {
					if (idx >= 0 && idx < _enemyPets.Count) {
						pets.Add(_enemyPets[idx]);
					}
				}
			}
			SelectedTargets(pets);
		}
	}

	/// <summary>
	/// Only the turn owner, or the host on a bot turn, answers; if the pet cannot cast now, the
	/// requester "u" gets a cancel.
	/// </summary>
	void OnSkillNotice(JSONObject json) {
		if (isBattleStarted) {
			if (coopIsMyTurn ||
				(isHost && coopIsBotTurn)) {
				string id = json.GetString("pet");
				Pet pet = _playerPets.Find(p => {
					return p.PetData.SerialId == id;
				});
				if (!Coop_SkillDecide(pet)) {
					string who = json.GetString("u");
					Coop_SkillCancel(who);
				}
			}
		}
	}

	/// <summary>
	/// Works only for a known pet in GAME_PLAYING; the cast is broadcast before PetSkillcast runs,
	/// so the random map sent is the one held before the cast.
	/// </summary>
	protected override bool Coop_SkillDecide(Pet pet) {
		if (pet != null) {
			if (_gameState == GameState.GAME_PLAYING) {
				if (isHost) {
					BotStopThink();
				}
				PopAll();
				displayAvailableBlocks();
				Coop_SkillCast(pet.PetData.SerialId);
				PetSkillcast(pet);
				coopWaitSkill = true;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Only the client named in "dont" closes its skill alert and stops waiting; every receiver
	/// hides the indicator.
	/// </summary>
	void OnSkillCancel(JSONObject json) {
		string who = json.GetString("dont");
		string me = MainGameController.RunningGame.playerInfo.UserID;
		Utility.hideHalfLoadingIndicator();
		if (who == me) {
			if (_skillAlert != null) {
				_skillAlert.OnClick_Cancel();
			}
			coopWaitSkill = false;
		}
	}

	/// <summary>
	/// Re-checks that the pet can act (not silenced, paralysed or asleep, has a skill, cooldown 0)
	/// before casting; coopWaitSkill is set even when the check fails.
	/// </summary>
	void OnSkillCast(JSONObject json) {
		Utility.hideHalfLoadingIndicator();
		if (isBattleStarted) {
			coopWaitSkill = true;
			OnSelectEnemy(json);
			FindRandUpdate(json);
			string id = json.GetString("pet");
			var pet = _playerPets.Find(p => {
				return p.PetData.SerialId == id;
			});
			if (pet != null) {
				bool cond = true;
				cond &= !pet.negative.Silenced;
				cond &= !pet.negative.Paralysis;
				cond &= !pet.negative.Sleep;
				cond &= pet.runtimeSkill.HasSkill;
				cond &= pet.GetSkillCD() <= 0;
				if (cond) {
					PopAll();
					PetSkillcast(pet);
				}
			}
		}
	}

	void OnSkillSwap(JSONObject json) {
		int num = json.GetInt("num", 0);
		OnSkillSwap(num);
	}

	/// <summary>
	/// Syncs the remaining swap count and tip; zero or less ends the swap phase.
	/// </summary>
	void OnSkillSwap(int num) {
		if (isBattleStarted) { // guard
			swapCount = num;
			if (swapTips) {
				SwapTip tp = swapTips.GetComponent<SwapTip>();
				if (tp) {
					tp.LimitCount = num;
				}
			}
			if (num <= 0) {
				EndSwapBlock();
				coopIsMySwap = false;
			}
		}
	}

	/// <summary>
	/// The turn owner (or host on a bot turn) casts the god skill if playing, otherwise sends a
	/// cancel to the requester.
	/// </summary>
	private void OnGodNotice(JSONObject json) {
		if (isBattleStarted) {
			if (coopIsMyTurn ||
				(isHost && coopIsBotTurn)) {
				if (_gameState == GameState.GAME_PLAYING) {
					if (isHost) {
						BotStopThink();
					}
					PopAll();
					bool main = json.GetBool("main", true);
					Coop_GodCast(main);
					godPetSkillPlay(_godPet);
					coopWaitSkill = true;
				} else {
					string who = json.GetString("u");
					Coop_SkillCancel(who);
				}
			}
		}
	}

	/// <summary>
	/// God casts check only that the god has a skill.
	/// </summary>
	private void OnGodCast(JSONObject json) {
		Utility.hideHalfLoadingIndicator();
		if (isBattleStarted) {
			coopWaitSkill = true;
			OnSelectEnemy(json);
			FindRandUpdate(json);
			if (_godPet != null) {
				bool cond = true;
				cond &= _godPet.runtimeSkill.HasSkill;
				if (cond) {
					PopAll();
					godPetSkillPlay(_godPet);
				}
			}
		}
	}

	/// <summary>
	/// Followers copy the owner's seconds; the host also moves its grace deadline, and zero
	/// releases the selection and restores the clock.
	/// </summary>
	void OnTurnTimer(JSONObject json) {
		if (isBattleStarted) {
			int remain = json.GetInt("sec", 0);
			coopTimer = Convert.ToSingle(remain);
			if (isHost) {
				coopHostTimer = coopTimer + Config.coopOverWait;
			}
			if (coopTimeClock != null) {
				coopTimeClock.text = remain.ToString();
			}
			if (remain <= 0) { // TimeOut: PopALL
				coopTimer = 0;
				PopAll();
				coopTimer = Config.coopTimeLimit;
			}
		}
	}

	/// <summary>
	/// Kicks missing either id, or arriving after the game ends, are ignored.
	/// </summary>
	void OnKick(JSONObject json) {
		string who = json.GetString("who");
		string take = json.GetString("take");
		if (string.IsNullOrEmpty(who) || string.IsNullOrEmpty(take)) { return; }
		if (_gameEnd) { return; }
		TakeOver(who, take);
	}

	/// <summary>
	/// Every client's copy of Coop_Kick: seats move to take, owned pets are added only when the
	/// local user is taking, and the turn passes on.
	/// </summary>
	void TakeOver(string who, string take) {
		BattleObject battle = BattleManager.GetCurrentBattle();
		string me = MainGameController.RunningGame.playerInfo.UserID;
		bool isMe = take == me;
		coopKicked.Add(who);
		// Kick current
		for (int i = 0; i < coopQueue.Count; i++) {
			if (coopQueue[i].Equals(who)) {
				coopQueue[i] = take;
				if (isMe) {
					coopOwnedPet.Add((battle.coopPets[i] ?? battle.coopPets[0]).SerialId);
				}
			}
		}
		if (coopNextUid.Equals(who)) {
			coopIsMyTurn = (take == MainGameController.RunningGame.playerInfo.UserID);
			coopNextUid = take;
		}
		if (coopNotAvail.ContainsKey(who)) {
			coopNotAvail.Remove(who);
			WaitSomeone();
		}
		// A kicked local user leaves; for anyone else, pending signals from the kicked member are
		// dropped and names switch to the taker's.
		if (who == me) {
			KickMe();
		} else {
			bool wasHost = who == hostId;
			// Clear Signal
			if (signalSelectEnemy != null &&
				signalSelectEnemy.GetString("u") == who) {
				signalSelectEnemy = null;
			}
			if (signalPlayTurn != null &&
				signalPlayTurn.GetString("u") == who) {
				signalPlayTurn = null;
			}
			if (signalTurnTimer != null &&
				signalTurnTimer.GetString("u") == who) {
				signalTurnTimer = null;
			}
			if (signalLinking != null &&
				signalLinking.GetString("u") == who) {
				signalLinking = null;
			}
			RemoveSomeoneSignal(waitBoard, who);
			RemoveSomeoneSignal(waitDestroy, who);
			RemoveSomeoneSignal(waitSBlock, who);
			RemoveSomeoneSignal(waitProcess, who);
			RemoveSomeoneSignal(waitReplace, who);
			var takeDesc = _currentBattle.coopNames[who];
			var takeName = _currentBattle.coopNames[take];
			for (int i = 0; i < 4; i++) {
				if (coopPetsName[i].text.Equals(takeDesc)) {
					coopPetsName[i].text = takeName;
				}
			}
			// The kicked member's name entry now points at the taker's name; the notice closes
			// itself after 3 s.
			if (_currentBattle.coopNames.ContainsKey(who) && !take.Equals(who)) {
				_currentBattle.coopNames[who] = _currentBattle.coopNames[take];
				if (!SceneLoading.isShowLoading) {
					showMsgBox = Utility.ShowAlertMessageBox(
						string.Empty, string.Format("{0}已退出房間，由{1}接管操作。",
						takeDesc, takeName), string.Empty, null, NGUIText.Alignment.Center);
					Destroy(showMsgBox.panel.gameObject, 3f);
				}
			}
			if (isMe && _gameState == GameState.GAME_PLAYING) {
				displayAvailableBlocks();
			}
			// If the host was kicked, the taker is now the host id.
			if (wasHost) {
				hostId = take;
			}
		}
	}

	/// <summary>
	/// The index advances only when nothing was removed, so consecutive matches are all caught.
	/// </summary>
	void RemoveSomeoneSignal(List<JSONObject> list, string who) {
		for (var i = 0; i < list.Count;) {
			if (list[i].GetString("u") == who) {
				list.RemoveAt(i);
			} else {
				i++;
			}
		}
	}
	#endregion

	#region Pet Icon Animation
	/// <summary>
	/// Each holder slides into its seat from the right on entry.
	/// </summary>
	protected override void PetGridMoveIn() {
		if (IsCoopBattle) {
			for (int i = 0; i < coopPetsMover.Length; i++) {
				coopPetsMover[i] = coopPetsHolder[i].StartCoroutine(
					movePetIconIn(coopPetsHolder[i], i));
			}
		} else {
			base.PetGridMoveIn();
		}
	}

	public UIWidget GetPetHolder(int seat) {
		if (seat >= 0 && seat < 4) {
			if (coopPetsHolder[seat] != null) {
				return coopPetsHolder[seat];
			}
		}
		return null;
	}

	/// <summary>
	/// Rotates the holders so the next player's holder lands in slot 0; with coopNextPly 2, holders
	/// 2,3,0,1 go to slots 0,1,2,3. Any unfinished move on a holder is stopped first.
	/// </summary>
	void ReorderPetsIcon() {
		for (int i = 0; i < 4; i++) {
			var seq = (coopNextPly + i) % 4;
			var from = coopPetsSeat[seq];
			var to = i;
			var icon = coopPetsHolder[seq];
			if (coopPetsMover[seq] != null) {
				icon.StopCoroutine(coopPetsMover[seq]);
				coopPetsMover[seq] = null;
			}
			coopPetsMover[seq] = icon.StartCoroutine(movePetIcon(icon, from, to));
			coopPetsSeat[seq] = to;
		}
	}

	/// <summary>
	/// Moves from slot 0 to 3 and from 1 to 0 fade out left then in from the right; others wait 0.3
	/// s, matching the fade-out, then slide directly.
	/// </summary>
	IEnumerator movePetIcon(UIWidget icon, int fromSeat, int toSeat) {
		if (icon != null && fromSeat != toSeat) {
			if ((fromSeat == 0 && toSeat == 3) || (fromSeat == 1 && toSeat == 0)) {
				yield return icon.StartCoroutine(movePetIconOut(icon, fromSeat));
				yield return icon.StartCoroutine(movePetIconIn(icon, toSeat));
			} else {
				yield return new WaitForSeconds(0.3f);
				yield return icon.StartCoroutine(movePetIconOver(icon, fromSeat, toSeat));
			}
		}
	}

	/// <summary>
	/// Over 0.3 s the icon slides in from 88 units right while fading from 0 to 1, then snaps to
	/// the end values.
	/// </summary>
	IEnumerator movePetIconIn(UIWidget icon, int seat) {
		float s = Time.time;
		float e = s + 0.3f;
		float t = 0;
		WaitForEndOfFrame eof = new WaitForEndOfFrame();
		Vector3 pt = new Vector3(coopPetsPosX[seat], 0f, 0f);
		Vector3 pf = pt + new Vector3(88f, 0f, 0f);
		icon.transform.localPosition = pf;
		icon.alpha = 0f;
		while (Time.time.CompareTo(e) < 0) {
			t = Mathf.Clamp01(Mathf.InverseLerp(s, e, Time.time));
			icon.transform.localPosition = Vector3.Lerp(pf, pt, t);
			icon.alpha = Mathf.Lerp(0f, 1f, t);
			yield return eof;
		}
		icon.transform.localPosition = pt;
		icon.alpha = 1f;
	}

	/// <summary>
	/// Over 0.3 s the icon slides 88 units left while fading to 0.
	/// </summary>
	IEnumerator movePetIconOut(UIWidget icon, int seat) {
		float s = Time.time;
		float e = s + 0.3f;
		float t = 0;
		WaitForEndOfFrame eof = new WaitForEndOfFrame();
		Vector3 pf = new Vector3(coopPetsPosX[seat], 0f, 0f);
		Vector3 pt = pf + new Vector3(-88f, 0f, 0f);
		icon.transform.localPosition = pf;
		icon.alpha = 1f;
		while (Time.time.CompareTo(e) < 0) {
			t = Mathf.Clamp01(Mathf.InverseLerp(s, e, Time.time));
			icon.transform.localPosition = Vector3.Lerp(pf, pt, t);
			icon.alpha = Mathf.Lerp(1f, 0f, t);
			yield return eof;
		}
		icon.transform.localPosition = pt;
		icon.alpha = 0f;
	}

	IEnumerator movePetIconOver(UIWidget icon, int fromSeat, int toSeat) {
		float s = Time.time;
		float e = s + 0.3f;
		float t = 0;
		WaitForEndOfFrame eof = new WaitForEndOfFrame();
		Vector3 pf = new Vector3(coopPetsPosX[fromSeat], 0f, 0f);
		Vector3 pt = new Vector3(coopPetsPosX[toSeat], 0f, 0f);
		icon.transform.localPosition = pf;
		while (Time.time.CompareTo(e) < 0) {
			t = Mathf.Clamp01(Mathf.InverseLerp(s, e, Time.time));
			icon.transform.localPosition = Vector3.Lerp(pf, pt, t);
			yield return eof;
		}
		icon.transform.localPosition = pt;
	}
	#endregion

	#region Play Turn Core
	/// <summary>
	/// After the base bot logic, plays the chosen path visibly so other clients see the bot drag.
	/// </summary>
	protected override void BotAutoBlocks(List<Block> blockList) {
		base.BotAutoBlocks(blockList);
		coopBotThink = StartCoroutine(BotSimBlockRoad(blockList));
	}

	/// <summary>
	/// Adds one block every 0.05–0.12 s, broadcasting each link through the debounce, then destroys
	/// the path and clears the thinking flag.
	/// </summary>
	IEnumerator BotSimBlockRoad(List<Block> blockList) {
		var eof = new WaitForEndOfFrame();
		var road = new List<Block>();
		for (int i = 0; i < blockList.Count; i++) {
			road.Add(blockList[i]);
			groupDots.Show(road);
			groupConnects.Show(road);
			Coop_Linking(road);
			yield return new WaitForSeconds(0.05f + 0.07f * UnityEngine.Random.value);
		}
		yield return eof;
		DestroySelectedBlocks();
		PopAll();
		coopBotIsThinking = false;
	}

	/// <summary>
	/// Host waits until every seat is done: one held by the local user originally or now, a bot
	/// seat, or one that sent "clientDone". While waiting it resends "hostDone" at least 0.5 s
	/// apart; single mode ends the wait.
	/// </summary>
	protected override IEnumerator Coop_PlayTurn_WaitMembersDoneProcess() {
		var me = MainGameController.RunningGame.playerInfo.UserID;
		var memberNum = _currentBattle.coopMembers.Count;
		float doneTime = 0;
		bool isDone = false;
		while (!isDone && !switchToSingle) {
			isDone = true;
			for (int i = 0; i < 4; i++) {
				waitDone[i] |= _currentBattle.coopMembers[i].Equals(me);
				waitDone[i] |= coopQueue[i].Equals(me);
				waitDone[i] |= coopIsBot[i];
				isDone &= waitDone[i];
			}
			yield return null;
			if (!isDone) {
				var delta = Time.time - doneTime;
				if (delta.CompareTo(0.5f) >= 0) {
					Coop_HostDone();
					doneTime = Time.time;
				}
			}
		}
		Coop_PlayTurn_MembersDoneProcess();
	}

	/// <summary>
	/// Broadcasts the turn, starts the next move if moves remain and resets the done flags for the
	/// next round.
	/// </summary>
	void Coop_PlayTurn_MembersDoneProcess() {
		Coop_PlayTurn();
		if (MoveGetRemain() > 0) {
			NextMove();
		}
		for (int i = 0; i < 4; i++) { waitDone[i] = false; }
	}

	/// <summary>
	/// After the move countdown animation, enters GAME_PLAYING, highlights blocks and refreshes
	/// skill readiness.
	/// </summary>
	protected void NextMove() {
		showMoveCountDownAnimation(delegate () {
			changeGameState(GameState.GAME_PLAYING);
			displayAvailableBlocks();
			checkPlayerPetsSkillReady();
		});
	}
	
	/// <summary>
	/// Client side: applies pending replaces, waits for "hostDone", then answers "clientDone". The
	/// host, or a client without a socket, runs the done step itself.
	/// </summary>
	protected override IEnumerator WaitHostDoneAndNoticeImDone() {
		int pendingReplace = waitReplace.Count;
		while (pendingReplace-- > 0 && waitReplace.Count > 0) {
			OnReplaceBlock(waitReplace[0]);
			waitReplace.RemoveAt(0);
		}
		while (!waitHostDone && !switchToSingle) {
			if (!hasSocket || isHost) {
				waitHostDone = false;
				Coop_PlayTurn_MembersDoneProcess();
				yield break;
			}
			yield return null;
		}
		Coop_ClientDone();
		waitHostDone = false;
	}
	#endregion

	#region Coop Easter [OK]
	/// <summary>
	/// Host with coopAskAllReborn asks each distinct human member in queue order, one at a time;
	/// the first yes revives everyone. Otherwise it asks itself over the socket or locally, or
	/// answers no when easter is disabled.
	/// </summary>
	protected override IEnumerator AskEaster(float limitTime = float.PositiveInfinity) {
		if (IsCoopBattle) {
			if (isHost) {
				PlayerData me = MainGameController.RunningGame.playerInfo;
				if (Config.coopHasEaster) {
					if (Config.coopAskAllReborn) {
						List<string> list = new List<string>();
						list.AddUnqiue(coopQueue);
						for (int i = 0; i < list.Count; i++) {
							if (!coopIsBot[coopQueue.IndexOf(list[i])]) {
								coopWaitEaster = true;
								Coop_AskEaster(list[i]);
								while (coopWaitEaster) {
									yield return null;
								}
								if (coopShouldReborn) {
									Utility.CloseLastAlert();
									yield return StartCoroutine(currentMode.Easter());
									IamAlive(stateBeforeDead);
									yield break;
								}
							}
							yield return null;
						}
					} else {
						coopWaitEaster = true;
						if (hasSocket) {
							Coop_AskEaster(me.UserID);
							while (coopWaitEaster) {
								yield return null;
							}
						} else {
							yield return StartCoroutine(base.AskEaster(Config.coopAskRebornTime));
						}
					}
				} else {
					Coop_AnsEaster(me.UserID, false);
				}
			} else {
				// Clients wait for the host's answer; a no shows a failure box and waits until it
				// is closed.
				coopWaitEaster = true;
				while (coopWaitEaster) {
					yield return null;
				}
				if (coopShouldReborn) {
					Utility.CloseLastAlert();
					yield return StartCoroutine(currentMode.Easter());
					IamAlive(stateBeforeDead);
					yield break;
				}
				bool wait = true;
				showMsgBox = Utility.ShowAlertMessageBox("挑戰失敗", "房主放棄復活了...", string.Empty, () => {
					wait = false;
				}, NGUIText.Alignment.Center);
				showMsgBox.TouchBlocker(true);
				while (wait) {
					yield return null;
				}
			}
		} else {
			yield return StartCoroutine(base.AskEaster(float.PositiveInfinity));
		}
	}

	/// <summary>
	/// Not server-cached, unlike the answer.
	/// </summary>
	public void Coop_AskEaster(string who) {
		SimpleJSON.JSONNode json = CreateBoardcastJson(false);
		json["key"] = "askEaster";
		json["who"] = who;
		Coop_Boardcast("test_socket", json, false);
	}

	public void Coop_AnsEaster(string who, bool reborn) {
		SimpleJSON.JSONNode json = CreateBoardcastJson(false);
		json["key"] = "ansEaster";
		json["who"] = who;
		json["reborn"] = reborn.ToString();
		Coop_Boardcast("test_socket", json, true);
	}

	/// <summary>
	/// Only focus loss is recorded, with Unix time; the flag is cleared by the member's next
	/// message. Bad payloads are ignored.
	/// </summary>
	public void OnAppFocus(JSONObject json) {
		try {
			PlayerData me = MainGameController.RunningGame.playerInfo;
			string who = json.GetString("who");
			bool focus = bool.Parse(json.GetString("focus"));
			if (!focus) {
				coopNotAvail[who] = Utility.CurrentUnixTime(false, true);
				if (_gameState != GameState.GAME_PLAYING ||
					!coopIsMyTurn) {
					WaitSomeone();
				}
			}
		} catch {
		}
	}

	/// <summary>
	/// After the game ends the named user gets the revive prompt limited to "sec" seconds; others
	/// get a waiting box.
	/// </summary>
	public void OnAskReborn(JSONObject json) {
		if (_gameEnd) {
			PlayerData me = MainGameController.RunningGame.playerInfo;
			string who = string.Empty;
			float time = Config.coopAskRebornTime;
			json.GetField(ref who, "who");
			json.GetField(ref time, "sec");
			if (me.UserID.Equals(who)) {
				StartCoroutine(base.AskEaster(time));
			} else {
				showMsgBox = Utility.ShowAlertNoButton("挑戰失敗", "正在等待房主復活...");
			}
		}
	}

	/// <summary>
	/// Only the host's answer decides the revive; any answer ends the wait.
	/// </summary>
	public void OnAnsReborn(JSONObject json) {
		if (_gameEnd) {
			string who = string.Empty;
			string reborn = string.Empty;
			json.GetField(ref who, "who");
			json.GetField(ref reborn, "reborn");
			if (who.Equals(hostId)) {
				if (!(bool.TryParse(reborn.ToLower(), out coopShouldReborn))) {
					coopShouldReborn = false;
				}
			}
		}
		coopWaitEaster = false;
	}

	/// <summary>
	/// After the local decision, tells everyone the choice.
	/// </summary>
	protected override IEnumerator Reborn(bool reborn) {
		yield return StartCoroutine(base.Reborn(reborn));
		PlayerData me = MainGameController.RunningGame.playerInfo;
		Coop_AnsEaster(me.UserID, reborn);
	}
	#endregion

	#region Disconnect or End
	/// <summary>
	/// A client may promote the next player to host when configured; otherwise single play or a
	/// forced quit. The socket is kept only in the promote case and is closed otherwise.
	/// </summary>
	public void Disconnect(bool me = true, bool hostQuit = false) {
		if (!_gameEnd) {
			bool cond = !isHost && Config.ChangeHostIfDisconnected;
			if (cond) {
				ChangeHostToNextPlayer();
			} else if (Config.singlePlayIfDisconnected) {
				SwitchToCoopSingle();
			} else {
				ForceQuitGame(hostQuit);
			}
			hasSocket &= cond;
		}
		if (!hasSocket && _socket != null) { _socket.Close(); }
		GlobalSocket.Instance.CancelInvoke("ImAlive");
	}

	/// <summary>
	/// The new host is the first queue id that is neither the host nor starts with "BOT"; if that
	/// is the local user, it becomes host and resumes the turn.
	/// </summary>
	public void ChangeHostToNextPlayer() {
		if (showMsgBox != null) { return; }
		var me = MainGameController.RunningGame.playerInfo;
		var myId = me.UserID;
		var battle = BattleManager.GetCurrentBattle();

		var turn = coopNextUid == hostId;
		var newh = string.Empty;
		foreach (var id in coopQueue) {
			if (!id.Equals(hostId) && !id.StartsWith("BOT")) {
				newh = id;
				break;
			}
		}
		TakeOver(hostId, newh);
		hostId = newh;
		if (newh.Equals(myId)) {
			BecomeHost(myId);
			TakeOverTurn();
		}
		if (showMsgBox != null) {
			showMsgBox.TouchBlocker(true);
			Destroy(showMsgBox.panel.gameObject, 3f);
		}
	}

	/// <summary>
	/// On confirm, all other members are treated as kicked, all names and seats become the local
	/// user's, every pet is owned, pending signals are dropped and the local client becomes host.
	/// </summary>
	public void SwitchToCoopSingle() {
		if (showMsgBox != null || switchToSingle) { return; }
		showMsgBox = Utility.ShowAlertMessageBox(string.Empty, "連線中斷，轉換單人模式。", Localization.Get("confirm"), () => {
			var me = MainGameController.RunningGame.playerInfo;
			var battle = BattleManager.GetCurrentBattle();
			var myId = me.UserID;
			var myNm = _currentBattle.coopNames[myId];
			switchToSingle = true;
			var mbrs = new List<string>(battle.coopMembers);
			mbrs.Remove(myId);
			coopKicked.AddRange(mbrs);
			coopNotAvail.Clear();
			WaitSomeone();
			foreach (var id in mbrs) {
				_currentBattle.coopNames[id] = _currentBattle.coopNames[myId];
			}
			foreach (var nm in coopPetsName) {
				nm.text = me.PlayerName;
			}
			foreach (var ps in battle.coopPets) {
				coopOwnedPet.Add(ps.SerialId);
			}
			battle.coopMembers.Clear();
			battle.coopMembers.AddRepeat(myId, 4);
			coopQueue.Clear();
			coopQueue.AddRepeat(myId, 4);
			coopNotAvail.Clear();
			signalSelectEnemy = null;
			signalPlayTurn = null;
			signalTurnTimer = null;
			signalLinking = null;
			waitBoard.Clear();
			waitDestroy.Clear();
			waitSBlock.Clear();
			waitProcess.Clear();
			waitReplace.Clear();
			BecomeHost(myId);
			TakeOverTurn();
		}, NGUIText.Alignment.Center);
		showMsgBox.TouchBlocker(true);
	}

	/// <summary>
	/// Resumes play from the current state: before the battle it starts it, in play it shows the
	/// turn, and in swap states it resumes swapping with a fresh clock.
	/// </summary>
	void TakeOverTurn() {
		switch (_gameState) {
		case GameState.GAME_NONE:
		case GameState.GAME_ENTRY:
			_gameState = GameState.GAME_ENTRY;
			StartCoroutine(StartBattle(0f));
			break;
		case GameState.GAME_WORK:
		case GameState.GAME_WORKING:
			break;
		case GameState.GAME_PLAYING:
		case GameState.GAME_SELECTING_SKILL:
		case GameState.GAME_PET_DETAIL:
		case GameState.GAME_PAUSED:
			coopNotice.ShowMyTurn();
			displayAvailableBlocks();
			break;
		case GameState.GAME_ATTACKING:
		case GameState.GAME_DESTROYING_BLOCK:
			break;
		case GameState.GAME_SELECT_BLOCK:
		case GameState.GAME_SWAP_BLOCK:
			coopIsMySwap = true;
			OnSkillSwap(swapCount);
			Coop_ResetTimer();
			coopNotice.ShowMyTurn();
			displayAvailableBlocks();
			break;
		case GameState.GAME_END:
			break;
		}
	}

	/// <summary>
	/// Takes the host role with its own turn and all members counted as entered; bot seats are
	/// re-derived from ids starting with "BOT".
	/// </summary>
	void BecomeHost(string myId) {
		hostId = myId;
		isHost = true;
		coopIsMyTurn = true;
		coopNextUid = myId;
		coopAllEntered = true;
		coopIsBot = new bool[4];
		for (int i = 0; i < coopQueue.Count; i++) {
			coopIsBot[i] = coopQueue[i].StartsWith("BOT");
		}
		ShowNotice();
	}
	#endregion
}
