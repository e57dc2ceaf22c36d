// Stand-in for Photon's ExitGames.Client.Photon.LoadBalancing ClientState, OperationCode, EventCode and ParameterCode (the codes the project reads).
using PhotonStandIn;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public enum ClientState
    {
        Uninitialized,
        ConnectingToNameServer,
        ConnectedToNameServer,
        Authenticating,
        ConnectingToMasterserver,
        ConnectedToMaster,
        JoiningLobby,
        JoinedLobby,
        Joining,
        Joined,
        Leaving,
        ConnectedToGameserver,
        Disconnecting,
        Disconnected,
    }

    public class OperationCode
    {
        public const byte CreateGame = WireMessage.OpCreateGame;
        public const byte JoinGame = WireMessage.OpJoinGame;
        public const byte GetRegions = WireMessage.OpGetRegions;
    }

    public class EventCode
    {
        /// <summary>An actor joined the room (sent to every actor in it, the joining one too); actor number under ParameterCode.ActorNr.</summary>
        public const byte Join = WireMessage.EvJoin;
        /// <summary>An actor left the room; actor number under ParameterCode.ActorNr.</summary>
        public const byte Leave = WireMessage.EvLeave;
    }

    public class ParameterCode
    {
        public const byte ActorNr = WireMessage.PActorNr;
        public const byte CustomEventContent = WireMessage.PData;
    }
}
