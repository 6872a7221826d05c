/*
 * Holds one star level's settings in SecretInt fields that default to 99, 200 and 20. The JSON
 * constructor keeps those defaults and leaves id at 0.
 */
using UnityEngine;
using SimpleJSON;

/// <summary>
/// 神偶召喚星數設定
/// </summary>
public class GodStarData
{
    // MARK: - Private Property
    protected int id;
    public SecretInt StarSoul_needed = 99;
    public SecretInt LevelLimited = 200;
    public SecretInt Summon_star_spirit_need = 20;

	// MARK: - Constructor
	public GodStarData(JSONNode node)
	{
		
	}

	public GodStarData(int id, int starSoul_needed, int summon_star_spirit_need, int level_limit)
    {
        this.id = id;
        this.StarSoul_needed.Value = starSoul_needed;
        this.Summon_star_spirit_need.Value = summon_star_spirit_need;
        this.LevelLimited.Value = level_limit;
    }

    // MARK: - Public Property
    public int Id
    {
        get {
            return this.id;
        }
    }

    // MARK: - Public Method
    public GodStarData Clone()
    {
        // Copies the values through the int constructor in its parameter order, producing a
        // separate instance.
        return new GodStarData(
            this.id,
            this.StarSoul_needed,
            this.Summon_star_spirit_need,
            this.LevelLimited
        );
    }
}
