/// <summary>
/// Game systems from SYSTEM at 0; MAIL and Mail are separate values.
/// </summary>
public enum GameSystem
{
	SYSTEM, BATTLE, GUILD, MAIL, PvP, GM, Stage, Story, Friend, SignInReward, Summon, Mail, Pet, God, Coop, VIP, ClockTower, Explore, Kizuna
}
