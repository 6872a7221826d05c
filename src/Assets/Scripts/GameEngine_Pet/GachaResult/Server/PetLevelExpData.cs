/*
 * Holds a pet's level, the experience needed for the next level and the accumulated experience,
 * read from a server JSON node or passed in directly. Clone builds a new instance from the same
 * three numbers.
 */
using SimpleJSON;
using System;

public class PetLevelExpData
{
	protected int level;

	protected int next_level_exp_needed;

	protected int accumulate_exp;

	public int Level
	{
		get
		{
			return level;
		}
	}

	public int Next_Level_Exp_Needed
	{
		get
		{
			return next_level_exp_needed;
		}
	}

	public int Accumulate_Exp
	{
		get
		{
			return accumulate_exp;
		}
	}

	public PetLevelExpData(JSONNode dateNode)
	{
		// All three keys must be present. If any of them is null, nothing is assigned and an
		// ArgumentException is thrown instead.
		if (dateNode["level"] != null && dateNode["next_level_exp"] != null && dateNode["accumulate_exp"] != null)
		{
			level = dateNode["level"].AsInt;
			next_level_exp_needed = dateNode["next_level_exp"].AsInt;
			accumulate_exp = dateNode["accumulate_exp"].AsInt;
			return;
		}
		throw new ArgumentException("Parameter cannot find", "PetLevelExpData");
	}

	public PetLevelExpData(int level, int next_level_exp_needed, int accumulate_exp)
	{
		this.level = level;
		this.next_level_exp_needed = next_level_exp_needed;
		this.accumulate_exp = accumulate_exp;
	}

	public PetLevelExpData Clone()
	{
		return new PetLevelExpData(level, next_level_exp_needed, accumulate_exp);
	}
}
