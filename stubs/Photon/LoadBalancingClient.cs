// Stand-in for Photon's ExitGames.Client.Photon.LoadBalancing.LoadBalancingClient, speaking to the loopback Photon server stand-in (stubs/Server).
// Master-server path: Connect(address) -> authenticate -> ConnectedToMaster. Name-server path: ConnectToNameServer -> OpGetRegions,
// ConnectToRegionMaster(code) -> the name server hands out that region's master address -> ConnectedToMaster there.
// The room and game roles are played by the master server itself. Callbacks run only inside Service().
using System;
using System.Collections;
using System.Collections.Generic;
using PhotonStandIn;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public class LoadBalancingClient
    {
        private const int DefaultMasterPort = 5055;
        private const int DefaultNameServerPort = 5058;

        public LoadBalancingPeer loadBalancingPeer;

        /// <summary>Name server "host" or "host:port"; the environment variable PHOTON_NAMESERVER (e.g. 127.0.0.1:5058) replaces the vendor's default.</summary>
        public string NameServerHost = Environment.GetEnvironmentVariable("PHOTON_NAMESERVER") ?? "ns.exitgames.com";
        public string NameServerHttp = "http://ns.exitgames.com:80/photon/n";
        public string AppId;
        public AuthenticationValues AuthValues;
        public string[] AvailableRegions;
        public string[] AvailableRegionsServers;
        public Dictionary<string, RoomInfo> RoomInfoList = new Dictionary<string, RoomInfo>();

        public Action<EventData> OnEventAction;
        public Action<OperationResponse> OnOpResponseAction;
        public Action<ClientState> OnStateChangeAction;

        private ClientState state = ClientState.Uninitialized;
        private string cloudRegion;
        private string masterRedirect;
        private bool inLobby;

        public LoadBalancingClient(ConnectionProtocol protocol)
        {
            loadBalancingPeer = new LoadBalancingPeer(protocol);
            LocalPlayer = new Player(-1);
        }

        public ServerConnection Server { get; private set; }

        public DisconnectCause DisconnectedCause { get; protected set; }

        public Room CurrentRoom { get; private set; }

        public Player LocalPlayer { get; private set; }

        public ClientState State
        {
            get { return state; }
            protected set
            {
                if (state == value)
                    return;
                state = value;
                if (OnStateChangeAction != null)
                    OnStateChangeAction(value);
            }
        }

        /// <summary>True where rooms and lobbies can be used: on the master server, in a lobby or in a room.</summary>
        public bool IsConnectedAndReady
        {
            get
            {
                return loadBalancingPeer.IsConnected && (state == ClientState.ConnectedToMaster || state == ClientState.JoinedLobby
                    || state == ClientState.Joined || state == ClientState.ConnectedToGameserver);
            }
        }

        /// <summary>
        /// In this stub appVersion and nickName are ignored. The real client keeps the app version
        /// for authentication and gives the local player that nickname.
        /// </summary>
        public bool Connect(string masterServerAddress, string appId, string appVersion, string nickName, AuthenticationValues authValues)
        {
            AppId = appId;
            if (authValues != null)
                AuthValues = authValues;
            return ConnectTo(ServerConnection.MasterServer, ClientState.ConnectingToMasterserver, masterServerAddress, DefaultMasterPort);
        }

        public bool ConnectToNameServer()
        {
            cloudRegion = null;
            return ConnectTo(ServerConnection.NameServer, ClientState.ConnectingToNameServer, NameServerHost, DefaultNameServerPort);
        }

        /// <summary>Authenticates with the region on the name server (connecting to it first if needed), then goes to that region's master.</summary>
        public bool ConnectToRegionMaster(string region)
        {
            cloudRegion = region;
            if (Server == ServerConnection.NameServer && State == ClientState.ConnectedToNameServer && loadBalancingPeer.IsConnected)
                return Authenticate();
            return ConnectTo(ServerConnection.NameServer, ClientState.ConnectingToNameServer, NameServerHost, DefaultNameServerPort);
        }

        private bool ConnectTo(ServerConnection server, ClientState connecting, string address, int defaultPort)
        {
            if (string.IsNullOrEmpty(address))
                return false;
            masterRedirect = null;
            DisconnectedCause = DisconnectCause.None;
            Server = server;
            State = connecting;
            return loadBalancingPeer.Connect(address, defaultPort);
        }

        public void Disconnect()
        {
            masterRedirect = null;
            if (state == ClientState.Disconnected || state == ClientState.Uninitialized)
                return;
            State = ClientState.Disconnecting;
            loadBalancingPeer.Disconnect(true);
        }

        /// <summary>Dispatches what the connection received: status changes, operation responses and events, in arrival order.</summary>
        public void Service()
        {
            loadBalancingPeer.KeepAlive();
            object item;
            while (loadBalancingPeer.TryDequeue(out item))
            {
                if (item is StatusCode)
                {
                    OnStatusChanged((StatusCode)item);
                    continue;
                }
                WireMessage m = (WireMessage)item;
                if (m.Kind == WireMessage.Response)
                    OnOperationResponse(new OperationResponse { OperationCode = m.Code, ReturnCode = m.ReturnCode, DebugMessage = m.DebugMessage, Parameters = m.Parameters });
                else if (m.Kind == WireMessage.Event)
                    OnEvent(new EventData { Code = m.Code, Parameters = m.Parameters });
            }
        }

        public virtual void OnStatusChanged(StatusCode statusCode)
        {
            switch (statusCode)
            {
                case StatusCode.Connect:
                    if (Server == ServerConnection.NameServer)
                    {
                        State = ClientState.ConnectedToNameServer;
                        loadBalancingPeer.Enqueue(StatusCode.EncryptionEstablished);
                    }
                    else
                    {
                        Authenticate();
                    }
                    break;
                case StatusCode.EncryptionEstablished:
                    if (Server == ServerConnection.NameServer && State == ClientState.ConnectedToNameServer && cloudRegion != null)
                        Authenticate();
                    break;
                case StatusCode.ExceptionOnConnect:
                    DisconnectedCause = DisconnectCause.ExceptionOnConnect;
                    break;
                case StatusCode.DisconnectByServer:
                    DisconnectedCause = DisconnectCause.DisconnectByServer;
                    break;
                case StatusCode.Disconnect:
                    LeftRoom();
                    inLobby = false;
                    RoomInfoList.Clear();
                    if (masterRedirect != null)
                    {
                        ConnectTo(ServerConnection.MasterServer, ClientState.ConnectingToMasterserver, masterRedirect, DefaultMasterPort);
                    }
                    else
                    {
                        State = ClientState.Disconnected;
                    }
                    break;
            }
        }

        private bool Authenticate()
        {
            WireMessage op = new WireMessage(WireMessage.Request, WireMessage.OpAuthenticate);
            op.Parameters[WireMessage.PAppId] = AppId ?? "";
            if (Server == ServerConnection.NameServer)
                op.Parameters[WireMessage.PRegion] = cloudRegion;
            State = ClientState.Authenticating;
            return loadBalancingPeer.Send(op);
        }

        private void OnOperationResponse(OperationResponse response)
        {
            bool ok = response.ReturnCode == WireMessage.Ok;
            Dictionary<byte, object> p = response.Parameters;
            switch (response.OperationCode)
            {
                case WireMessage.OpAuthenticate:
                    if (!ok)
                    {
                        DisconnectedCause = response.ReturnCode == WireMessage.ErrInvalidRegion ? DisconnectCause.InvalidRegion : DisconnectCause.InvalidAuthentication;
                        loadBalancingPeer.Disconnect(true);
                    }
                    else if (Server == ServerConnection.NameServer)
                    {
                        masterRedirect = (string)p[WireMessage.PAddress];
                        loadBalancingPeer.Disconnect(true);
                    }
                    else
                    {
                        if (AuthValues == null)
                            AuthValues = new AuthenticationValues();
                        AuthValues.Token = (string)p[WireMessage.PToken];
                        State = ClientState.ConnectedToMaster;
                    }
                    break;
                case WireMessage.OpGetRegions:
                    if (ok)
                    {
                        AvailableRegions = (string[])p[WireMessage.PRegion];
                        AvailableRegionsServers = (string[])p[WireMessage.PAddress];
                    }
                    break;
                case WireMessage.OpJoinLobby:
                    inLobby = ok;
                    State = ok ? ClientState.JoinedLobby : ClientState.ConnectedToMaster;
                    break;
                case WireMessage.OpLeaveLobby:
                    inLobby = false;
                    RoomInfoList.Clear();
                    if (CurrentRoom == null)
                        State = ClientState.ConnectedToMaster;
                    break;
                case WireMessage.OpCreateGame:
                case WireMessage.OpJoinGame:
                    if (ok)
                        EnteredRoom(p);
                    else
                        State = inLobby ? ClientState.JoinedLobby : ClientState.ConnectedToMaster;
                    break;
                case WireMessage.OpLeave:
                    LeftRoom();
                    State = ClientState.ConnectedToMaster;
                    break;
            }
            if (OnOpResponseAction != null)
                OnOpResponseAction(response);
        }

        private void EnteredRoom(Dictionary<byte, object> p)
        {
            Room room = new Room(this, (string)p[WireMessage.PRoomName], (IDictionary)p[WireMessage.PGameProperties]);
            room.MasterClientId = (int)p[WireMessage.PMasterClientId];
            LocalPlayer.ID = (int)p[WireMessage.PActorNr];
            LocalPlayer.RoomReference = room;
            // Each player is created with only an actor number, and the properties sent under each
            // key are dropped. The real client also reads every player's custom properties into
            // its Player object.
            foreach (DictionaryEntry e in (IDictionary)p[WireMessage.PPlayerProperties])
            {
                int nr = (int)e.Key;
                room.Players[nr] = nr == LocalPlayer.ID ? LocalPlayer : new Player(nr) { RoomReference = room };
            }
            inLobby = false;
            CurrentRoom = room;
            State = ClientState.Joined;
        }

        private void LeftRoom()
        {
            CurrentRoom = null;
            LocalPlayer.ID = -1;
            LocalPlayer.RoomReference = null;
        }

        private void OnEvent(EventData evt)
        {
            Dictionary<byte, object> p = evt.Parameters;
            Room room = CurrentRoom;
            switch (evt.Code)
            {
                case WireMessage.EvJoin:
                    if (room != null)
                    {
                        int nr = (int)p[WireMessage.PActorNr];
                        if (!room.Players.ContainsKey(nr))
                            room.Players[nr] = new Player(nr) { RoomReference = room };
                        room.MasterClientId = (int)p[WireMessage.PMasterClientId];
                    }
                    break;
                case WireMessage.EvLeave:
                    if (room != null)
                    {
                        room.Players.Remove((int)p[WireMessage.PActorNr]);
                        room.MasterClientId = (int)p[WireMessage.PMasterClientId];
                    }
                    break;
                case WireMessage.EvPropertiesChanged:
                    // Only room properties (target actor 0) are applied in this stub. The real
                    // client also applies a player's changed properties when the target is that
                    // player's actor number.
                    if (room != null && (int)p[WireMessage.PTargetActorNr] == 0)
                        room.ApplyProperties((IDictionary)p[WireMessage.PProperties]);
                    break;
                case WireMessage.EvGameList:
                    RoomInfoList.Clear();
                    foreach (DictionaryEntry e in (IDictionary)p[WireMessage.PGameList])
                        RoomInfoList[(string)e.Key] = new RoomInfo((string)e.Key, (IDictionary)e.Value);
                    break;
            }
            if (OnEventAction != null)
                OnEventAction(evt);
        }

        private bool SendOp(byte code, Dictionary<byte, object> parameters)
        {
            WireMessage op = new WireMessage(WireMessage.Request, code);
            if (parameters != null)
                op.Parameters = parameters;
            return loadBalancingPeer.Send(op);
        }

        public bool OpGetRegions()
        {
            if (Server != ServerConnection.NameServer)
                return false;
            return SendOp(WireMessage.OpGetRegions, new Dictionary<byte, object> { { WireMessage.PAppId, AppId ?? "" } });
        }

        public bool OpJoinLobby(TypedLobby lobby)
        {
            if (lobby == null)
                lobby = TypedLobby.Default;
            if (!SendOp(WireMessage.OpJoinLobby, new Dictionary<byte, object> { { WireMessage.PLobbyName, lobby.Name ?? "" }, { WireMessage.PLobbyType, (byte)lobby.Type } }))
                return false;
            State = ClientState.JoiningLobby;
            return true;
        }

        public bool OpLeaveLobby()
        {
            return SendOp(WireMessage.OpLeaveLobby, null);
        }

        /// <summary>Creates a room; a lobby with no name puts it in the lobby this client is in.</summary>
        public bool OpCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby lobby)
        {
            if (!IsConnectedAndReady || CurrentRoom != null)
                return false;
            if (roomOptions == null)
                roomOptions = new RoomOptions();
            Hashtable props = new Hashtable();
            if (roomOptions.CustomRoomProperties != null)
                foreach (KeyValuePair<object, object> kv in roomOptions.CustomRoomProperties)
                    if (kv.Key is string)
                        props[kv.Key] = kv.Value;
            props[WireMessage.RMaxPlayers] = roomOptions.MaxPlayers;
            props[WireMessage.RIsOpen] = roomOptions.IsOpen;
            props[WireMessage.RIsVisible] = roomOptions.IsVisible;
            props[WireMessage.RLobbyProps] = roomOptions.CustomRoomPropertiesForLobby ?? new string[0];
            Dictionary<byte, object> p = new Dictionary<byte, object> { { WireMessage.PGameProperties, props } };
            if (roomName != null)
                p[WireMessage.PRoomName] = roomName;
            if (lobby != null && !string.IsNullOrEmpty(lobby.Name))
            {
                p[WireMessage.PLobbyName] = lobby.Name;
                p[WireMessage.PLobbyType] = (byte)lobby.Type;
            }
            if (!SendOp(WireMessage.OpCreateGame, p))
                return false;
            State = ClientState.Joining;
            return true;
        }

        public bool OpJoinRoom(string roomName, string[] expectedUsers = null)
        {
            // In this stub expectedUsers is ignored. The real client sends the expected users with
            // the join request so the server reserves their slots.
            if (!IsConnectedAndReady || CurrentRoom != null || roomName == null)
                return false;
            if (!SendOp(WireMessage.OpJoinGame, new Dictionary<byte, object> { { WireMessage.PRoomName, roomName } }))
                return false;
            State = ClientState.Joining;
            return true;
        }

        public bool OpLeaveRoom()
        {
            if (CurrentRoom == null || !SendOp(WireMessage.OpLeave, null))
                return false;
            State = ClientState.Leaving;
            return true;
        }

        /// <summary>Thread-safe: the server relays the event (content under 245, sender under 254) to the target actors, or to every other actor.</summary>
        public bool OpRaiseEvent(byte eventCode, object customEventContent, bool sendReliable, RaiseEventOptions raiseEventOptions)
        {
            // This stub ignores sendReliable and, of the options, uses only TargetActors. The real
            // client also honours reliability, Receivers, caching and interest groups.
            Dictionary<byte, object> p = new Dictionary<byte, object> { { WireMessage.PCode, eventCode }, { WireMessage.PData, customEventContent } };
            if (raiseEventOptions != null && raiseEventOptions.TargetActors != null)
                p[WireMessage.PActorList] = raiseEventOptions.TargetActors;
            return SendOp(WireMessage.OpRaiseEvent, p);
        }

        internal bool OpSetPropertiesOfRoom(Hashtable properties)
        {
            return SendOp(WireMessage.OpSetProperties, new Dictionary<byte, object> { { WireMessage.PProperties, properties } });
        }
    }
}
