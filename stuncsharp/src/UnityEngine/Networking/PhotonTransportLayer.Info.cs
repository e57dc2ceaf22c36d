/*
 * Reports the remote address, port, network and node IDs of one connection. The connection must
 * exist, have a host and belong to the given hostId; otherwise every out value is blanked and
 * error is WrongConnection, while 0 means success.
 */
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
  public partial class PhotonTransportLayer
  {
    public override void GetConnectionInfo(int hostId, int connectionId, out string address, out int port, out NetworkID network, out NodeID dstNode, out byte error)
    {
      PhotonConnection conn;
      if (!connections.TryGetValue(connectionId, out conn) || conn.host == null || conn.host.id != hostId)
      {
        address = "";
        port = 0;
        network = NetworkID.Invalid;
        dstNode = NodeID.Invalid;
        error = (byte)NetworkError.WrongConnection;
        return;
      }

      address = conn.remoteAddress;
      port = conn.remotePort;
      network = conn.netID;
      dstNode = conn.nodeID;
      error = 0;
    }
  }
}
