using UnityEngine.Networking;

// A side is ready to start (PLAYER_READY), or the game is over for userId (GAME_OVER).
public class PlayerReadyMessage : MessageBase
{
    public int senderId;
    public string userId = string.Empty;
}
