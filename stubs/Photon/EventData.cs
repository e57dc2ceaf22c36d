// Stand-in for Photon's ExitGames.Client.Photon.EventData (an event received from the server, dispatched by LoadBalancingClient.Service).
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class EventData
    {
        public byte Code;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        public string ToStringFull()
        {
            return string.Format("Event {0}: {1}", Code, Hashtable.Format(Parameters));
        }

        public override string ToString()
        {
            return string.Format("Event {0}.", Code);
        }
    }
}
