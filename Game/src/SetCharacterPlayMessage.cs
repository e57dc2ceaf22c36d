using UnityEngine.Networking;

// Turn hand-over: the queue index of the next unit and the reason (BattleManager.ToggleCharacterPlay).
public class SetCharacterPlayMessage : MessageBase
{
    public int senderId;
    public int index;
    public int reason;

    public SetCharacterPlayMessage() { }

    public SetCharacterPlayMessage(int index, int reason)
    {
        this.index = index;
        this.reason = reason;
    }
}
