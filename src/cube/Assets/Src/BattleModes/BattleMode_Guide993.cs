/*
 * Scripts a tutorial battle with two player gods and one enemy god, told through stories fetched
 * from the server. AnaysisBattle reads up to three god entries and loads stories 53, 57 and 52
 * into extraStory, and LoadBattle builds the gods hidden and puts the first on the god ball.
 * BossEntry gives the first enemy a Death buff and plays story 52. A cast by pet 9080 sets
 * afterBossSkill, which locks blocks and pet icons and makes ShowGuides swap in the second god. A
 * cast by god 8005 plays story 57, and the enemy god answers at once.
 */
using UnityEngine;
using GameEngine_Pet.Skill;
using System.Collections.Generic;
using System.Collections;
using SimpleJSON;

public class BattleMode_Guide993 : BattleMode_Guide
{
	//override
	
	public override int SpecialPerBlocks
	{
		get { return Config.specialPerBlocks; }
	}
	
	public override int SpecialPerCombo
	{
		get { return Config.specialPerCombo; }
	}

	public override bool Incredible
	{
		get { return false; }
	}
	
	public override bool DisablePetIconClick
	{
		get { return afterBossSkill; }
	}

	//extra

	protected GameEngine_Pet.GodSerializedData godData1, godData2, enemyGod;
	protected Pet god1, god2, god3;

	protected override IEnumerator AnaysisBattle(JSONNode response)
	{
		yield return StartCoroutine(base.AnaysisBattle(response));
		
		// Entries 0 and 1 become the player's gods and entry 2 the enemy god, which LoadBattle
		// flags with setIsEnemy. A shorter list leaves the later fields null.
		if (response["battle_pet_god_list"] != null) {
			if (response["battle_pet_god_list"].Count > 0) {
				godData1 = ReadGodData(response["battle_pet_god_list"][0]);
			}
			
			if (response["battle_pet_god_list"].Count > 1) {
				godData2 = ReadGodData(response["battle_pet_god_list"][1]);
			}
			
			if (response["battle_pet_god_list"].Count > 2) {
				enemyGod = ReadGodData(response["battle_pet_god_list"][2]);
			}
		}

		// The stories are fetched one after another, each waiting for its response before the next
		// request.
		yield return StartCoroutine(APIStory("53"));
		yield return StartCoroutine(APIStory("57"));
		yield return StartCoroutine(APIStory("52"));
	}

	public Dictionary<string, JSONNode> extraStory = new Dictionary<string, JSONNode>();
	/// <summary>
	/// Sends a GET for story/key and yields until either callback clears wait. On error the story
	/// stays null and null is stored, so the key is present in extraStory once the coroutine
	/// finishes.
	/// </summary>
	private IEnumerator APIStory(string key)
	{
		string path = string.Format("{0}/Assets/Prologue/story{1}", Application.persistentDataPath, key);
		
		JSONNode story = null;
		
		if (story == null) {
			bool wait = true;
			
			APIRequest apiRequest = new APIRequest("story/" + key, NetworkHandler.HTTP_METHOD_GET);
			
			APIRequester.Instance.SendAPIRequestWithResponse(apiRequest,
			                                                 delegate(JSONNode response) {
				story = response["story"];
				
				wait = false;
			},
			                                                 delegate (WWW www, APIError apiError) {
				wait = false;
			}, 15.0f, 30);
			
			while (wait) yield return null;
		}

		extraStory[key] = story;
	}
	
	public override IEnumerator LoadBattle()
	{
		yield return StartCoroutine(base.LoadBattle());
		
		// Each god is created through a callback polled every frame and parked hidden at the same
		// stand-by position. Only god1 becomes core._godPet here.
		if (godData1 != null) {
			bool waitCreateGod = true;
			
			core.createGodPanelObject(godData1, true, (PetPanel value) => {
				PetPanel godPanel = value;
				godPanel.gameObject.SetActive(false);
				godPanel.setStandByPostion(new Vector3(0, 0, 50));
				god1 = godPanel._petObject.GetComponent<Pet>();
				god1.gameObject.ResetRenderOrder(10);
				
				waitCreateGod = false;
			});
			
			while (waitCreateGod) yield return null;
			
			core._godPet = god1;
		}	

		if (godData2 != null) {
			bool waitCreateGod = true;
			
			core.createGodPanelObject(godData2, true, (PetPanel value) => {
				PetPanel godPanel = value;
				godPanel.gameObject.SetActive(false);
				godPanel.setStandByPostion(new Vector3(0, 0, 50));
				god2 = godPanel._petObject.GetComponent<Pet>();
				god2.gameObject.ResetRenderOrder(10);
				
				waitCreateGod = false;
			});
			
			while (waitCreateGod) yield return null;
		}
		
		if (enemyGod != null) {
			bool waitCreateGod = true;
			
			core.createGodPanelObject(enemyGod, true, (PetPanel value) => {
				PetPanel godPanel = value;
				godPanel.gameObject.SetActive(false);
				godPanel.setStandByPostion(new Vector3(0, 0, 50));
				god3 = godPanel._petObject.GetComponent<Pet>();
				god3.setIsEnemy(true);
				god3.gameObject.ResetRenderOrder(10);
				
				waitCreateGod = false;
			});
			
			while (waitCreateGod) yield return null;
		}
		
		StrategyBall godBall = core.godball;
		
		// The ball starts with god1's icon and skill and is enabled at once. The second god
		// arrives later with a full cooldown.
		godBall.godLoader.LoadTex(string.Format("/pet_gods/PetGod{0}/Battle_Icon.png", godData1.pet_id));
        godBall.PrimarySkillBranch.SetupSkill(god1.runtimeSkill);

		godBall.IsEnabled = true;
	}
	
	//fake blocks
	internal override void FakeBlocks(int wave, int round, int moveRound)
	{
		
	}
	
	//step control
	
	internal override void ShowGuides(int wave, int round, int moveRound)
	{
		// Once afterBossSkill is set, the wave 2 branch condition stays true. This flag, raised
		// when the swap animation ends, keeps the swap from playing again.
		if (toBeContinue) return;
		
		if (wave == 1 && round <= 1 && moveRound == 0) {
			core._canPlay = false;
			core.displayAvailableBlocks();

			GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["4.00"], GuideDialogPosition.Bottom, () => {
				GuideDialog.DismissGuideText();

				core._canPlay = true;
			});
		} else if (wave == 2 && round >= 1 && afterBossSkill) {
			core._canPlay = false;
			core.displayAvailableBlocks();

			// An open skill alert is cancelled before the story is shown.
			if (core._skillAlert != null) {
				core._skillAlert.OnClick_Cancel();
			}

			ui.Story.Show(extraStory["53"], true, () => {
				god2.RenewTargets(8);
				// The second god takes over core._godPet and the ball, with a full cooldown shown
				// and its primary skill active.
				core._godPet = god2;
				
				StrategyBall godBall = core.godball;
				
				godBall.godLoader.LoadTex(string.Format("/pet_gods/PetGod{0}/Battle_Icon.png", godData2.pet_id));
                godBall.PrimarySkillBranch.SetupSkill(god2.runtimeSkill);
				godBall.IsEnabled = true;
                godBall.PrimarySkillBranch.FullCD();
				godBall.SetPrimarySkillActive(true);

				GameObject lvUp = (GameObject)Instantiate(Resources.Load("Prefabs/Other/LvUp"));
				lvUp.transform.parent = godBall.godIcon.gameObject.transform;
				lvUp.transform.Reset();
				lvUp.ResetRenderOrder(5);
				
				SkeletonAnimation skeletonAnimation = lvUp.GetComponentInChildren<SkeletonAnimation>();
				
				if (skeletonAnimation != null) {
					SoundManger.PlaySound(SoundManger.SoundEffectType.func_guild_buildingLevelUp);
					skeletonAnimation.state.SetAnimation(0, "play", false);
					// Only when the LvUp animation ends are the finger, toBeContinue and input
					// restored.
					skeletonAnimation.state.End += delegate(Spine.AnimationState state, int trackIndex){
						ShowFinger("GodPetPrimarySkill");
						
						toBeContinue = true;
						core._canPlay = true;
						Destroy(lvUp);
					};
				}
			});
		} else {
			core.displayAvailableBlocks();
			core._canPlay = true;
		}
	}
	
	public override bool BlockAvailable(Block blk)
	{
		bool result = true;
		
		// In wave 2 blocks lock after the boss skill, and from round 2 they lock regardless.
		if (wave == 2 && round >= 1 && afterBossSkill) {
			result = false;
		}
		
		if (wave == 2 && round >= 2) {
			result = false;
		}
		
		return result && base.BlockAvailable(blk);
	}
	
	public override void BossEntry()
	{
		base.BossEntry();

		// The first enemy pet gets a Death buff timed (1, 11) that is hidden from its detail view.
		Pet enemy = core._enemyPets.First();
		GameEngine_Pet.Skill.BuffPositive.Death data = new GameEngine_Pet.Skill.BuffPositive.Death();
		data.SetTiming(1, 11);
		data.showOnDetail = false;
		data.isEffect = true;
		enemy.AddBuff(data);

		core._canPlay = false;

		if (core._skillAlert != null) {
			core._skillAlert.OnClick_Cancel();
		}

		// Input returns only after story 52 and text 4.01 close.
		ui.Story.Show(extraStory["52"], true, () => {
			GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["4.01"], GuideDialogPosition.Bottom, () => {
				GuideDialog.DismissGuideText();
				
				core.displayAvailableBlocks();
				
				core._canPlay = true;
			});
		});
		
		// This refresh and the enemy god assignment run at once, without waiting for the story to
		// close.
		core.displayAvailableBlocks();

		core._enemyGodPet = god3;
	}

	public bool afterBossSkill;
	
	public override void SkillCastEnd(Pet pet)
	{
		base.SkillCastEnd(pet);
		
		// A cast by pet 9080 in wave 2 sets afterBossSkill, which also makes DisablePetIconClick
		// true.
		if (wave == 2 && pet.PetData != null && pet.PetData.pet_id == "9080") {
			afterBossSkill = true;
		}

		// When god 8005 casts in wave 2, story 57 plays, and then the enemy god, retargeted with
		// its cooldown zeroed, casts through godPetSkillPlay. Input is not turned back on in this
		// method.
		if (wave == 2 && round >= 1 && pet.GodData != null && pet.GodData.pet_id == "8005") {
			core._canPlay = false;
			
			if (core._skillAlert != null) {
				core._skillAlert.OnClick_Cancel();
			}
			
			ui.Story.Show(extraStory["57"], true, () => {
				god3.RenewTargets(8);
				core._enemyGodPet = god3;
				god3.SetSkillCD(0);
				core.godPetSkillPlay(god3);
			});
		}
	}
	
	public UISprite white;
	
	public override IEnumerator GameOver(string cause = "")
	{
		// Records the win. It then waits frame by frame while the first player pet plays its dying
		// animation, scales the white sprite from 0.01 to 80 over one second, and loads
		// RegisterScene after two seconds.
		GA.BattleWin();
		
		WaitForEndOfFrame eof = new WaitForEndOfFrame();
		Pet pet = core._playerPets.First();
		while (pet != null && pet.isDyingAnimating) {
			yield return eof;
		}
		
		white.gameObject.SetActive(true);
		
		white.alpha = 1f;
		
		white.transform.localScale = Vector3.one * 0.01f;
		
		TweenScale.Begin(white.gameObject, 1f, Vector3.one * 80f);
		
		yield return new WaitForSeconds(2f);

		yield return Application.LoadLevelAsync("RegisterScene");
	}

	public bool toBeContinue;
}
