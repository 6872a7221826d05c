/*
 * Extends cooperation battle info with the guild raid's end time, and maps a contribution score to
 * a letter grade and that grade's sprite name.
 */
using UnityEngine;

using SimpleJSON;
using System;

public class GuildCoopBattleObject : CooperationBattleInfo
{
	public enum RatingGrade
	{
		None = 0,
		D = 1,
		C = 2,
		B = 3,
		A = 4,
		S = 5,
		SS = 6,
	}

	public const int maxGradePoints = 2600;

	public DateTime raidEndDate;
	internal GuildRaidSkillData boostData;

	public GuildCoopBattleObject(SimpleJSON.JSONNode battleJson)
		: base(battleJson)
	{
		// raidEndDate stays DateTime.MinValue when the key is absent, holds the text "null", or
		// cannot be parsed; only a parseable value changes it.
		var endTime = battleJson["battle_end_time"];
		if(endTime != null && !endTime.Value.Equals("null") && !DateTime.TryParse(endTime.Value, out this.raidEndDate)) {
			raidEndDate = DateTime.MinValue;
		}
	}

	/// <summary>
	/// Thresholds are strict: 2601 or more gives S, 1951–2600 A, 1301–1950 B, 651–1300 C, 1–650 D,
	/// and zero or less None; for example, exactly 650 yields D.
	/// </summary>
	public static GuildCoopBattleObject.RatingGrade RatingGradeFromContribution(int contribution) {
		if (contribution > maxGradePoints) {
			return GuildCoopBattleObject.RatingGrade.S;
		} else if(contribution > 1950) {
			return GuildCoopBattleObject.RatingGrade.A;
		}else if(contribution > 1300) {
			return GuildCoopBattleObject.RatingGrade.B;
		}else if(contribution > 650) {
			return GuildCoopBattleObject.RatingGrade.C;
		}else if(contribution > 0) {
			return GuildCoopBattleObject.RatingGrade.D;
		}
		
		return GuildCoopBattleObject.RatingGrade.None;
	}
	
	/// <summary>
	/// Unmatched grades, including None for a contribution of zero or less, map to the sprite name
	/// "empty".
	/// </summary>
	public static string SpriteNameFromContribution(int contribution) {
		RatingGrade grade = GuildCoopBattleObject.RatingGradeFromContribution(contribution);

		if(grade == RatingGrade.SS) {
			return "petdetail_GradeSS";
		} else if(grade == RatingGrade.S) {
			return "petdetail_GradeS";
		} else if(grade == RatingGrade.A) {
			return "petdetail_GradeA";
		} else if(grade == RatingGrade.B) {
			return "petdetail_GradeB";
		} else if(grade == RatingGrade.C) {
			return "petdetail_GradeC";
		} else if(grade == RatingGrade.D) {
			return "petdetail_GradeD";
		}
		else
			return "empty";
	}
	
}
