/*
 * Extends the Photon-based network manager with region-selected matchmaking and logging of
 * connection callbacks. Every override logs first, calls the base handler, and then raises an
 * event where one applies. ClientDisconnectEvent fires on client disconnect.
 * ConnectionDroppedEvent fires on a server error, a server-side disconnect or a dropped
 * connection.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking.Match;

namespace UnityEngine.Networking
{
    public class EvrolinNetworkManager : PhotonNetworkManager
    {        
        /// <summary>
        /// Writes the region and connection type into the shared thunder config before starting
        /// matchmaking, so both are in place when the matchmaker starts; if omitted, connectionType
        /// takes the enum's default value.
        /// </summary>
        public void StartMatchMakerInRegion(PhotonRegions.Regions region, PhotonThunderConnectionType connectionType = default(PhotonThunderConnectionType))
        {
            PhotonUtils.getThunderConfig().currentRegion = region;
            PhotonUtils.getThunderConfig().connectionType = connectionType;

            this.StartMatchMaker();
        }

        /// <summary>
        /// Passes a loaded match list to the base OnMatchList handler unchanged.
        /// </summary>
        public void OnMatchesLoaded(bool success, string extendedINfo, List<MatchInfoSnapshot> matches)
        {
            base.OnMatchList(success, extendedINfo, matches);
        }

        public event System.Action<NetworkConnection> ClientDisconnectEvent;

        /// <summary>
        /// Raised with no argument by three different callbacks, so subscribers can't tell which
        /// failure occurred.
        /// </summary>
        public event System.Action ConnectionDroppedEvent;

        public override void OnClientDisconnect(NetworkConnection conn)
        {
            LogManager.PrintLog("EvrolinNetworkManager.OnClientDisconnect", false);
            base.OnClientDisconnect(conn);

            if (this.ClientDisconnectEvent != null)
            {
                this.ClientDisconnectEvent(conn);
            }
        }

        public override void OnServerError(NetworkConnection conn, int errorCode)
        {
            LogManager.PrintLog("EvrolinNetworkManager.OnServerError " + errorCode, false);
            base.OnServerError(conn, errorCode);

            if(this.ConnectionDroppedEvent != null)
            {
                this.ConnectionDroppedEvent();
            }
        }

        public override void OnServerDisconnect(NetworkConnection conn)
        {
            LogManager.PrintLog("EvrolinNetworkManager.OnServerDisconnect", false);
            base.OnServerDisconnect(conn);

            if (this.ConnectionDroppedEvent != null)
            {
                this.ConnectionDroppedEvent();
            }
        }

        /// <summary>
        /// Unlike server errors, client errors only log and call the base handler; they do not
        /// raise ConnectionDroppedEvent.
        /// </summary>
        public override void OnClientError(NetworkConnection conn, int errorCode)
        {
            LogManager.PrintLog("EvrolinNetworkManager.OnClientError " + errorCode, false);
            base.OnClientError(conn, errorCode);
        }

        public override void OnDropConnection(bool success, string extendedInfo)
        {
            LogManager.PrintLog("EvrolinNetworkManager.OnDropConnection", false);
            base.OnDropConnection(success, extendedInfo);

            if (this.ConnectionDroppedEvent != null)
            {
                this.ConnectionDroppedEvent();
            }
        }

        public override void OnServerConnect(NetworkConnection conn)
        {
            LogManager.PrintLog("EvrolinNetworkManager.OnServerConnect", false);
            base.OnServerConnect(conn);
        }

        public override void OnDestroyMatch(bool success, string extendedInfo)
        {
            LogManager.PrintLog("EvrolinNetworkManager.OnDestroyMatch " + success + " " + extendedInfo, false);
            base.OnDestroyMatch(success, extendedInfo);
        }
    }
}
