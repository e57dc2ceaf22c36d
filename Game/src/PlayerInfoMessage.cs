using UnityEngine.Networking;

// A side's profile (Player as JSON), sent when it joins the battle scene.
public class PlayerInfoMessage : MessageBase
{
    public int senderId;
    public string userId = string.Empty;
    public string player = string.Empty;
}
