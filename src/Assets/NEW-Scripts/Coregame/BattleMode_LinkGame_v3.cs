// The event link game whose egg drops may follow the server's own egg setting.
public class BattleMode_LinkGame_v3 : BattleMode_LinkGame
{
}
