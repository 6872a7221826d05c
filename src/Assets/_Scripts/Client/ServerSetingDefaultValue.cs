/*
 * Public static tables of defaults for character properties, pet clans, the experience type,
 * quality extras, and god star and skill data. Every field is mutable, so whatever replaces a
 * table changes it for every later reader.
 */
using System.Collections.Generic;
using GameEngine_Pet;
using UnityEngine;

// Setting tables used before (or instead of) the server's own: APIRequester replaces most of them.
public static class ServerSetingDefaultValue
{
	/// <summary>
	/// Ids 1 to 5 each map to a CharacterProperty with the same id and a one-character name.
	/// </summary>
	public static Dictionary<int, CharacterProperty> CharacterPropertyMapping = new Dictionary<int, CharacterProperty> {
		{ 1, new CharacterProperty(1, "火") }, { 2, new CharacterProperty(2, "水") }, { 3, new CharacterProperty(3, "木") }, { 4, new CharacterProperty(4, "光") }, { 5, new CharacterProperty(5, "暗") } };
	public static Dictionary<int, PetClan> PetClanMapping = new Dictionary<int, PetClan>();
	public static PetExpType PetDefaultExpType = new PetExpType(1, "Normal", 5000000);
	/// <summary>
	/// Every rarity from N to UR starts with an empty array.
	/// </summary>
	public static Dictionary<GameEngine_Pet.Rarity, int[]> PetQualityExtraValueMapping = new Dictionary<GameEngine_Pet.Rarity, int[]> {
		{ GameEngine_Pet.Rarity.N, new int[0] }, { GameEngine_Pet.Rarity.R, new int[0] }, { GameEngine_Pet.Rarity.SR, new int[0] }, { GameEngine_Pet.Rarity.SSR, new int[0] }, { GameEngine_Pet.Rarity.UR, new int[0] } };
	public static Dictionary<int, Vector3> PetQualityExtraValueProportionMapping = new Dictionary<int, Vector3>();
	public static Dictionary<int, PetQualityData> PetQualityDataMapping = new Dictionary<int, PetQualityData>();
	public static List<int[]> QualityRequirement = new List<int[]>();
	public static Dictionary<int, GodStarData> GodStarDataMapping = new Dictionary<int, GodStarData>();
	public static Dictionary<int, GodSkillActiveData> GodSkillActiveDataMapping = new Dictionary<int, GodSkillActiveData>();
}
