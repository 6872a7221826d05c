using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using GameEngine_Battle;

// the battle's course: refilling the board, the waves, the end of the battle and its report
public partial class CoreGameSystem : MonoBehaviour
{
	protected bool _firstDropSpecial;
	protected bool _firstSwapSpecial;
	Vector3 shakeOrigin;

	#region Board
	protected internal virtual void displayAvailableBlocks() { }

	protected virtual bool comboDestroy() { return false; }

	protected virtual void onBlockDropDownFinished() { displayAvailableBlocks(); }

	// drops the blocks into the holes of each column and fills the top with new ones, column by column; the guide's scripted
	// blocks are written row by row: there the emptied cells, row by row from the top and left to right, each take the next
	// block (so a full board's first row of blocks lands at the bottom)
	protected IEnumerator updateEmptyFill(bool notify)
	{
		if (_tiles.Length == 0) yield break;
		refillingBlocks = true;
		int w = _tiles.GetLength(0), h = _tiles.GetLength(1);
		List<int> emptied = new List<int>();
		for (int i = 0; i < w * h; i++)
		{
			int x = isGuide ? i % w : i / h, y = isGuide ? i / w : i % h;
			if (_tiles[x, y] == null) emptied.Add(x);
		}
		int[] to = new int[w], added = new int[w];
		for (int x = 0; x < w; x++)
		{
			to[x] = h - 1;
			for (int y = h - 1; y >= 0; y--)
			{
				Block b = _tiles[x, y];
				if (b == null) continue;
				if (y != to[x]) DropTo(b, x, y, to[x]);
				to[x]--;
			}
		}
		foreach (int x in emptied)
		{
			Block b = pushNewItem(NextDropIndex(), x, true);
			if (b == null) continue;
			b.transform.localPosition = (Vector3)blocks.GetStartPosition(x) + (Vector3)blocks.upOffset * added[x]++;
			DropTo(b, x, 0, to[x]--);
		}
		while (isBlocksMoveToAnim()) yield return null;
		refillingBlocks = false;
		if (notify) onBlockDropDownFinished();
		else _onFinishedBlocksDropDown = true;
	}

	void DropTo(Block b, int x, int from, int to)
	{
		_tiles[x, from] = null;
		_tiles[x, to] = b;
		b.SetPosition(x, to);
		b.moveTo(blocks.GetPosition(x, to), 1f);
	}

	// the prefab index (or special type) of the next block to drop: the guide's scripted drops first
	int NextDropIndex()
	{
		BlockType drop = isGuide && modeTutorialGuide != null ? modeTutorialGuide.NextDrop() : BlockType.NONE;
		if (drop != BlockType.NONE) return (int)drop > 200 ? (int)drop : (int)drop - 1;
		if (blockBalancer.ShouldHeal()) return (int)BlockType.MATCHED_HEAL1;
		return blockBalancer.NextBase();
	}

	internal void showMoveCountDownAnimation(Action done)
	{
		StartCoroutine(MoveCountDown(done));
	}

	IEnumerator MoveCountDown(Action done)
	{
		TweenScale.Begin(_moveCountLabel.gameObject, 0.15f, Vector3.one * 1.3f);
		yield return new WaitForSeconds(0.15f);
		TweenScale.Begin(_moveCountLabel.gameObject, 0.15f, Vector3.one);
		yield return new WaitForSeconds(0.15f);
		if (done != null) done();
	}
	#endregion

	#region Pets
	internal void checkPlayerPetsSkillReady(Pet only = null)
	{
		foreach (Pet pet in _playerPets)
		{
			if (pet == null || (only != null && pet != only) || !pet.runtimeSkill.HasSkill) continue;
			int cd = pet.GetSkillCD();
			pet.runtimeSkill.isSkillReady = cd <= 0 && pet.CanCastSkill();
			if (pet.battleIcon != null) pet.battleIcon.SetSkillCDValue(cd);
		}
	}

	// marks the pets an enemy is about to hit
	protected void EnemyAimingTarget(Pet pet)
	{
		foreach (Pet target in pet.attackTargets)
			if (target != null && target.targetMarker != null) target.targetMarker.On();
	}

	// a guild boss keeps the HP the other members left it with
	protected void AdjustWorldBossStatus(Pet pet)
	{
		int hp = pet.PetData.CurrentHP;
		if (hp > 0) pet.setHP(Mathf.Min(hp, pet.GetMaxHP(true)));
	}

	protected void updateShakingScreen()
	{
		if (_camera == null) return;
		if (_pShakingScreen <= 0f && _fShakingScreen <= 0f) return;
		if (shakeOrigin == Vector3.zero) shakeOrigin = _camera.transform.localPosition;
		_pShakingScreen -= Time.deltaTime;
		_fShakingScreen -= Time.deltaTime;
		float range = _pShakingScreen > 0f ? _pShakeRange : _fShakingScreen > 0f ? _fShakeRange : 0f;
		float dx = _pShakingScreen > 0f && _pShakeDirection == ShakeDirection.Vertical ? 0f : UnityEngine.Random.Range(-range, range);
		float dy = _pShakingScreen > 0f && _pShakeDirection == ShakeDirection.Horisonal ? 0f : UnityEngine.Random.Range(-range, range);
		_camera.transform.localPosition = shakeOrigin + new Vector3(dx, dy, 0f);
		if (range <= 0f) _camera.transform.localPosition = shakeOrigin;
	}

	// once the round's moves are spent the pets that charged hit in turn (their Hit events bring the next one on), on the enemy the
	// player aims at, else on their own pick; then the enemies whose turn has come hit back and the round ends
	protected void petsAttack(int roundNumber)
	{
		if (IsPVPBattle) { pvpAttack(roundNumber); return; }
		if (MoveGetRemain() > 0) { moveEnd(); return; }
		List<Pet> enemies = new List<Pet>(GetEnemyTeam(true));
		foreach (Pet pet in GetPlayerTeam(true))
		{
			if (pet.AttackFinished || pet.CurrentNormalAttack == null || enemies.Count == 0) continue;
			Pet target = targetedPets.Find(t => t != null && t.IsAlive()) ?? enemies[pet.preTargetEnemy.First(0) % enemies.Count];
			pet.attackTargets.Clear();
			pet.attackTargets.Add(target);
			target.whoAttackMe.AddUnqiue(pet);
			changeGameState(GameState.GAME_ATTACKING);
			pet.AttackPlay();
			return;
		}
		StartCoroutine(enemiesAttack(roundNumber));
	}

	// in the arena the sides hit in turn: the player's pet in turn, then the opponent's pet in turn (with its skill when ready)
	void pvpAttack(int roundNumber)
	{
		List<Pet> mine = new List<Pet>(GetPlayerTeam(true)), theirs = new List<Pet>(GetEnemyTeam(true));
		if (mine.Count == 0 || theirs.Count == 0) return;
		bool playerTurn = !mine.Exists(p => p.AttackFinished);
		Pet pet = playerTurn ? mine[modePVP.pIndex % mine.Count] : theirs[modePVP.eIndex % theirs.Count];
		List<Pet> targets = playerTurn ? theirs : mine;
		if (!playerTurn && pet.runtimeSkill.HasSkill && pet.GetSkillCD() <= 0) { StartCoroutine(checkEnemySkillPlay(roundNumber, pet)); return; }
		pet.attackTargets.Clear();
		pet.attackTargets.Add(targets[pet.enSide.Find(i => i < targets.Count) % targets.Count]);
		changeGameState(GameState.GAME_ATTACKING);
		pet.AttackPlay();
	}

	IEnumerator enemiesAttack(int roundNumber)
	{
		foreach (Pet pet in new List<Pet>(GetEnemyTeam(true)))
		{
			if ((int)pet.PetData.AttackCD > 0 || pet.attackTargets.Count == 0) continue;
			changeGameState(GameState.GAME_ATTACKING);
			pet.AttackPlay();
			while (pet.isAttacking) yield return null;
			pet.PetData.AttackCD.Value = pet.PetData.AttackMaxCd;
			if (Mode.IsPlayerDead) yield break;
		}
		updateTurnUI();
		StartCoroutine(_enemyPets.Exists(p => p != null && p.IsAlive() && p.runtimeSkill.HasSkill && p.GetSkillCD() <= 0) ? checkEnemySkillPlay(roundNumber) : checkEnemyAttack(roundNumber));
	}
	#endregion

	#region Waves
	// once a wave's enemies are gone the team walks on to the next wave, or the battle is won after the last
	protected void updateWorking()
	{
		if (_gameEnd || _gameState != GameState.GAME_WORK || coNextWave != null) return;
		if (!isAllEnemyDead()) return;
		coNextWave = StartCoroutine(Mode.IsAllWaveClear() ? GameClear() : NextWave());
	}

	protected virtual IEnumerator NextWave()
	{
		changeGameState(GameState.GAME_WORKING);
		Mode.NextWave();
		createEnemyPets();
		int wave = Mathf.Clamp((int)Mode.wave - 1, 0, _waves.Count - 1);
		_isBossWave = !IsPVPBattle && _waves[wave].isBossWave;
		if (_isBossWave) Mode.PlayBGM();
		_top_field.GetComponent<Field>().transitionOn(true);
		yield break;
	}
	#endregion

	#region Battle end
	// reports the battle to the server, then hands its answer on (null if the report failed; a replay reports nothing)
	protected virtual void battleEnd(Action<JSONNode> callback)
	{
		if (IsPVPReplay) { if (callback != null) callback(null); return; }
		bool isWin = callback != null && callback.Equals((Action<JSONNode>)afterBattleWin);
		if (isGuide) { if (isWin) UserGuideManager.CurrentGuideManager.BattleWon(); return; }
		BattleObject battle = _currentBattle;
		string path;
		if (IsPVPBattle) path = APIPath.PVP_BattleEnd.Replace("%BATTLE_ID%", battle.BattleId);
		else if (IsCoopBattle || IsGuildBoss) path = APIPath.CoopBattleEnd.Replace("%BATTLE_COOP_ID%", battle.Meta.BattleCoopId);
		else path = APIPath.BattleEnd.Replace("%BATTLE_ID%", battle.BattleId);

		JSONNode report = JSON.Parse("{}");
		report.Add("battle_log_id", battle.Meta.BattleLogId);
		report.Add("is_win", isWin ? "1" : "0");
		report.Add("round", ((int)Mode.roundTotal).ToString());
		report.Add("max_combo", Mode.comboHighest.ToString());
		report.Add("max_damage", ((int)Mode.damageHighest).ToString());
		report.Add("reborn", ((int)Mode.reborn).ToString());
		JSONNode missions = JSON.Parse("[]");
		_newCompletionMissions.Clear();
		if (isWin && IsNormalBattle && modeNormal != null && modeNormal.missionMarker != null)
		{
			foreach (BattleMission mission in battle.Meta.Missions)
			{
				if (!modeNormal.missionMarker.IsComplete(mission.MissionId)) continue;
				missions.Add(mission.SerialId);
				_newCompletionMissions[mission.MissionId] = 1;
			}
			report.Add("coins", ((int)modeNormal.coinDropped).ToString());
		}
		report.Add("missions", missions);

		Hashtable param = new Hashtable();
		param.Add("battle_log_id", battle.Meta.BattleLogId);
		param.Add("e", ThreadSave.SetValue(report.ToString()));
		APIRequester.Instance.SendAPIRequestWithResponse(new APIRequest(path, NetworkHandler.HTTP_METHOD_POST, param),
			(JSONNode response) => { if (callback != null) callback(response); },
			(WWW www, APIError error) => { if (callback != null) callback(null); });
	}

	protected virtual void afterBattleWin(JSONNode responseObject)
	{
		if (responseObject != null && responseObject["user"] != null)
			MainGameController.RunningGame.playerInfo.SetPlayerInfo(responseObject["user"]);
		StartCoroutine(showResultPageAfterDelay(responseObject, prefabWin, true));
	}

	protected virtual void afterGameLost(JSONNode responseObject)
	{
		StartCoroutine(showResultPageAfterDelay(responseObject, prefabLose, false));
	}

	protected IEnumerator showResultPageAfterDelay(JSONNode responseObject, GameObject fromObj, bool isWin)
	{
		yield return new WaitForSeconds(1f);
		showResultPage(responseObject, fromObj, isWin);
	}

	// the win or lose banner, then the result page; its buttons take the player back to the lobby
	protected virtual void showResultPage(JSONNode responseObject, GameObject fromObj, bool isWin = true)
	{
		changeGameState(GameState.GAME_END);
		if (fromObj != null) AddToDrawAfter(fromObj);
		ResultPage page = AddToDrawAfter(prefabResultPage).GetComponent<ResultPage>();
		page.IsWin = isWin;
		page.stageID = _currentBattle.StageId;
		if (_myTeam != null) page.teamPets.AddRange(_myTeam.PetList);
		foreach (var pair in _newCompletionMissions) page.NewCompletedMissionIds[pair.Key] = pair.Value;
		if (responseObject != null)
		{
			page.AddExpValue = responseObject["exp"].AsInt;
			page.AddCoinValue = responseObject["coins"].AsInt;
			page.AddPVPScoreValue = responseObject["pvp_score"].AsInt;
			page.AddRankingValue = responseObject["pvp_ranking"].AsInt;
			page.addEventPoint = responseObject["event_point"].AsInt;
			foreach (JSONNode reward in responseObject["rewards"].AsArray) page.rewards.Add(new RewardData(reward));
			if (responseObject["user_rank_up"] != null) page.UserRankUpNode = responseObject["user_rank_up"];
		}
		page.OnConfirmed = () => { BattleManager.SetRestorePage(false); initMainSceneAndUnloadCaches(); };
		page.OnRetry = () => { BattleManager.SetRestorePage(true); initMainSceneAndUnloadCaches(); };
	}

	GameObject AddToDrawAfter(GameObject prefab)
	{
		GameObject go = Instantiate(prefab);
		go.transform.parent = _drawAfter.transform;
		go.transform.localPosition = new Vector3(0f, 0f, -200f);
		go.transform.localScale = Vector3.one;
		return go;
	}

	protected void initMainSceneAndUnloadCaches()
	{
		unloadCaches();
		MainGameController.RunningGame.SwitchToLevelAsyncly(GameSceneLevel.MainGameScene);
	}
	#endregion
}
