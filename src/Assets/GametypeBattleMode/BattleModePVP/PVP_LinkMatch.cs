// The PvP battle's action sheet: the key of its random seed.
public class PVP_LinkMatch
{
	public const string SeedKey = "seed";
}
