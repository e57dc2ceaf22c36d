/*
 * Per-connection record that pairs the local and remote Photon actor numbers with their host;
 * nextPort is a shared counter for handing out port numbers.
 */
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
  public class PhotonConnection
  {
    public int remotePlayerId;
    public int localPlayerId;
    public PhotonSocket host;

    public NetworkID netID = 0;
    public NodeID nodeID = NodeID.Invalid;

    public int remotePort = 0;
    public string remoteAddress = "";
    
    public static int nextPort = 1024;
  }
}
