// Stand-in for UNet's transport settings: QosType, ChannelQOS, ConnectionConfig, GlobalConfig, HostTopology (headless engine; see README "Stand-ins").
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    /// <summary>
    /// UNet's QosType has more members, such as Reliable and AllCostDelivery; only these four are
    /// defined here, with UNet's numbers.
    /// </summary>
    public enum QosType
    {
        Unreliable = 0,
        ReliableFragmented = 3,
        ReliableSequenced = 4,
        StateUpdate = 5,
    }

    public class ChannelQOS
    {
        public QosType QOS;
        public ChannelQOS(QosType value) { QOS = value; }
    }

    public class ConnectionConfig
    {
        public uint ConnectTimeout = 500;
        public uint DisconnectTimeout = 2000;
        public uint PingTimeout = 500;
        public byte NetworkDropThreshold = 5;
        public byte OverflowDropThreshold = 5;
        public ushort MaxSentMessageQueueSize = 512;
        public byte MaxConnectionAttempt = 10;
        public uint MinUpdateTimeout = 10;
        public List<ChannelQOS> Channels = new List<ChannelQOS>();

        public byte AddChannel(QosType value)
        {
            Channels.Add(new ChannelQOS(value));
            return (byte)(Channels.Count - 1);
        }

        public int ChannelCount { get { return Channels.Count; } }
    }

    public class GlobalConfig
    {
        public uint ThreadAwakeTimeout = 1;
    }

    public class HostTopology
    {
        public ConnectionConfig DefaultConfig { get; private set; }
        public int MaxDefaultConnections { get; private set; }

        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
            // A null config is replaced here by a default one, unlike UNet's constructor, which
            // throws on null.
            DefaultConfig = defaultConfig ?? new ConnectionConfig();
            MaxDefaultConnections = maxDefaultConnections;
        }

        internal static HostTopology Default()
        {
            ConnectionConfig config = new ConnectionConfig();
            config.AddChannel(QosType.ReliableSequenced);
            config.AddChannel(QosType.Unreliable);
            return new HostTopology(config, 8);
        }
    }

    public enum NetworkEventType
    {
        DataEvent = 0,
        ConnectEvent = 1,
        DisconnectEvent = 2,
        Nothing = 3,
    }

    public enum NetworkError
    {
        Ok = 0,
        WrongHost = 1,
        WrongConnection = 2,
        WrongChannel = 3,
        NoResources = 4,
        BadMessage = 5,
        Timeout = 6,
        MessageToLong = 7,
        WrongOperation = 8,
    }

    public class MsgType
    {
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Error = 34;
        public const short Ready = 35;
        public const short AddPlayer = 37;
        public const short Highest = 47;
    }
}
