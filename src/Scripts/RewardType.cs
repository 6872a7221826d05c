// Server "asset_type" ids (3, 5 and 8 as RedirectSetting reads them).
public enum RewardType
{
	NONE = 0,
	Coin = 1,
	Gem = 2,
	PetFragment = 3,
	Pet = 4,
	Item = 5,
	AP = 6,
	GodPet = 7,
	GodFragment = 8,
	Honor = 9,
	GuildCoin = 10,
	OblationPoint = 11,
	GuildExp = 12,
	SuccinctStone = 13,
	BP = 14,
	AccExp = 15,
	Gold = Coin,
}
