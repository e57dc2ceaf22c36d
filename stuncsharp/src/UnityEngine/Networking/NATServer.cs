namespace UnityEngine.Networking
{
    /// <summary>
    /// Server on the punched UDP port: listens on its own transport layer and hands every connection it accepts
    /// to the game's NetworkServer, whose handlers then receive that peer's messages.
    /// </summary>
    public class NATServer : NetworkServerSimple
    {
        public NATServer(AbstractTransportLayer transportLayer) : base()
        {
            this.transportLayer = transportLayer;
        }

        public override void OnConnected(NetworkConnection conn)
        {
            Logger.logInfo("NATServer :: client connected from {0}", conn.address);
            NetworkServer.AddExternalConnection(conn);
        }

        public override void OnDisconnected(NetworkConnection conn)
        {
            Logger.logInfo("NATServer :: client {0} disconnected ({1})", conn.connectionId, conn.lastError);
            base.OnDisconnected(conn);
            NetworkServer.RemoveExternalConnection(conn.connectionId);
        }
    }
}
