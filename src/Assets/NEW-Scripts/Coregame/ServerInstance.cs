// Server-side overrides for battle rules; CustomEggConfig stays null unless the server sends one.
public class ServerInstance
{
	public class EggConfig { public int pithulu_drop_rate; }

	public static readonly ServerInstance Instance = new ServerInstance();
	public EggConfig CustomEggConfig;

	public bool IsUseCustomEggConfig(bool linkGameV3) { return linkGameV3 && CustomEggConfig != null; }
}
