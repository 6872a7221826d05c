/*
 * Holds one battle's wave, round, move, combo, damage and HP counters as SecretInt and offers
 * virtual coroutines and hooks for each mode to override. HP goes through SetPlayerHP and
 * SetEnemyHP, which clamp it to the team's summed max HP and update the UI bars when they exist.
 * StepRound starts the first round itself until a move has been counted, and afterwards hands on
 * to core.nextRound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameEngine_Battle;

public abstract class BattleMode : MonoBehaviour
{
	public class Positions
	{
		public Vector3[] standbyPositions;
		public Vector3[] enemyGodPositions;
	}

	public CoreGameSystem core;
	public BattleObject battle;
	public PlayerBattleTeam team;
	public bool skipGodSkillAni;
	protected WaitForEndOfFrame eof = new WaitForEndOfFrame();
	public Vector3[] plyPos = new Vector3[0];
	public Vector3[] enyPos = new Vector3[0];

	public SecretInt wave = 0, waveTotal = 0, round = 0, roundTotal = 0, roundTurn = 0, roundLimit = 0;
	public SecretInt moveLimit = 0, moveRemain = 0, moveRound = 0, moveTotal = 0;
	public SecretInt combo = 0, reborn = 0, PlayerHP = 0, EnemyHP = 0;
	public SecretInt damageInMove = 0, damageInBattle = 0, damageHighest = 0;
	public int comboHighest;
	public List<int> comboInRound = new List<int>();

	public PlayerData me { get { return MainGameController.RunningGame.playerInfo; } }
	public BattleUI ui { get { return core.ui; } }
	public GameState GameState { get { return core._gameState; } }
	/// <summary>
	/// A new Positions is built on each read; the single enemy god position is the last enemy slot,
	/// or zero when enyPos is empty.
	/// </summary>
	public Positions info { get { return new Positions { standbyPositions = enyPos, enemyGodPositions = new Vector3[] { enyPos.Length > 0 ? enyPos[enyPos.Length - 1] : Vector3.zero } }; } }
	public string WaveString { get { return string.Format("{0}/{1}", (int)wave, (int)waveTotal); } }
	public bool IsPlayerAlive { get { return GetPlayerHP() > 0; } }
	public bool IsPlayerDead { get { return !IsPlayerAlive; } }
	public bool IsEnemyDead { get { return (int)EnemyHP <= 0; } }

	public virtual string BGM { get { return SoundManger.BattleSceneBackgroundMusicName; } }
	public virtual string Background { get { return string.IsNullOrEmpty(battle.Meta.BattleBgId) ? "1" : battle.Meta.BattleBgId; } }
	public virtual bool HasEaster { get { return false; } }
	public virtual bool HasGodAbiliy { get { return true; } }
	public virtual bool Incredible { get { return false; } }

	public virtual IEnumerator StartSystem()
	{
		skipGodSkillAni = Config.Notification_SKIP_GOD_SKILL_ANI;
		core.LoadBackground(Background);
		yield break;
	}

	public virtual IEnumerator LoadBattle() { yield break; }

	public virtual IEnumerator StartBattle()
	{
		round.Value = 0;
		roundTotal.Value = 0;
		moveTotal.Value = 0;
		core.changeGameState(GameState.GAME_WORK);
		yield break;
	}

	public virtual IEnumerator GameOver(string cause = "") { yield break; }

	// revive after defeat: the team comes back with full HP
	public virtual IEnumerator Easter()
	{
		reborn++;
		// The refill uses the buffed max, so under HP buffs the team comes back at its buffed
		// total.
		SetPlayerHP(GetPlayerHPMax(true));
		foreach (Pet pet in core.GetPlayerTeam(false)) pet.IdlePlay();
		yield return new WaitForSeconds(0.5f);
	}

	public void PlayBGM() { SoundManger.PlayBackgroundMusic(core._isBossWave ? SoundManger.BossWaveBackgroundMusicName : BGM); }

	public virtual int SetWave(int wave)
	{
		this.wave.Value = wave;
		return wave;
	}

	public bool IsAllWaveClear() { return (int)wave >= (int)waveTotal; }

	public virtual void StepRound()
	{
		// StartBattle sets moveTotal to 0, so the first StepRound after it takes this branch and
		// counts round 1 here.
		if (moveTotal <= 0)
		{
			core.StepFirstRound();
			round++;
			roundTotal++;
			NextMove();
		}
		else
		{
			core.nextRound();
		}
	}

	public virtual void NextRound()
	{
		round++;
		roundTotal++;
		roundTurn++;
		NextMove();
	}

	public virtual void NextMove() { damageInMove.Value = 0; }

	public virtual void NextWave()
	{
		round.Value = 0;
		// round restarts for each wave while roundTotal keeps counting across waves.
		SetWave(wave + 1);
	}

	public virtual bool IsOverRoundLimit() { return false; }
	public virtual bool LostIfOverRoundLimit() { return true; }
	public virtual bool BeforeBlocksDestroy(List<Block> blocks) { return true; }
	public virtual bool AfterBlocksDestroy() { return true; }
	public virtual void SkillCast(Pet pet) { }
	public virtual void SkillCastEnd(Pet pet) { }
	public virtual void BossEntry() { }

	public int MaxComboInRound()
	{
		// Starting from the live combo lets a combo that is not yet stored in comboInRound count
		// too.
		int max = combo;
		foreach (int c in comboInRound) max = Mathf.Max(max, c);
		return max;
	}

	/// <summary>
	/// An index outside plyPos gives Vector3.zero rather than an exception.
	/// </summary>
	public Vector3 GetPlayerPosition(int index) { return index >= 0 && index < plyPos.Length ? plyPos[index] : Vector3.zero; }

	public int GetPlayerHP() { return PlayerHP; }

	public int GetPlayerHPMax(bool withBuff = false)
	{
		float max = 0f;
		foreach (Pet pet in core.GetPlayerTeam(false)) max += pet.GetMaxHP(withBuff);
		// Fractional max HPs are summed first and floored once: 100.6 + 50.6 gives 151, not 150.
		return Mathf.FloorToInt(max);
	}

	public void SetPlayerHP(float hp)
	{
		int max = GetPlayerHPMax(true);
		// Clamped to [0, max]: with max 300, SetPlayerHP(-20.5) stores 0 and SetPlayerHP(350)
		// stores 300.
		PlayerHP.Value = Mathf.Clamp(Mathf.FloorToInt(hp), 0, max);
		if (ui.playerHpBar != null) ui.playerHpBar.Set(PlayerHP, max);
	}

	public int GetEnemyHP() { return EnemyHP; }

	public int GetEnemyHPMax()
	{
		float max = 0f;
		foreach (Pet pet in core.GetEnemyTeam(false)) max += pet.GetMaxHP(true);
		return Mathf.FloorToInt(max);
	}

	public void SetEnemyHP(int hp)
	{
		int max = GetEnemyHPMax();
		// The enemy max always includes buffs, unlike GetPlayerHPMax, whose default leaves them
		// out.
		EnemyHP.Value = Mathf.Clamp(hp, 0, max);
		if (ui.enemyHpBar != null) ui.enemyHpBar.Set(EnemyHP, max);
	}
}
