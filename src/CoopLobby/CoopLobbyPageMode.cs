/// <summary>
/// The coop lobby page's two modes: joining a room or creating one.
/// </summary>
public enum CoopLobbyPageMode
{
    JoinRoom,
    CreateRoom
}
