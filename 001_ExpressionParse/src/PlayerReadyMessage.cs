using UnityEngine.Networking;

// A side is ready to start (PLAYER_READY), or the game is over for userId (GAME_OVER, state as BattleEnd).
public class PlayerReadyMessage : MessageBase
{
    public int senderId;
    public string userId = string.Empty;
    public int state;
}
