// Stand-in for Photon's ExitGames.Client.Photon.LoadBalancing RoomOptions, TypedLobby, RaiseEventOptions and AuthenticationValues (the members the project sets).
namespace ExitGames.Client.Photon.LoadBalancing
{
    public class RoomOptions
    {
        public bool IsVisible = true;
        public bool IsOpen = true;
        public byte MaxPlayers;
        public Hashtable CustomRoomProperties;
        /// <summary>Custom property keys shown in the lobby list; the others are seen only in the room.</summary>
        public string[] CustomRoomPropertiesForLobby = new string[0];
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();

        public string Name;
        public LobbyType Type;

        public TypedLobby()
        {
            Name = string.Empty;
            Type = LobbyType.Default;
        }

        public TypedLobby(string name, LobbyType type)
        {
            Name = name;
            Type = type;
        }

        public override string ToString()
        {
            return string.Format("lobby '{0}'[{1}]", Name, Type);
        }
    }

    public class RaiseEventOptions
    {
        /// <summary>Actors that get the event; when null, every other actor in the room gets it.</summary>
        public int[] TargetActors;
        public byte SequenceChannel;
    }

    public class AuthenticationValues
    {
        /// <summary>Token the server hands out on authentication.</summary>
        public string Token;
    }
}
