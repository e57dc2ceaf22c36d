using ExitGames.Client.Photon.LoadBalancing;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace stuncsharp
{
    /// <summary>
    /// Data representing a punch connection with a player by 
    /// having all the information used by each player to punch it.
    /// Information used for punching between player A and B :
    /// Public address punch socket : socket used by A to punch B's public address informed by the STUN server , in native type UdpClient.
    /// Private address punch socket : socket used by A to punch B's private address , in native type UdpClient.
    /// Public Endpoint of B given by the Server BalancingClient informed by the STUN server, in native type IPEndpoint.
    /// Punching handler : Instance of the punching algorithm used to attempt a punching, in native type PunchManager.
    /// State, showing success or fail of the punching attempt , in native type PunchConnectionState.
    /// Player object representing the person to punch (or fail to punch) , in native type ExitGames.Client.Photon.LoadBalancing.Player.
    /// Variable used to update punching attempts during a set amount of time.
    /// </summary>
    public class PunchConnection
    {
        private StunManager stunner_ = null;
        /// <summary>Instance of stun client used.</summary>

        private PunchManager puncher_ = null;
        /// <summary>Instance of punching algorithm used.</summary>

        private UdpClient client_ = null;
        /// <summary>UdpClient that will be used to connect to the remote player.</summary>

        private EndPoint endPoint_ = null;
        /// <summary>Public endpoint of the remote player.</summary>

        private Player player_ = null;
        /// <summary>Remote player to punch.</summary>

        private long startTime_ = 0;
        /// <summary>variable used to update punching attempt during a set amount of time.</summary>

        private PunchConnectionState state_ = PunchConnectionState.STARTED;
        /// <summary>The current state of the punch with the remote player.</summary>

        public StunManager stunner
        {
            get
            {
                return stunner_;
            }
            set
            {
                stunner_ = value;
            }
        }

        public PunchManager puncher
        {
            get
            {
                return this.puncher_;
            }
            set
            {
                puncher_ = value;
            }
        }

        public UdpClient client
        {
            get
            {
                return client_;
            }
            set
            {
                client_ = value;
            }
        }

        public EndPoint endPoint
        {
            get
            {
                return endPoint_;
            }
            set
            {
                endPoint_ = value;
            }
        }

        public Player player
        {
            get
            {
                return player_;
            }
            set
            {
                player_ = value;
            }
        }

        public long startTime
        {
            get
            {
                return startTime_;
            }
            set
            {
                startTime_ = value;
            }
        }

        public PunchConnectionState state
        {
            get
            {
                return state_;
            }
            set
            {
                state_ = value;
            }
        }

        public void disablePunch()
        {
            if (puncher == null)
                return;

            puncher.disablePunch();
        }
    }
}
