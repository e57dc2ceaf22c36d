// Stand-in for Photon's ExitGames.Client.Photon.StatusCode and ConnectionProtocol (connection status changes of a peer; its protocol).
namespace ExitGames.Client.Photon
{
    public enum StatusCode
    {
        Connect = 1024,
        Disconnect = 1025,
        ExceptionOnConnect = 1023,
        DisconnectByServer = 1041,
        EncryptionEstablished = 1048,
    }

    /// <summary>The stand-in always talks TCP to the loopback server, whichever protocol is asked for.</summary>
    public enum ConnectionProtocol : byte
    {
        Udp = 0,
        Tcp = 1,
    }
}
