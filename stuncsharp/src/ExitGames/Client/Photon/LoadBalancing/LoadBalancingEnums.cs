/*
 * Declares the enums and byte constants that the load-balancing client uses for options, results
 * and message keys, covering authentication modes, custom authentication providers, disconnect
 * causes, encryption, event caching, joining, lobbies, matchmaking, receivers and server kinds.
 * Enums declared with a byte base, and the byte constants, keep their values within 0 to 255.
 */
using System;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public enum AuthModeOption
    {
        Auth = 0,
        AuthOnce = 1,
        AuthOnceWss = 2,
    }

    public enum CustomAuthenticationType : byte
    {
        Custom = 0,
        Steam = 1,
        Facebook = 2,
        Oculus = 3,
        PlayStation = 4,
        Xbox = 5,
        /// <summary>
        /// None sits at the top of the byte range, well apart from the provider values 0 to 5.
        /// </summary>
        None = 255,
    }

    public enum DisconnectCause
    {
        None = 0,
        DisconnectByServerUserLimit = 1,
        ExceptionOnConnect = 2,
        DisconnectByServer = 3,
        TimeoutDisconnect = 4,
        Exception = 5,
        InvalidAuthentication = 6,
        MaxCcuReached = 7,
        InvalidRegion = 8,
        OperationNotAllowedInCurrentState = 9,
        CustomAuthenticationFailed = 10,
        DisconnectByServerLogic = 11,
    }

    /// <summary>
    /// These are byte keys held in a static class, not an enum, so they compare directly with other
    /// byte values.
    /// </summary>
    public static class EncryptionDataParameters
    {
        public const byte Mode = 0;
        public const byte Secret1 = 1;
        public const byte Secret2 = 2;
    }

    public enum EncryptionMode
    {
        PayloadEncryption = 0,
        DatagramEncryption = 10,
    }

    public enum EventCaching : byte
    {
        DoNotCache = 0,
        /// <summary>
        /// The three obsolete members keep values 1 to 3 taken, so the later members keep their
        /// numbers.
        /// </summary>
        [Obsolete]
        MergeCache = 1,
        [Obsolete]
        ReplaceCache = 2,
        [Obsolete]
        RemoveCache = 3,
        AddToRoomCache = 4,
        AddToRoomCacheGlobal = 5,
        RemoveFromRoomCache = 6,
        RemoveFromRoomCacheForActorsLeft = 7,
        /// <summary>
        /// The slice values start at 10, so 8 and 9 belong to no member.
        /// </summary>
        SliceIncreaseIndex = 10,
        SliceSetIndex = 11,
        SlicePurgeIndex = 12,
        SlicePurgeUpToIndex = 13,
    }

    public enum JoinMode : byte
    {
        Default = 0,
        CreateIfNotExists = 1,
        JoinOrRejoin = 2,
        RejoinOnly = 3,
    }

    public enum JoinType
    {
        CreateRoom = 0,
        JoinRoom = 1,
        JoinRandomRoom = 2,
        JoinOrCreateRoom = 3,
    }

    public enum LobbyType : byte
    {
        Default = 0,
        /// <summary>
        /// Value 1 has no member here.
        /// </summary>
        SqlLobby = 2,
        AsyncRandomLobby = 3,
    }

    public enum MatchmakingMode : byte
    {
        FillRoom = 0,
        SerialMatching = 1,
        RandomMatching = 2,
    }

    /// <summary>
    /// GameAndActor equals Game | Actor, so a test such as (flag &amp; Game) != 0 also holds for
    /// GameAndActor.
    /// </summary>
    [Flags]
    public enum PropertyTypeFlag : byte
    {
        None = 0,
        Game = 1,
        Actor = 2,
        GameAndActor = 3,
    }

    public enum ReceiverGroup : byte
    {
        Others = 0,
        All = 1,
        MasterClient = 2,
    }

    public enum ServerConnection
    {
        MasterServer = 0,
        GameServer = 1,
        NameServer = 2,
    }
}
