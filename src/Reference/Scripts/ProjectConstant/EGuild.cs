/// <summary>
/// Holds the limit on guild co-leader slots, set to two.
/// </summary>
public class EGuild
{
	public static readonly int MAX_GUILD_CO_LEADER = 2;
}
