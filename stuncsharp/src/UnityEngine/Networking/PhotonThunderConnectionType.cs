namespace UnityEngine.Networking
{
    /// <summary>Kind of connection used between the players.</summary>
    public enum PhotonThunderConnectionType
    {
        PUNCH_RELAY = 0,
        RELAY = 1,
        PUNCH = 2,
        NONE = 3,
    }
}
