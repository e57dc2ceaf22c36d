// Stand-in for Photon's ExitGames.Client.Photon.LoadBalancing.Room (the room the client is in: its players, master client and properties, changed through the server).
using System.Collections.Generic;
using PhotonStandIn;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public class Room : RoomInfo
    {
        private readonly LoadBalancingClient client;
        internal readonly Dictionary<int, Player> Players = new Dictionary<int, Player>();

        internal Room(LoadBalancingClient client, string name, System.Collections.IDictionary properties) : base(name, properties)
        {
            this.client = client;
        }

        public int MasterClientId { get; internal set; }

        public override int PlayerCount { get { return Players.Count; } }

        public new bool IsOpen
        {
            get { return isOpen; }
            set
            {
                if (isOpen != value)
                    client.OpSetPropertiesOfRoom(new Hashtable { { WireMessage.RIsOpen, value } });
                isOpen = value;
            }
        }

        public new bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (isVisible != value)
                    client.OpSetPropertiesOfRoom(new Hashtable { { WireMessage.RIsVisible, value } });
                isVisible = value;
            }
        }

        public Player GetPlayer(int id)
        {
            Player p;
            return Players.TryGetValue(id, out p) ? p : null;
        }

        /// <summary>Merges the given properties here (null removes) and sends them to the server, which tells every actor in the room.</summary>
        public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, object webFlags = null)
        {
            if (propertiesToSet == null)
                return;
            Hashtable custom = new Hashtable();
            foreach (KeyValuePair<object, object> kv in propertiesToSet)
                if (kv.Key is string)
                    custom[kv.Key] = kv.Value;
            ApplyProperties(custom);
            client.OpSetPropertiesOfRoom(custom);
        }
    }
}
