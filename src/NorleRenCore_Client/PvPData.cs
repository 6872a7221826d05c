/*
 * Data holder for a player's PvP state: rating, ranking, battle points, challenge counts and
 * timers. The static thresholds hold scores from 1400 (C) to 2000 (S), and RANK_SCORE_D stays at
 * the default 0.
 */
using System;
using UnityEngine;

public class PvPData {
	public enum ERank { D=0,C=1,B=2,A=3,S=4, NONE=5};
	public static int RANK_SCORE_D, RANK_SCORE_C=1400, RANK_SCORE_B=1600, RANK_SCORE_A=1800, RANK_SCORE_S=2000;
	
	public double ELOScore;
	public int exploits;
	public double win_percentage;
	public int PVPRanking;
	public int pvpGroup;
	public int PVP_battle_point;
	public int refresh_opponent;
	public TimeSpan refresh_opponent_time;
	public TimeSpan PVP_BP_restore_time = TimeSpan.Zero;
	public int PVPPoints;
	public int ChallengeRemain;
	public int ChallengeLimit;
	public int Position;
	public DateTime lastDefBattleTime;
}
