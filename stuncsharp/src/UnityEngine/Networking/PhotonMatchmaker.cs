/*
 * Implements the UNET matchmaking calls on top of Photon rooms and connects players either by STUN
 * hole punching or through a relay. Start builds a PhotonClient from the shared config, hooks its
 * event, state and response callbacks, registers it with StunAPI and switches the transport to
 * Photon; Update pumps StunAPI and the NAT servers, while FixedUpdate pumps the client. A match's
 * NetworkID is the room's hash code, and each room created here carries a domain property used for
 * listing and checks. A join completes only after StunAPI reports a punched socket or a relay
 * through receiveChannel: the host then listens on that port and sends CONN_PUNCH, and the joiner
 * reports success once both its own socket and that event have arrived, in either order.
 */
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using stuncsharp;

using System;

namespace UnityEngine.Networking
{
    namespace Match
    {
        /// <summary>
        /// Custom event codes raised over Photon.
        /// </summary>
        public class MessageCode
        {
            public const byte GUID = 156;

            /// <summary>
            /// The event the host sends to one joiner, carrying the port the host is listening on.
            /// </summary>
            public const byte CONN_PUNCH = 157;
        }
    }
}

namespace UnityEngine.Networking.Match
{
    public class RoomKeys
    {
        /// <summary>
        /// Room property holding the actor number of the master client that joined the room,
        /// checked whenever a player leaves.
        /// </summary>
        public const string ORIGINAL_MASTER = "original_master";

        /// <summary>
        /// Room property holding the request domain as a long; it is always exposed to the lobby so
        /// listings can filter on it.
        /// </summary>
        public const string DOMAIN_KEY = "domain";
    }

    public class PhotonMatchmaker : CustomMatchmaker
    {
        /// <summary>
        /// One NATServer per punched joiner on the host side, updated every frame and stopped on
        /// destroy.
        /// </summary>
        private List<NetworkServerSimple> natServers = new List<NetworkServerSimple>();

        /// <summary>
        /// Page size ListMatches uses when the caller passes zero or less.
        /// </summary>
        public const int DEFAULT_PAGE_SIZE = 20;

        public UnityEngine.Networking.PhotonClient client;
        public UnityEngine.Networking.PhotonThunderConfig config;

        /// <summary>
        /// Held from CreateMatch until the create response arrives, then called once and cleared.
        /// </summary>
        private NetworkMatch.DataResponseDelegate<MatchInfo> onMatchCreatedCallback;

        /// <summary>
        /// Held from JoinMatch until the join fails, the punch completes or a relay is reported,
        /// then called once and cleared.
        /// </summary>
        private NetworkMatch.DataResponseDelegate<MatchInfo> onJoinedMatchCallback;

        private UnityEngine.Networking.PhotonNetworkManager manager;

        /// <summary>
        /// Built by the joiner once its punched socket is ready, and consumed when CONN_PUNCH
        /// arrives.
        /// </summary>
        private PhotonMatchInfo lastMatchInfo;

        private EventData earlyPunchEvent; // the host's CONN_PUNCH that came before this side's own punch ended

        /// <summary>
        /// The manager's networkPort, saved before switching to the Photon transport and restored
        /// when switching back to UNET.
        /// </summary>
        private int lanPortBackup;

        private static string THUNDER_LOBBY_NAME = "ThunderLobby";

        public void Start()
        {
            lastMatchInfo = null;

            Application.runInBackground = true;
			// Reset here; it becomes PUNCH or RELAY only once a join goes through a channel.
			PhotonNetworkManager.currentConnectionType = PhotonThunderConnectionType.NONE;

            config = UnityEngine.Networking.PhotonUtils.getThunderConfig();
            manager = GetComponent<PhotonNetworkManager>();

            if (config != null)
            {
                if (config.useLocalServer)
                {
                    if (UnityEngine.Networking.PhotonUtils.validIP(config.localServerIp) && UnityEngine.Networking.PhotonUtils.validPort(config.localServerPort))
                    {
                        client = new UnityEngine.Networking.PhotonClient(config.localServerIp, config.localServerPort);
                    }
                    else
                    {
                        throw new Exception("Invalid Master Server IP address");
                    }
                }
                else
                {
                    client = new UnityEngine.Networking.PhotonClient(config.appId, config.currentRegion);
                }

                client.OnEventAction += handlerEventAction;
                client.OnStateChangeAction += handlerStateChanged;
                client.OnOpResponseAction += handlerOperationResponse;

                // receiveChannel receives each channel StunAPI sets up with another player,
                // whether punched or relayed.
                StunAPI.registerClient(client, receiveChannel);
                // StunAPI is told from the config whether to relay instead of punching.
                StunAPI.SetRelay(config.connectionType == PhotonThunderConnectionType.RELAY);

                // UNET traffic goes through Photon from here until a punched client switches back.
                loadPhotonTransportLayer();
            }
            else
            {
                throw new Exception("ThunderConfig file not found");
            }
        }

        public void Update()
        {
            StunAPI.Service();
            natServers.ForEach((NetworkServerSimple server)=> 
            {
                server.Update();
            });
        }

        public void FixedUpdate()
        {
            // Photon callbacks, including the matchmaking responses below, are dispatched from
            // this call.
            client.Update();
        }

        public void OnApplicationQuit()
        {
            client.CleanUp();
        }

        public override void loadUnetTransportLayer()
        {
            Debug.Log("Loading Unet Transport Layer");
            manager.networkPort = lanPortBackup;
            // The current layer is shut down before it is replaced, then the adapter is
            // reinitialized with the new one.
            TransportAdapter.transportLayer.Shutdown();
            TransportAdapter.transportLayer = new UnityTransportLayer();
            TransportAdapter.Init();
        }

        public void loadPhotonTransportLayer()
        {
            Debug.Log("Loading Photon Transport Layer");
            // Saved here because loadUnetTransportLayer puts this port back.
            lanPortBackup = manager.networkPort;
            TransportAdapter.transportLayer.Shutdown();
            TransportAdapter.transportLayer = new PhotonTransportLayer(client);
            TransportAdapter.Init();
        }

        public void OnDestroy()
        {
            Logger.logDebug("Destroying PhotonMatchMaker");

			PhotonNetworkManager.currentConnectionType = PhotonThunderConnectionType.NONE;

            // Leaves the room and the lobby before disconnecting, then stops each NAT server and
            // restores the UNET transport.
            client.OpLeaveRoom();
            client.OpLeaveLobby();
            client.Disconnect();
            client = null;
            natServers.ForEach((NetworkServerSimple server) => server.Stop());
            loadUnetTransportLayer();
        }

        private void handlerOperationResponse(OperationResponse response)
        {
            bool success = response.ReturnCode == 0;
            // An ID of -1 means the local player has no actor number yet.
            bool noPeer = client.LocalPlayer.ID == -1;
            bool isHost = client.LocalPlayer.IsMasterClient;

            if (!success)
            {
                Logger.logDebug("Operation {0} failed. Reason {1}", response.OperationCode, response.DebugMessage);
            }

            // Successful responses are ignored while there is no actor number, but failures still
            // reach the callbacks below.
            if (noPeer && success)
                return;

            switch (response.OperationCode)
            {
                case OperationCode.CreateGame:
                    {
                        Logger.logDebug("Operation {0}. Creating Game.", response.OperationCode);

                        if (onMatchCreatedCallback != null)
                        {
                            // Match info reads the current room, so it is built only on success.
                            PhotonMatchInfo mInfo = success ? createMatchInfo(false) : null;

                            onMatchCreatedCallback(success, response.DebugMessage, mInfo);
                            onMatchCreatedCallback = null;
                        }

                        break;
                    }
                case OperationCode.JoinGame:
                    {
                        Logger.logDebug("Operation {0}. Join Game.", response.OperationCode);

                        // A successful join isn't reported here: the callback waits for
                        // receiveChannel, which completes it after a relay or a punch.
                        if (!success && onJoinedMatchCallback != null)
                        {
                            onJoinedMatchCallback(false, response.DebugMessage, null);
                            onJoinedMatchCallback = null;
                        }

                        break;
                    }
            }
        }

        private void handlerEventAction(EventData eventData)
        {
            bool isHost = client.LocalPlayer.IsMasterClient;

            switch (eventData.Code)
            {
                case EventCode.Join:
                    int joinedId = (int)eventData.Parameters[ParameterCode.ActorNr];
                    Logger.logDebug("Someone joined the game with ID {0}", joinedId);
                    // When the room's master client is the one joining, its actor number is stored
                    // as ORIGINAL_MASTER so the Leave case can recognise the first host.
                    if (client.CurrentRoom.MasterClientId == joinedId)
                    {
                        Logger.logDebug("Master client joined");
                        Hashtable roomProps = client.CurrentRoom.CustomProperties;
                        roomProps.Add(RoomKeys.ORIGINAL_MASTER, joinedId);
                        client.CurrentRoom.SetCustomProperties(roomProps);
                    }
                    break;
                case MessageCode.CONN_PUNCH:
                    {
                        // The port is only logged; the join uses the address and port that StunAPI
                        // already gave to handlerPunch.
                        int port = (int)eventData.Parameters[ParameterCode.CustomEventContent];
                        // If lastMatchInfo is set, this side's punch finished first and the join
                        // completes now; otherwise the event is kept and replayed by handlerPunch.
                        if (lastMatchInfo != null && onJoinedMatchCallback != null)
                        {
                            Logger.logDebug("Remote connection msg received from host within port {0}", port);
                            onJoinedMatchCallback(true, "", lastMatchInfo);
                            onJoinedMatchCallback = null;
                            lastMatchInfo = null;
                        }
                        else if (onJoinedMatchCallback != null)
                        {
                            earlyPunchEvent = eventData;
                        }
                        break;
                    }
                case EventCode.Leave:
                    int leftId = (int)eventData.Parameters[ParameterCode.ActorNr];
                    Logger.logDebug("Someone is leaving the game with ID {0}", leftId);

                    Hashtable roomProperties = client.CurrentRoom.CustomProperties;
                    // TryGetValue overwrites the -1 and leaves null when the key is absent, so the
                    // null check is what guards the cast.
                    object originalMaster = -1;
                    roomProperties.TryGetValue(RoomKeys.ORIGINAL_MASTER, out originalMaster);
                    // When the original host leaves, this side stops its UNET host and client as
                    // well.
                    if (originalMaster != null && leftId == (int)originalMaster)
                    {
                        Logger.logDebug("Master client is leaving, so also leaving");
                        manager.StopHost();
                    }
                    break;
            }
        }

        private void handlerStateChanged(ClientState clientState)
        {
            // Each arrival at the master server joins the lobby, so RoomInfoList gets filled for
            // ListMatches and JoinMatch.
            if (clientState != ClientState.ConnectedToMaster)
                return;

            client.OpJoinLobby(new TypedLobby(THUNDER_LOBBY_NAME, LobbyType.Default));
        }

        public override Coroutine CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForMatch, int requestDomain, NetworkMatch.DataResponseDelegate<MatchInfo> callback, Dictionary<string, long> matchAttributes = null, List<string> advertiseAttributes = null)
        {
            Logger.logDebug("Creating room {0} with size {1}", matchName, matchSize);

            // Throws instead of calling the callback when the client isn't ready.
            if (!client.ready)
                throw new Exception("Client is not ready");

            List<string> customFilters = new List<string>();

            RoomOptions options = new RoomOptions();
            // The size is cast to a byte, so 300 would become 44.
            options.MaxPlayers = (byte)matchSize;
            options.IsVisible = matchAdvertise;
            options.IsOpen = true;
            options.CustomRoomProperties = new Hashtable();

            if (matchAttributes != null && matchAttributes.Count > 0)
            {
                foreach (KeyValuePair<string, long> match in matchAttributes)
                {
                    options.CustomRoomProperties[match.Key] = match.Value;
                    // Only attributes named in advertiseAttributes are exposed to the lobby; the
                    // others are set on the room only.
                    if(advertiseAttributes != null && advertiseAttributes.Contains(match.Key))
                        customFilters.Add(match.Key);
                }
            }

            customFilters.Add(RoomKeys.DOMAIN_KEY);
            options.CustomRoomPropertiesForLobby = customFilters.ToArray();
            // The domain is stored as a long, which matches the long casts in DestroyMatch,
            // SetMatchAttributes and createMatchInfo.
            options.CustomRoomProperties[RoomKeys.DOMAIN_KEY] = (long)requestDomain;

            if (options.CustomRoomProperties != null && options.CustomRoomProperties.Count > 0)
                Logger.logDebug("Creating match with properties: {0}", options.CustomRoomProperties);

            client.OpCreateRoom(matchName, options, TypedLobby.Default);
            // Setting the callback after sending still works, because the response is dispatched
            // only in a later client.Update.
            onMatchCreatedCallback = callback;
            // No coroutine is returned; the callback is the only result.
            return null;
        }

        public override Coroutine DestroyMatch(UnityEngine.Networking.Types.NetworkID netId, int requestDomain, NetworkMatch.BasicResponseDelegate callback)
        {
            bool success = true;
            string extendedInfo = null;

            if (!client.ready)
            {
                success = false;
                extendedInfo = "Not connected and/or ready to Photon.";
            }
            else if (!client.LocalPlayer.IsMasterClient)
            {
                success = false;
                extendedInfo = "Only the host player can destroy a match";
            }
            else
            {
                Room room = client.CurrentRoom;

                if (room == null)
                {
                    success = false;
                    extendedInfo = "Not in a room.";
                }
                else if (!((UnityEngine.Networking.Types.NetworkID)room.GetHashCode()).Equals(netId))
                {
                    success = false;
                    extendedInfo = "Given NetworkID doesn' match the current room id and it's not possible to destroy another match without joining it.";
                }
                else
                {
                    long domain = (long)room.CustomProperties[RoomKeys.DOMAIN_KEY];
                    if (requestDomain != domain)
                    {
                        success = false;
                        extendedInfo = "The requestDomain doesn' match the current room domain and it's not possible to destroy anothe match without joining it.";
                    }
                    else
                    {
                        // Destroying only closes and hides the room; the players inside stay.
                        room.IsOpen = room.IsVisible = false;
                    }
                }
            }

            if (callback != null)
                callback(success, extendedInfo);

            return null;
        }

        public override Coroutine JoinMatch(UnityEngine.Networking.Types.NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForClient, int requestDomain, NetworkMatch.DataResponseDelegate<MatchInfo> callback)
        {
            Debug.Log("PhotonMatchmaker :: JoinMatch");

            if (!client.ready)
            {
                if (callback != null)
                    callback(false, "Not connected and/or ready to Photon.", null);
                return null;
            }

            // The room is looked up in the lobby list, so only rooms seen in the lobby can be
            // joined.
            RoomInfo room = findRoomByNetId(netId);

            if (room == null)
            {
                if (callback != null)
                    callback(false, "No listed match has the given NetworkID.", null);
				return null;
            }

            if (!room.IsOpen)
            {
                if (callback != null)
                    callback(false, "The match is closed.", null);
                return null;
            }

            client.OpJoinRoom(room.Name, null);
            onJoinedMatchCallback = callback;
            // Clears any punch event left over from an earlier join.
            earlyPunchEvent = null;
            return null;
        }

        public override Coroutine ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults, int eloScoreTarget, int requestDomain, NetworkMatch.DataResponseDelegate<List<MatchInfoSnapshot>> callback, Dictionary<string, long> matchFilterAttributes = null)
        {
            if (!client.ready)
                throw new Exception("Client is not ready");

            if (matchFilterAttributes == null)
                matchFilterAttributes = new Dictionary<string, long>();

            // The domain is always added as a filter, so only rooms with the same domain are
            // listed; the caller's map is changed in place.
            matchFilterAttributes[RoomKeys.DOMAIN_KEY] = requestDomain;

            List<MatchInfoSnapshot> availableMatches = new List<MatchInfoSnapshot>();
            PhotonMatchInfoSnapshot snapshot;

            foreach (KeyValuePair<string, RoomInfo> roomEntry in client.RoomInfoList)
            {
                RoomInfo room = roomEntry.Value;

                if (!room.IsVisible)
                    continue;

                if (!string.IsNullOrEmpty(matchNameFilter))
                {
                    // Case-insensitive substring match: the filter "ar" keeps a room named
                    // "Arena".
                    bool nameMatches = room.Name.IndexOf(matchNameFilter, System.StringComparison.OrdinalIgnoreCase) >= 0;
                    if (!nameMatches)
                    {
						continue;
                    }
                }

                if (matchFilterAttributes != null && matchFilterAttributes.Count > 0)
                {
                    // Every filter key must exist on the room with an equal value.
                    if (!matchProperties(room, matchFilterAttributes, Comparison.EQUAL))
                    {
                        continue;
                    }
                }

                snapshot = new PhotonMatchInfoSnapshot();

                snapshot.setCurrentSize(room.PlayerCount);
                snapshot.setMaxSize(room.MaxPlayers);
                snapshot.setName(room.Name);
                // The same hash code is matched again by findRoomByNetId when joining.
                snapshot.setNetworkId((UnityEngine.Networking.Types.NetworkID)room.GetHashCode());
                snapshot.setPrivate(room.IsOpen && !room.IsVisible);

                snapshot.setDirectConnectInfos(new List<MatchInfoSnapshot.MatchInfoDirectConnectSnapshot>());
                snapshot.setMatchAttributes(new Dictionary<string, long>());

                string key;
                long val;
                // Copies every property except the domain, casting each value to long as
                // CreateMatch writes them.
                foreach (object keyObj in room.CustomProperties.Keys)
                {
                    key = (string)keyObj;
                    if (key.Equals(RoomKeys.DOMAIN_KEY))
                        continue;

                    val = (long)room.CustomProperties[key];
                    snapshot.matchAttributes.Add(key, val);
                }

                availableMatches.Add(snapshot);
            }

            int index = 0;
            int count = resultPageSize;

            if (count <= 0)
                count = DEFAULT_PAGE_SIZE;

            // Pages are zero-based: with a page size of 20 and page 2, listing starts at index 40;
            // a negative page acts as page 0.
            if (startPageNumber > 0)
                index = count * startPageNumber;

            // Clamping keeps GetRange in bounds: with 45 matches and index 40, count becomes 5;
            // with 30 matches, index becomes 30 and count 0, giving an empty page.
            index = Math.Min(index, availableMatches.Count);
            count = Math.Min(count, availableMatches.Count - index);
            availableMatches = availableMatches.GetRange(index, count);

            // Results come only from the cached lobby list, so the callback runs before this
            // method returns.
            callback(true, "", availableMatches);
            return null;
        }

        public override Coroutine DropConnection(UnityEngine.Networking.Types.NetworkID netId, UnityEngine.Networking.Types.NodeID dropNodeId, int requestDomain, NetworkMatch.BasicResponseDelegate callback)
        {
            bool success = true;
            string extendedInfo = null;

            if (!client.ready)
            {
                success = false;
                extendedInfo = "Not connected and/or ready to Photon.";
            }
            else if (!client.LocalPlayer.IsMasterClient)
            {
                success = false;
                extendedInfo = "Only the host player can drop connections";
            }
            else
            {
                Room room = client.CurrentRoom;

                if (room == null)
                {
                    success = false;
                    extendedInfo = "Not in a room.";
                }
                else if (!((UnityEngine.Networking.Types.NetworkID)room.GetHashCode()).Equals(netId))
                {
                    success = false;
                    extendedInfo = "Given NetworkID doesn' match the current networkId and it's not possible to drop connection on another match without joining it.";
                }
                else if ((long)client.LocalPlayer.ID == (long)dropNodeId)
                {
                    client.OpLeaveRoom();
                }
                else
                {
                    success = false;
                    extendedInfo = "Only the host's own node can be dropped: Photon has no way to drop another player.";
                }
            }

            if (callback != null)
                callback(success, extendedInfo);

            return null;
        }

        public override Coroutine SetMatchAttributes(UnityEngine.Networking.Types.NetworkID networkId, bool isListed, int requestDomain, NetworkMatch.BasicResponseDelegate callback)
        {
            bool success = true;
            string extendedInfo = null;

            if (!client.ready)
            {
                success = false;
                extendedInfo = "Not connected and/or ready to Photon.";
            }
            else if (!client.LocalPlayer.IsMasterClient)
            {
                success = false;
                extendedInfo = "Only the host player can set match attributes on a match";
            }
            else
            {
                Room room = client.CurrentRoom;

                if (room == null)
                {
                    success = false;
                    extendedInfo = "Not in a room.";
                }
                else if (!((UnityEngine.Networking.Types.NetworkID)room.GetHashCode()).Equals(networkId))
                {
                    success = false;
                    extendedInfo = "Given NetworkID doesn' match the current room id and it's not possible to set match attributes on another match without joining it.";
                }
                else
                {
                    long domain = (long)room.CustomProperties[RoomKeys.DOMAIN_KEY];
                    if (requestDomain != domain)
                    {
                        success = false;
                        extendedInfo = "The requestDomain doesn' match the current room domain and it's not possible to set match attributes on anothe match without joining it.";
                    }
                    else
                    {
                        // isListed only toggles lobby visibility; the room stays open.
                        room.IsVisible = isListed;
                    }
                }
            }

            if (callback != null)
                callback(success, extendedInfo);

            return null;
        }

        /// <summary>
        /// Needs a current room that carries the domain property, so it is only called after a
        /// create succeeds or a channel is set up; relay records whether traffic goes through the
        /// relay.
        /// </summary>
        private PhotonMatchInfo createMatchInfo(bool relay)
        {
            PhotonMatchInfo matchInfo = new PhotonMatchInfo();

            matchInfo.setUsingRelay(relay);
            matchInfo.setAccessToken(new UnityEngine.Networking.Types.NetworkAccessToken(client.AuthValues.Token));
            matchInfo.setNodeId((UnityEngine.Networking.Types.NodeID)client.LocalPlayer.ID);
            matchInfo.setNetworkId((UnityEngine.Networking.Types.NetworkID)client.CurrentRoom.GetHashCode());
            // Unboxed as a long first, because the property holds a long, then narrowed to int.
            matchInfo.setDomain((int)(long)client.CurrentRoom.CustomProperties[RoomKeys.DOMAIN_KEY]);

            return matchInfo;
        }

        /// <summary>
        /// Returns false at the first missing or failing key, so an empty map matches every room.
        /// </summary>
        private bool matchProperties(RoomInfo room, Dictionary<string, long> properties, Comparison comparison)
        {
            foreach (KeyValuePair<string, long> match in properties)
            {
                string key = match.Key;
                long value = match.Value;

                if (!room.CustomProperties.ContainsKey(key))
                    return false;

                switch (comparison)
                {
                    case Comparison.EQUAL:
                        // Compares boxed values, so a room value of a numeric type other than long
                        // fails even when it is numerically equal.
                        if (!room.CustomProperties[key].Equals(value))
                            return false;
                        break;
                    case Comparison.GREATER_THAN:
                        if (!((long)room.CustomProperties[key] > value))
                            return false;
                        break;
                    case Comparison.LESS_THAN:
                        if (!((long)room.CustomProperties[key] < value))
                            return false;
                        break;
                }
            }

            return true;
        }

        private RoomInfo findRoomByNetId(UnityEngine.Networking.Types.NetworkID netId)
        {
            foreach (KeyValuePair<string, RoomInfo> roomEntry in client.RoomInfoList)
            {
                RoomInfo room = roomEntry.Value;
                // Uses the same hash-code NetworkID as ListMatches, and the first room with an
                // equal hash wins.
                UnityEngine.Networking.Types.NetworkID roomNetId = (UnityEngine.Networking.Types.NetworkID)room.GetHashCode();
                if (roomNetId == netId)
                {
                    return room;
                }
            }
            return null;
        }

        public override void startKeepAlive()
        {
            client.startKeepalive();
        }

        public override void stopKeepAlive()
        {
            client.stopKeepalive();
        }

        private void receiveChannel(UdpClient localSocket, IPEndPoint remoteEndPoint, int remotePlayerID)
        {
			// A null socket or endpoint means StunAPI fell back to the relay.
			if (localSocket != null && remoteEndPoint != null)
            {
				Logger.logInfo("UDP: {0}\nEndPoint: {1}\nID: {2}", localSocket.Client.LocalEndPoint, remoteEndPoint, remotePlayerID);
                int port = ((IPEndPoint)localSocket.Client.LocalEndPoint).Port;
                // The socket is closed to free its port, which handlerPunch reuses for the
                // NATServer or the UNET client.
                localSocket.Close();
                handlerPunch(port, remoteEndPoint, remotePlayerID);
            }
            else
            {
                handlerRelay();
            }
        }

        private void handlerPunch(int localPort, IPEndPoint remoteEndPoint, int remotePlayerID)
        {
            // Host side: listen on the punched port with a fresh UNET layer, then tell that one
            // joiner the port.
            if (client.LocalPlayer.IsMasterClient)
            {
                UnityTransportLayer tLayer = new UnityTransportLayer();
                tLayer.Init(manager.globalConfig);
                NATServer nat = new NATServer(tLayer);
                if (nat.Listen(localPort, NetworkServer.hostTopology))
                {
                    natServers.Add(nat);

                    Logger.logInfo("NATServer created. Listening on port: {0}", localPort);

                    RaiseEventOptions eventOptions = new RaiseEventOptions();
                    eventOptions.TargetActors = new int[] { remotePlayerID };
                    // Sent reliably and only to the joining actor, which completes its join when
                    // this arrives.
                    client.OpRaiseEvent(MessageCode.CONN_PUNCH, localPort, true, eventOptions);
                }
                else
                {
					Logger.logInfo("Couldn't create a NATServer to listen on port: {0}", localPort);
                }
            }
            else
            {
				Logger.logInfo("Client ready on port: {0}", localPort);

                // Joiner side: switch back to UNET and point the match info at the remote endpoint
                // through the punched local port.
                loadUnetTransportLayer();

                lastMatchInfo = createMatchInfo(false);
                lastMatchInfo.setAddress(remoteEndPoint.Address.ToString() + ":" + remoteEndPoint.Port.ToString());
                lastMatchInfo.setPort(localPort);
                PhotonNetworkManager.currentConnectionType = PhotonThunderConnectionType.PUNCH;
                // A CONN_PUNCH from the host that arrived before this point is replayed now that
                // lastMatchInfo is set, which completes the join.
                if (earlyPunchEvent != null)
                {
                    EventData punchEvent = earlyPunchEvent;
                    earlyPunchEvent = null;
                    handlerEventAction(punchEvent);
                }
            }
        }

        private void handlerRelay()
        {
            Debug.LogWarning("Handler Relay");
            // Only a joiner acts here; the host needs no action for a relay channel.
            if (!client.LocalPlayer.IsMasterClient)
            {

                PhotonMatchInfo matchInfo = createMatchInfo(true);

                PhotonNetworkManager.currentConnectionType = PhotonThunderConnectionType.RELAY;
                if (onJoinedMatchCallback != null)
                {
                    onJoinedMatchCallback(true, "", matchInfo);
                    onJoinedMatchCallback = null;
                }
            }
        }
    }
}
