// Stand-in for Photon's ExitGames.Client.Photon.LoadBalancing.Player (an actor in a room).
namespace ExitGames.Client.Photon.LoadBalancing
{
    public class Player
    {
        internal Room RoomReference;

        internal Player(int id)
        {
            ID = id;
        }

        /// <summary>Actor number in the current room; -1 when not in a room.</summary>
        public int ID { get; internal set; }

        public bool IsMasterClient
        {
            get { return RoomReference != null && RoomReference.MasterClientId == ID; }
        }

        public override string ToString()
        {
            return "#" + ID;
        }
    }
}
