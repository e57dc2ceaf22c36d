/*
 * Emulates a UNET transport on top of Photon room events. Hosts are PhotonSocket records, and
 * connections are keyed by the remote Photon actor number, which is also the connection id handed
 * to callers. Adding a host with a nonzero port publishes this actor as serverPlayerId in the room
 * properties. A client's Connect sends a connect event to that actor, whose handler creates the
 * matching connection and queues a ConnectEvent. Incoming events are queued by OnDataReceived and
 * handed out in order by ReceiveFromHost, and data payloads carry their channel in a leading byte.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Net;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
  public partial class PhotonTransportLayer: AbstractTransportLayer
  {
    private const byte CONNECT_MESSAGE = 153;
    private const byte DISCONNECT_MESSAGE = 154;
    private const byte DATA_MESSAGE = 155;
    private const byte LEAVE_MESSAGE = 254;

    private PhotonClient client;
    /// <summary>
    /// Photon event codes outside this list are ignored by OnDataReceived.
    /// </summary>
    private readonly int[] validEvents = { DATA_MESSAGE, CONNECT_MESSAGE, DISCONNECT_MESSAGE, LEAVE_MESSAGE };

    private Dictionary<int, PhotonSocket> hosts = new Dictionary<int, PhotonSocket>();
    /// <summary>
    /// Keyed by remote actor number; a second connect from the same actor replaces the earlier
    /// entry.
    /// </summary>
    private Dictionary<int, PhotonConnection> connections = new Dictionary<int, PhotonConnection>();

    /// <summary>
    /// Set by Connect; the next accepted data event then produces a synthetic ConnectEvent queued
    /// ahead of it.
    /// </summary>
    private bool waitingForServerAck = false;
    /// <summary>
    /// Id of the host added with a nonzero port; 0 means none, since host ids start at 1.
    /// </summary>
    private int serverHostId = 0;

    /// <summary>
    /// Pending events in arrival order; only index 0 is read.
    /// </summary>
    private List<MessageInfo> messages = new List<MessageInfo>();
    
    private class MessageInfo
    {
      public int remotePlayerId;
      public int channel;
      public PhotonSocket host;
      public PhotonConnection conn;
      public byte[] data = new byte[0];
      public NetworkEventType eventType = NetworkEventType.Nothing;

      /// <summary>
      /// Reads payload bytes 2 and 3 as a little-endian short, so bytes 2 and 3 of 0x2F and 0x00
      /// give 47. Shorter payloads give -1.
      /// </summary>
      public short getMsgType()
      {
        if(data.Length >= 4)
        {
          short output = data[2];
          output |= (short)(data[3] << 8);
          return output;
        }
        
        return -1;
      }
    }

    public PhotonTransportLayer(PhotonClient client): base()
    {
      this.client = client;
      this.client.OnEventAction += OnDataReceived;
    }

    public override bool IsStarted
    {
      get {
        // Started means the Photon client is connected and ready, independent of Init.
        return client.IsConnectedAndReady;
      }
    }

    void testStartCondition ()
    {
      if (!IsStarted)
        throw new Exception ("PhotonTransportLayer not started");
    }

    public override void Init()
    {
      Init(null);
    }

    public override void Init(GlobalConfig config)
    {
      // While connected, Init leaves the queue and connections untouched.
      if (IsStarted) {
        return;
      }
      
      messages.Clear();
      connections.Clear();
      waitingForServerAck = false;

      if (config != null) {
        NetworkTransport.Init(config);
      } else {
        NetworkTransport.Init();
      }
    }

    public override int AddHost(HostTopology topology)
    {
      return AddHost(topology, 0);
    }

    public override int AddHost(HostTopology topology, int port)
    {
      return AddHost(topology, port, null);
    }
    
    public override int AddHost(HostTopology topology, int port, string ip)
    {
      testStartCondition ();
      ip = ip == null ? "127.0.0.1" : ip;
      PhotonSocket host = new PhotonSocket(ip, port);
      host.playerID = client.LocalPlayer.ID;

      // A nonzero port marks the server host and publishes this actor as the server. A later
      // nonzero-port host replaces both.
      if (port != 0)
      {
        serverHostId = host.id;
        RegisterServerInPhoton();
      }

      hosts.Add(host.id, host);

      return host.id;
    }

    void RegisterServerInPhoton()
    {
      // Outside a room nothing is published, so clients find no server.
      if (client.CurrentRoom != null)
      {
        Hashtable roomProps = client.CurrentRoom.CustomProperties;
        if (!roomProps.ContainsKey("serverPlayerId"))
        {
          roomProps.Add("serverPlayerId", client.LocalPlayer.ID);
        }
        else
        {
          roomProps["serverPlayerId"] = client.LocalPlayer.ID;
        }

        client.CurrentRoom.SetCustomProperties(roomProps, null, null);
      }
    }

    public override int AddWebsocketHost(HostTopology topology, int port)
    {
      return 0;
    }

    public override int AddWebsocketHost(HostTopology topology, int port, string ip)
    {
      return 0;
    }

    /// <summary>
    /// Needs a current room. Returns the server actor number as the connection id, or -1 with error
    /// 1 when no serverPlayerId is published.
    /// </summary>
    public override int Connect(int clientId, string serverIp, int serverPort, int exceptionConnectionId, out byte error)
    {
      // client 
      testStartCondition ();
      // find the server
      PhotonConnection server = GetServerData();
      error = 0;

      RaiseEventOptions raiseEventOptions = new RaiseEventOptions();
      
      int serverPlayerId = server.remotePlayerId;
      if (serverPlayerId == -1)
      {
        Debug.Log("server not found");
        error = 1;
        return -1;
      }
      
      waitingForServerAck = true;
      Logger.logDebug("Server ID: {0}", serverPlayerId);
      raiseEventOptions.TargetActors = new int[]{serverPlayerId};
      // Empty reliable event sent only to the server actor, which answers in OnDataReceived by
      // creating its side of the connection.
      client.OpRaiseEvent(CONNECT_MESSAGE, new byte[]{}, true, raiseEventOptions);

      PhotonConnection newConn = new PhotonConnection();

      newConn.localPlayerId = client.LocalPlayer.ID;
      newConn.remotePlayerId = serverPlayerId;
      newConn.remotePort = serverPort;
      if (!connections.ContainsKey(newConn.remotePlayerId))
      {
        connections.Add(newConn.remotePlayerId, newConn);
      }
      else
      {
        connections[newConn.remotePlayerId] = newConn;
      }

      // clientId must be a host id from AddHost; an unknown id throws KeyNotFoundException.
      newConn.host = hosts[clientId];
      return newConn.remotePlayerId;
    }

    /// <summary>
    /// Builds an unregistered record holding only the published server actor number, or -1 when
    /// none is published; its host is null.
    /// </summary>
    PhotonConnection GetServerData()
    {
      PhotonConnection server = new PhotonConnection();
      server.remotePlayerId = -1;

      Hashtable roomProps = client.CurrentRoom.CustomProperties;
      if (roomProps.ContainsKey("serverPlayerId"))
      {
        server.remotePlayerId = (int)roomProps["serverPlayerId"];
      }

      return server;
    }
    
    public override int ConnectToNetworkPeer(int hostId, string address, int port, int exceptionConnectionId, int relaySlotId, NetworkID network, SourceID source, NodeID node, out byte error)
    {
      return Connect(hostId, address, port, exceptionConnectionId, out error);
    }

    public override int ConnectToNetworkPeer(int hostId, string address, int port, int exceptionConnectionId, int relaySlotId, NetworkID network, SourceID source, NodeID node, int bytesPerSec, float bucketSizeFactor, out byte error)
    {
      return ConnectToNetworkPeer(hostId, address, port, exceptionConnectionId, relaySlotId, network, source, node, out error);
    }

    public override bool Send(int hostId, int connectionId, int channelId, byte[] bytes, int numBytes, out byte error)
    {
      testStartCondition();
      error = 0;
      RaiseEventOptions raiseEventOptions = new RaiseEventOptions();
      raiseEventOptions.SequenceChannel = (byte)channelId;
      raiseEventOptions.TargetActors = new int[] { connectionId };

      // Frame is one channel byte followed by the payload, so 3 bytes on channel 2 become {2, b0,
      // b1, b2}. numBytes must not exceed bytes.Length.
      byte[] finalBuffer = new byte[numBytes+1];
      finalBuffer[0] = (byte)channelId;
      Array.Copy(bytes, 0, finalBuffer, 1, numBytes);
  
      // connectionId is used directly as the target actor number.
      return client.OpRaiseEvent(DATA_MESSAGE, finalBuffer, true, raiseEventOptions);
    }

    public void OnDataReceived(EventData eventData)
    {
      if (!validEvents.Contains(eventData.Code)) {
        return;
      }

      // The sender's actor number becomes the connection id seen by the caller.
      int playerId = (int)eventData.Parameters[ParameterCode.ActorNr];
      byte[] content = new byte[0];
      if (eventData.Parameters.ContainsKey(ParameterCode.CustomEventContent))
      {
        content = eventData.Parameters[ParameterCode.CustomEventContent] as byte[] ?? new byte[0];
      }

      MessageInfo newMessage = new MessageInfo();
      newMessage.remotePlayerId = playerId;

      switch (eventData.Code) {
        case DATA_MESSAGE:
          // An empty data event has no channel byte and is dropped.
          if (content.Length < 1)
          {
            return;
          }
          byte[] payload = new byte[content.Length-1];
          newMessage.channel = content[0];
          Array.Copy(content, 1, payload, 0, content.Length-1);
          newMessage.data = payload;

          // Data from an actor with no connection entry is discarded, not buffered.
          if (connections.ContainsKey(playerId)) {
            newMessage.conn = connections[playerId];
            newMessage.host = newMessage.conn.host;
          } else {
            // if we dont have a connection to the sender yet, wait
            return;
          }
          
          newMessage.eventType = NetworkEventType.DataEvent;

          // waiting for MessageType.Connect
          if (waitingForServerAck)
          {
            waitingForServerAck = false;

            // Whichever actor sends the first data after Connect counts as the acknowledgement.
            // Its ConnectEvent has no data and is queued before the data event appended at the end
            // of the method.
            MessageInfo info = new MessageInfo();
            info.eventType = NetworkEventType.ConnectEvent;
            info.remotePlayerId = playerId;
            info.channel = content[0];
            if (connections.ContainsKey(playerId)) {
              info.conn = connections[playerId];
              info.host = info.conn.host;
            }

            messages.Add(info);
          }

          break;

        case CONNECT_MESSAGE:
          // add this client as new connection
          newMessage.eventType = NetworkEventType.ConnectEvent;
          // On the server this binds the sender to the server host and fills the message's host
          // and connection.
          CreateConnection(newMessage);
          break;

        case DISCONNECT_MESSAGE:
        case LEAVE_MESSAGE:
          Logger.logDebug("Disconnected from {0}", playerId);
          // tell application layer we disconnected
          newMessage.eventType = NetworkEventType.DisconnectEvent;

          PhotonConnection server = GetServerData();
          // Disconnect and leave events pass only when they come from the published server actor.
          if (playerId == server.remotePlayerId)
          {
            Logger.logDebug("Master client is leaving, so also leaving");
            // Master client is leaving !
            newMessage.remotePlayerId = server.remotePlayerId;
            // Without a stored connection the unregistered server record is used; its host is
            // null, so the event is dropped below.
            newMessage.conn = connections.ContainsKey(playerId) ? connections[playerId] : server;
            newMessage.host = newMessage.conn.host;
            if (newMessage.host == null)
            {
              // no connection to the server was made from here: nothing to disconnect
              return;
            }
          }
          else
          {
            return;
          }

          break;
        default:
          break;
      }
      
      messages.Add(newMessage);
    }

    public override NetworkEventType ReceiveFromHost(int hostId, out int connectionId, out int channelId, byte[] msgInBuffer, int maxBroadcastMsgSize, out int receivedSize, out byte error)
    {
      testStartCondition();
      channelId = 0;
      error = 0;
      connectionId = 0;
      receivedSize = 0;

      if (messages.Count == 0)
      {
        return NetworkEventType.Nothing;
      }

      MessageInfo info = messages[0];

      // Only the head of the queue is examined. A message for another host stays queued and holds
      // back everything behind it until that host polls.
      if (info.host.id != hostId)
      {
        return NetworkEventType.Nothing;
      }

      connectionId = info.remotePlayerId;
      channelId = info.channel;
      
      receivedSize = info.data.Length;
      // msgInBuffer must hold info.data.Length bytes, or CopyTo throws.
      info.data.CopyTo(msgInBuffer, 0);
      messages.RemoveAt(0);

      return info.eventType;
    }

    public override void Shutdown()
    {
      hosts.Clear();
      connections.Clear();
      messages.Clear();
    }

    public override bool RemoveHost(int hostId)
    {
      // if we're removing the "server" host
      if (hostId == serverHostId && client.CurrentRoom != null)
      {
        // remove the server player ID from roomprops (a null value removes it for the whole room)
        Hashtable roomProps = client.CurrentRoom.CustomProperties;
        roomProps["serverPlayerId"] = null;
        client.CurrentRoom.SetCustomProperties(roomProps, null, null);
        Debug.Log("removed server player ID");
      }

      hosts.Remove(hostId);

      // Reports success even for an unknown id.
      return true;
    }

    public override void Disconnect(int hostId, int connectionId, out byte error)
    {
      testStartCondition();
      Logger.logDebug("Disconnecting");
      RaiseEventOptions raiseEventOptions = new RaiseEventOptions();
      raiseEventOptions.TargetActors = new int[] { connectionId };
      // The peer is told before the connection is forgotten locally. Service sends the event right
      // away and may dispatch incoming events, so OnDataReceived can run before this returns.
      client.OpRaiseEvent(DISCONNECT_MESSAGE, new byte[]{}, true, raiseEventOptions);
      connections.Remove(connectionId);

      error = 0;
      
      client.Service();
    }

    public override string GetConnectionInfo(int hostId, int connectionId, out int port, out ulong network, out ushort dstNode, out byte error)
    {
      string address = "";
      NetworkID netID;
      NodeID nodeID;
      GetConnectionInfo(hostId, connectionId, out address, out port, out netID, out nodeID, out error);
      // Narrows the NetworkID and NodeID into the raw numeric out parameters.
      network = (ulong)netID;
      dstNode = (ushort)nodeID;
      return address;
    }

    public override int GetCurrentRtt(int hostId, int connectionId, out byte error)
    {
      error = 0;
      // Reports twice the Photon peer's RoundTripTime; error is always 0.
      return client.loadBalancingPeer.RoundTripTime * 2;
    }

    public override NetworkEventType ReceiveRelayEventFromHost(int hostId, out byte error)
    {
      error = 0;
      return NetworkEventType.Nothing;
    }

    /// <summary>
    /// Requires a server host, because with serverHostId still 0 the hosts lookup throws
    /// KeyNotFoundException. Each call takes the next shared port number, so the first connection
    /// gets 1024 and the next 1025.
    /// </summary>
    int CreateConnection(MessageInfo info)
    {
      Logger.logDebug("Create connection with server :: ID -> {0}", serverHostId);
      PhotonConnection conn = new PhotonConnection();
      
      conn.localPlayerId = client.LocalPlayer.ID;
      conn.remotePlayerId = info.remotePlayerId;
      conn.host = hosts[serverHostId];
      
      info.host = conn.host;
      info.conn = conn;
      
      conn.remotePort = PhotonConnection.nextPort++;
      if (!connections.ContainsKey(conn.remotePlayerId))
      {
        connections.Add(conn.remotePlayerId, conn);
      }
      else
      {
        connections[conn.remotePlayerId] = conn;
      }

      return conn.remotePlayerId;
    }

    public override int ConnectEndPoint(int hostId, EndPoint endPoint, int exceptionConnectionId, out byte error)
    {
      error = 0;
      return 0;
    }
    
    public override bool DoesEndPointUsePlatformProtocols(EndPoint endPoint)
    {
      return false;
    }
    
    public override void SetPacketStat(int direction, int packetStatId, int numMsgs, int numBytes)
    {
    }
  }
}
