// Stand-in for the Photon server (master, game and name server roles) on loopback TCP, speaking the wire format of the
// Photon client stand-in (stubs/Photon): authentication, lobbies with room lists, rooms with game properties,
// join/leave events, raised events relayed to target actors or the other actors, master client; as name server, the regions list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PhotonStandIn;

namespace StubServer
{
    public class PhotonServer
    {
        private class Peer
        {
            public TcpClient tcp;
            public NetworkStream stream;
            public int id;
            public string lobby;
            public Room room;
            public int actorNr;
        }

        private class Room
        {
            public string name, lobby;
            public bool isOpen = true, isVisible = true;
            public byte maxPlayers;
            public string[] lobbyProps = new string[0];
            public Dictionary<object, object> properties = new Dictionary<object, object>();
            public SortedDictionary<int, Peer> actors = new SortedDictionary<int, Peer>();
            public int lastActor, masterClientId;
        }

        private readonly object gate = new object();
        private readonly List<Peer> peers = new List<Peer>();
        private readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        private readonly List<KeyValuePair<string, string>> regions = new List<KeyValuePair<string, string>>();
        private TcpListener listener;
        private int lastPeerId;

        /// <summary>Where to write what happens (the program writes to the console); null: silent.</summary>
        public TextWriter Log;

        public int Port { get; private set; }

        /// <summary>Clients connected now.</summary>
        public int PeerCount
        {
            get { lock (gate) return peers.Count; }
        }

        /// <summary>Name-server role: a region this server lists, with its master's "ip:port".</summary>
        public void AddRegion(string code, string masterAddress)
        {
            lock (gate)
                regions.Add(new KeyValuePair<string, string>(code, masterAddress));
        }

        /// <summary>Listens on 127.0.0.1:port (0: a free port, see Port).</summary>
        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Thread t = new Thread(AcceptLoop) { IsBackground = true, Name = "PhotonServer " + Port };
            t.Start();
        }

        public void Stop()
        {
            if (listener != null)
                listener.Stop();
            lock (gate)
            {
                foreach (Peer p in peers.ToArray())
                    p.tcp.Close();
            }
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient tcp = listener.AcceptTcpClient();
                    tcp.NoDelay = true;
                    Peer peer = new Peer { tcp = tcp, stream = tcp.GetStream() };
                    lock (gate)
                    {
                        peer.id = ++lastPeerId;
                        peers.Add(peer);
                    }
                    Thread t = new Thread(() => ReadLoop(peer)) { IsBackground = true, Name = "PhotonServer peer " + peer.id };
                    t.Start();
                }
            }
            catch (Exception)
            {
                // listener stopped
            }
        }

        private void ReadLoop(Peer peer)
        {
            WriteLog("peer {0} connected on port {1}", peer.id, Port);
            try
            {
                byte[] frame;
                while ((frame = WireMessage.ReadFrame(peer.stream)) != null)
                {
                    WireMessage m = WireMessage.FromBytes(frame);
                    if (m.Kind == WireMessage.Ping)
                    {
                        Send(peer, new WireMessage(WireMessage.Pong, 0) { Stamp = m.Stamp });
                    }
                    else if (m.Kind == WireMessage.Request)
                    {
                        lock (gate)
                            Handle(peer, m);
                    }
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is ObjectDisposedException))
                    WriteLog("peer {0}: {1}", peer.id, e);
            }
            lock (gate)
            {
                if (peer.room != null)
                    Leave(peer);
                peers.Remove(peer);
            }
            peer.tcp.Close();
            WriteLog("peer {0} disconnected", peer.id);
        }

        private void WriteLog(string format, params object[] args)
        {
            TextWriter log = Log;
            if (log != null)
                log.WriteLine("[photon:" + Port + "] " + string.Format(format, args));
        }

        private static void Send(Peer peer, WireMessage m)
        {
            byte[] body = m.ToBytes();
            try
            {
                lock (peer)
                    WireMessage.WriteFrame(peer.stream, body);
            }
            catch (Exception)
            {
                // the peer's read loop sees the broken connection
            }
        }

        private static void SendEvent(IEnumerable<Peer> to, byte code, Dictionary<byte, object> parameters)
        {
            WireMessage ev = new WireMessage(WireMessage.Event, code) { Parameters = parameters };
            foreach (Peer p in to)
                Send(p, ev);
        }

        private void Handle(Peer peer, WireMessage op)
        {
            Dictionary<byte, object> p = op.Parameters;
            WireMessage r = new WireMessage(WireMessage.Response, op.Code);
            switch (op.Code)
            {
                case WireMessage.OpAuthenticate:
                    Authenticate(p, r);
                    break;
                case WireMessage.OpGetRegions:
                    if (regions.Count == 0)
                        Fail(r, WireMessage.ErrInvalidOperation, "Not a name server.");
                    else
                    {
                        r.Parameters[WireMessage.PRegion] = regions.Select(kv => kv.Key).ToArray();
                        r.Parameters[WireMessage.PAddress] = regions.Select(kv => kv.Value).ToArray();
                    }
                    break;
                case WireMessage.OpJoinLobby:
                    if (peer.room != null)
                    {
                        Fail(r, WireMessage.ErrInvalidOperation, "In a room.");
                        break;
                    }
                    peer.lobby = LobbyKey(p);
                    Send(peer, r);
                    SendEvent(new[] { peer }, WireMessage.EvGameList, new Dictionary<byte, object> { { WireMessage.PGameList, GameList(peer.lobby) } });
                    WriteLog("peer {0} joined lobby '{1}'", peer.id, peer.lobby);
                    return;
                case WireMessage.OpLeaveLobby:
                    peer.lobby = null;
                    break;
                case WireMessage.OpCreateGame:
                    CreateGame(peer, p, r);
                    return;
                case WireMessage.OpJoinGame:
                    JoinGame(peer, p, r);
                    return;
                case WireMessage.OpLeave:
                    if (peer.room == null)
                        Fail(r, WireMessage.ErrInvalidOperation, "Not in a room.");
                    else
                        Leave(peer);
                    break;
                case WireMessage.OpRaiseEvent:
                    RaiseEvent(peer, p);
                    return;
                case WireMessage.OpSetProperties:
                    SetProperties(peer, p, r);
                    break;
                // Operations this server does not know, such as joining a random game, fail here,
                // whereas the Photon server serves them.
                default:
                    Fail(r, WireMessage.ErrInvalidOperation, "Unknown operation " + op.Code);
                    break;
            }
            Send(peer, r);
        }

        private static void Fail(WireMessage response, short code, string message)
        {
            response.ReturnCode = code;
            response.DebugMessage = message;
        }

        private void Authenticate(Dictionary<byte, object> p, WireMessage r)
        {
            object region;
            if (regions.Count > 0 && p.TryGetValue(WireMessage.PRegion, out region) && region != null)
            {
                int i = regions.FindIndex(kv => string.Equals(kv.Key, (string)region, StringComparison.OrdinalIgnoreCase));
                if (i < 0)
                    Fail(r, WireMessage.ErrInvalidRegion, "Unknown region " + region);
                else
                    r.Parameters[WireMessage.PAddress] = regions[i].Value;
                return;
            }
            // Any caller gets a fresh token here, with no app id or custom authentication check;
            // Photon checks the app id and can call a title's custom authentication service.
            r.Parameters[WireMessage.PToken] = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
        }

        private static string LobbyKey(Dictionary<byte, object> p)
        {
            object name, type;
            p.TryGetValue(WireMessage.PLobbyName, out name);
            p.TryGetValue(WireMessage.PLobbyType, out type);
            return (name as string ?? "") + "/" + (type ?? (byte)0);
        }

        private void CreateGame(Peer peer, Dictionary<byte, object> p, WireMessage r)
        {
            object nameObj;
            p.TryGetValue(WireMessage.PRoomName, out nameObj);
            string name = nameObj as string;
            if (string.IsNullOrEmpty(name))
                name = Guid.NewGuid().ToString(); // an unnamed room gets a unique name from the server
            if (peer.room != null)
                Fail(r, WireMessage.ErrInvalidOperation, "Already in a room.");
            else if (rooms.ContainsKey(name))
                Fail(r, WireMessage.ErrGameIdAlreadyExists, "A game with the specified id already exist.");
            if (r.ReturnCode != WireMessage.Ok)
            {
                Send(peer, r);
                return;
            }
            Room room = new Room { name = name, lobby = p.ContainsKey(WireMessage.PLobbyName) ? LobbyKey(p) : peer.lobby ?? LobbyKey(p) };
            ApplyRoomProperties(room, (IDictionary)p[WireMessage.PGameProperties]);
            rooms[name] = room;
            WriteLog("peer {0} created room '{1}' in lobby '{2}'", peer.id, name, room.lobby);
            Join(peer, room, r);
        }

        private void JoinGame(Peer peer, Dictionary<byte, object> p, WireMessage r)
        {
            Room room;
            object name;
            p.TryGetValue(WireMessage.PRoomName, out name);
            if (peer.room != null)
                Fail(r, WireMessage.ErrInvalidOperation, "Already in a room.");
            else if (name == null || !rooms.TryGetValue((string)name, out room))
                Fail(r, WireMessage.ErrGameDoesNotExist, "Game does not exist");
            else if (!room.isOpen)
                Fail(r, WireMessage.ErrGameClosed, "Game closed");
            else if (room.maxPlayers > 0 && room.actors.Count >= room.maxPlayers)
                Fail(r, WireMessage.ErrGameFull, "Game full");
            else
            {
                WriteLog("peer {0} joins room '{1}'", peer.id, room.name);
                Join(peer, room, r);
                return;
            }
            Send(peer, r);
        }

        private void Join(Peer peer, Room room, WireMessage r)
        {
            int nr = ++room.lastActor;
            room.actors[nr] = peer;
            if (room.masterClientId == 0)
                room.masterClientId = nr;
            peer.room = room;
            peer.actorNr = nr;
            peer.lobby = null;

            // Every actor is listed with empty properties, because this server keeps no player
            // properties; Photon sends each actor's own properties, such as its nickname.
            Dictionary<object, object> players = new Dictionary<object, object>();
            foreach (KeyValuePair<int, Peer> a in room.actors)
                players[a.Key] = new Dictionary<object, object>();
            r.Parameters[WireMessage.PActorNr] = nr;
            r.Parameters[WireMessage.PRoomName] = room.name;
            r.Parameters[WireMessage.PGameProperties] = RoomProperties(room, false);
            r.Parameters[WireMessage.PPlayerProperties] = players;
            r.Parameters[WireMessage.PMasterClientId] = room.masterClientId;
            Send(peer, r);

            SendEvent(room.actors.Values, WireMessage.EvJoin, new Dictionary<byte, object>
            {
                { WireMessage.PActorNr, nr },
                { WireMessage.PActorList, room.actors.Keys.ToArray() },
                { WireMessage.PMasterClientId, room.masterClientId },
            });
            UpdateLobby(room.lobby);
        }

        private void Leave(Peer peer)
        {
            Room room = peer.room;
            int nr = peer.actorNr;
            room.actors.Remove(nr);
            peer.room = null;
            peer.actorNr = 0;
            WriteLog("peer {0} left room '{1}' (actor {2})", peer.id, room.name, nr);
            if (room.actors.Count == 0)
            {
                // The room is dropped as soon as its last actor leaves; Photon can keep an empty
                // room alive for the room's empty-room time to live.
                rooms.Remove(room.name);
            }
            else
            {
                if (room.masterClientId == nr)
                    room.masterClientId = room.actors.Keys.First();
                SendEvent(room.actors.Values, WireMessage.EvLeave, new Dictionary<byte, object>
                {
                    { WireMessage.PActorNr, nr },
                    { WireMessage.PActorList, room.actors.Keys.ToArray() },
                    { WireMessage.PMasterClientId, room.masterClientId },
                });
            }
            UpdateLobby(room.lobby);
        }

        private static void RaiseEvent(Peer peer, Dictionary<byte, object> p)
        {
            Room room = peer.room;
            if (room == null)
                return;
            object targets;
            IEnumerable<Peer> to;
            // Only an explicit target actor list or the default of all other actors is honoured;
            // Photon's receiver groups (such as all or master client), interest groups and event
            // caching are not applied here.
            if (p.TryGetValue(WireMessage.PActorList, out targets) && targets is int[])
                to = ((int[])targets).Where(room.actors.ContainsKey).Distinct().Select(a => room.actors[a]).ToArray();
            else
                to = room.actors.Values.Where(a => a != peer).ToArray();
            object content;
            p.TryGetValue(WireMessage.PData, out content);
            SendEvent(to, (byte)p[WireMessage.PCode], new Dictionary<byte, object> { { WireMessage.PData, content }, { WireMessage.PActorNr, peer.actorNr } });
        }

        private void SetProperties(Peer peer, Dictionary<byte, object> p, WireMessage r)
        {
            Room room = peer.room;
            IDictionary props = p[WireMessage.PProperties] as IDictionary;
            if (room == null || props == null)
            {
                Fail(r, WireMessage.ErrInvalidOperation, room == null ? "Not in a room." : "No properties.");
                return;
            }
            // The properties always go to the room; Photon's SetProperties with an actor number
            // changes that player's properties instead, and can check expected values first,
            // neither of which happens here.
            ApplyRoomProperties(room, props);
            SendEvent(room.actors.Values, WireMessage.EvPropertiesChanged, new Dictionary<byte, object>
            {
                { WireMessage.PTargetActorNr, 0 },
                { WireMessage.PProperties, props },
            });
            UpdateLobby(room.lobby);
        }

        private static void Merge(Dictionary<object, object> into, object key, object value)
        {
            if (value == null)
                into.Remove(key);
            else
                into[key] = value;
        }

        private static void ApplyRoomProperties(Room room, IDictionary props)
        {
            if (props == null)
                return;
            foreach (DictionaryEntry e in props)
            {
                if (e.Key is string)
                {
                    Merge(room.properties, e.Key, e.Value);
                    continue;
                }
                switch (e.Key is byte ? (byte)e.Key : 0)
                {
                    case WireMessage.RIsOpen: room.isOpen = (bool)e.Value; break;
                    case WireMessage.RIsVisible: room.isVisible = (bool)e.Value; break;
                    case WireMessage.RMaxPlayers: room.maxPlayers = (byte)e.Value; break;
                    case WireMessage.RLobbyProps: room.lobbyProps = (string[])e.Value ?? new string[0]; break;
                }
            }
        }

        /// <summary>The room's properties: built-ins under byte keys, then all custom ones (or, for the lobby, those listed for it).</summary>
        private static Dictionary<object, object> RoomProperties(Room room, bool forLobby)
        {
            Dictionary<object, object> t = new Dictionary<object, object>
            {
                { WireMessage.RMaxPlayers, room.maxPlayers },
                { WireMessage.RIsOpen, room.isOpen },
                { WireMessage.RIsVisible, room.isVisible },
                { WireMessage.RPlayerCount, (byte)room.actors.Count },
            };
            foreach (KeyValuePair<object, object> kv in room.properties)
                if (!forLobby || room.lobbyProps.Contains(kv.Key as string))
                    t[kv.Key] = kv.Value;
            return t;
        }

        private Dictionary<object, object> GameList(string lobby)
        {
            Dictionary<object, object> list = new Dictionary<object, object>();
            foreach (Room room in rooms.Values)
                if (room.lobby == lobby && room.isVisible)
                    list[room.name] = RoomProperties(room, true);
            return list;
        }

        /// <summary>
        /// Every change resends the lobby's whole room list as a game list event; Photon sends the
        /// full list once on joining the lobby and after that only the changed rooms as game list
        /// updates.
        /// </summary>
        private void UpdateLobby(string lobby)
        {
            Peer[] members = peers.Where(p => p.lobby == lobby && p.room == null).ToArray();
            if (members.Length > 0)
                SendEvent(members, WireMessage.EvGameList, new Dictionary<byte, object> { { WireMessage.PGameList, GameList(lobby) } });
        }
    }
}
