/*
 * Emulated host record whose id comes from a static counter starting at 1, so no host id is 0.
 */
using UnityEngine;


namespace UnityEngine.Networking
{
  public class PhotonSocket
  {
    private static int nextID = 1;
    
    public int id;
    public int playerID;
    public string address;
    public int port;

    public PhotonSocket(string address, int port)
    {
      this.address = address;
      this.port = port;
      this.id = nextID++;
    }
  }
}
