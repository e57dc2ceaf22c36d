using UnityEngine.Networking;

// Keep-alive notification during an online battle.
public class InGameMessage : MessageBase
{
    public int senderId;
}
