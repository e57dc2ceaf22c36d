// Stand-in for Photon's ExitGames.Client.Photon.LoadBalancing.RoomInfo (a room as listed in the lobby: name, open/visible, size, lobby-listed properties).
using System.Collections;
using PhotonStandIn;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public class RoomInfo
    {
        /// <summary>
        /// Hashes the name with FNV-1a, so the hash is the same in every process and a null name
        /// hashes like an empty one. Photon's RoomInfo returns the name string's own hash code
        /// instead.
        /// </summary>
        protected string name;
        protected bool isOpen = true;
        protected bool isVisible = true;
        protected byte maxPlayers;
        protected int playerCount;
        private readonly Hashtable customProperties = new Hashtable();

        internal RoomInfo(string name, IDictionary properties)
        {
            this.name = name;
            ApplyProperties(properties);
        }

        public string Name { get { return name; } }

        public bool IsOpen { get { return isOpen; } }

        public bool IsVisible { get { return isVisible; } }

        public byte MaxPlayers { get { return maxPlayers; } }

        public virtual int PlayerCount { get { return playerCount; } }

        public Hashtable CustomProperties { get { return customProperties; } }

        /// <summary>Built-in properties under byte keys, custom ones under string keys; a null value removes a custom property.</summary>
        internal void ApplyProperties(IDictionary properties)
        {
            if (properties == null)
                return;
            foreach (DictionaryEntry e in properties)
            {
                if (e.Key is string)
                {
                    if (e.Value == null)
                        customProperties.Remove(e.Key);
                    else
                        customProperties[e.Key] = e.Value;
                }
                else if (e.Key is byte)
                {
                    switch ((byte)e.Key)
                    {
                        case WireMessage.RIsOpen: isOpen = (bool)e.Value; break;
                        case WireMessage.RIsVisible: isVisible = (bool)e.Value; break;
                        case WireMessage.RMaxPlayers: maxPlayers = (byte)e.Value; break;
                        case WireMessage.RPlayerCount: playerCount = (byte)e.Value; break;
                    }
                }
            }
        }

        /// <summary>Rooms are the same when their names are (the same in every process).</summary>
        public override bool Equals(object other)
        {
            RoomInfo o = other as RoomInfo;
            return o != null && name == o.name;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name ?? "")
                    h = (h ^ c) * 16777619;
                return h;
            }
        }

        public override string ToString()
        {
            return string.Format("Room: '{0}' {1},{2} {3}/{4} players.", name, isVisible ? "visible" : "hidden", isOpen ? "open" : "closed", PlayerCount, maxPlayers);
        }

        public string ToStringFull()
        {
            return ToString() + " customProps: " + customProperties.ToString();
        }
    }
}
