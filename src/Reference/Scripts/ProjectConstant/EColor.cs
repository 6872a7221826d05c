/// <summary>
/// Static hex colour strings of six or eight digits; Converter.hexToColor reads the eighth-digit
/// form as a trailing alpha pair.
/// </summary>
public class EColor
{
	public static readonly string WHITE = "FFFFFFFF";
	public static readonly string BLACK = "00000000";

	public static readonly string LIGHT_GREEN = "AEFF00";
	public static readonly string LIGHT_RED = "FF2B00";
	public static readonly string REGULAR_TEXT = "FFFCDCFF";
}
