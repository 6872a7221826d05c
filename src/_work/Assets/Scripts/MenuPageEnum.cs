/// <summary>
/// Seven menu pages; MenuButton.pageFlag holds one of them.
/// </summary>
public enum MenuPageEnum
{
    Main, ChapterMap, Team, Summon, Shop, Guild, Friend
}
