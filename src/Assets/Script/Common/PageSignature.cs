/// <summary>
/// Lists the UI pages as enum values numbered implicitly from 0 in declaration order; inserting a
/// name mid-list renumbers every later one.
/// </summary>
public enum PageSignature
{
    MainPage, ChapterMap, WorldMap, StageSelectionLayer, CharacterBackpackPage, PetMenuControllerPage, PetDetailPage_v2,
    GodDetailPage_v2, GodLevelUpPage, GodSelectionPage, TeamArrangementPage, ExploreMainPage, ExploreTeamArrangementPage,
    FriendPage, FriendSelectionPage, ChatTamplatePage, GuildChatRoomPage, GuildPageCotorller, GuildLobbyNavPage, GuildBossNavPage,
    GuildShopNavPage, GuildAltar, SummonPageController, SummonMultiResult, GemShopController, NormalShopPage, PackageListPage,
    LevelRewardPage, MailBoxPage, MissionMainPage, PVPMainNavPage, PVPSeasonRewardList
}
