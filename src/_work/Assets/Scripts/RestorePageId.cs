/// <summary>
/// NONE and Empty are aliases of None; all three are 0 and mean there is nothing to restore.
/// </summary>
public enum RestorePageId
{
    None, NONE = None, Empty = None,
    Story, PVP, PVP_Shop, GuildBoss, GuildBuilding, GuildShop, Explore, CoopEvent, Summon, ItemBackpack,
    PetMenu, PetDetail_Summoned, PetDetail_nonSummoned, Pet_QualityUp, Pet_QualityUp_RedirectPopup, GodDetail, GodLevelUp
}
