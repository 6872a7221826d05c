/// <summary>
/// Named UI depth values; CATALOG_MENU is 20.
/// </summary>
public enum Single_Depth { CATALOG_MENU = 20 }
