/*
 * Wraps a Photon LoadBalancing UDP client with CRC checks enabled and decides where it connects: a
 * given local master address, a fixed region's master server, or, for MASTER, the name server
 * followed by automatic region selection. In the automatic path, OnStatusChanged asks for the
 * region list once encryption with the name server is established. OperationResponseRegion hands
 * that list to the ping manager, and handlerBestRegion connects to the winning region and writes
 * it into the shared config. Update must be called regularly to pump the connection, and the
 * optional keepalive thread only sends acknowledgements.
 */
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using System.Threading;

namespace UnityEngine.Networking
{
    public class PhotonClient : LoadBalancingClient
    {
        /// <summary>
        /// Name-server endpoints as the base class had them at construction, put back whenever a
        /// non-CN region is chosen so that an earlier CN choice doesn't stick.
        /// </summary>
        private string originalNameServerHost;
        private string originalNameServerHttp;

        private Thread keepAliveThread = null;
        /// <summary>
        /// Set once a region request is accepted and cleared after the best region is connected, so
        /// repeated EncryptionEstablished statuses on the name server don't send a second request.
        /// </summary>
        private bool gettingRegions = false;

        private PhotonClient() : base(ConnectionProtocol.Udp)
        {
            this.originalNameServerHost = NameServerHost;
            this.originalNameServerHttp = NameServerHttp;

            this.loadBalancingPeer.CrcEnabled = true;
            this.OnEventAction += this.handlerEventAction;

            this.OnStateChangeAction += this.OnStateChange;
        }

        public PhotonClient(string localServerIp, string localServerPort) : this()
        {
            Logger.logDebug("Connecting to local server {0}", localServerIp);

            string serverAddress = string.Format("{0}:{1}", localServerIp, localServerPort);
            // Only starts the connection: true means the attempt began, and the outcome arrives
            // later through the status and state callbacks during Update.
            if (Connect(serverAddress, string.Empty, string.Empty, string.Empty, new AuthenticationValues()))
                Logger.logDebug("Trying to connect a local server.");
            else
                Logger.logError("Connection fail.");
        }

        public PhotonClient(string apiKey, PhotonRegions.Regions region) : this()
        {
            this.AppId = apiKey;
            connect(region);
        }

        public bool ready
        {
            get { return IsConnectedAndReady; }
        }

        private void connect(PhotonRegions.Regions region)
        {
            // MASTER means no fixed region: connect to the name server and subscribe the region
            // handler, which is the only place OperationResponseRegion is hooked up.
            if (region == PhotonRegions.Regions.MASTER)
            {
                Logger.logDebug("Connecting to NameServer");
                if (ConnectToNameServer())
                {
                    Logger.logDebug("Connected to NameServer");
                    OnOpResponseAction += OperationResponseRegion;
                }
            }
            else
            {
                if (region.Equals(PhotonRegions.Regions.CN))
                {
                    NameServerHost = "ns-cn.exitgames.com";
                    NameServerHttp = "http://ns-cn.exitgames.com:80/photon/n";
                }
                else
                {
                    NameServerHost = this.originalNameServerHost;
                    NameServerHttp = this.originalNameServerHttp;
                }
                // The region code is looked up from the enum; the connection itself completes
                // during later Service calls.
                ConnectToRegionMaster(PhotonRegions.getRegion(region).code);
                Logger.logDebug("Connected to region " + region);
            }
        }

        internal void startKeepalive()
        {
            // Only one keepalive thread exists at a time, so a second call does nothing.
            if (keepAliveThread != null)
                return;

            keepAliveThread = new Thread(sendAcknowledge);
            keepAliveThread.Start();
        }

        internal void stopKeepalive()
        {
            if(keepAliveThread != null)
            {
                // sendAcknowledge loops forever, so the thread is aborted and joined before the
                // field is cleared, which lets startKeepalive create a new one.
                keepAliveThread.Abort();
                keepAliveThread.Join();
                keepAliveThread = null;
            }
        }

        private void sendAcknowledge()
        {
            while (true)
            {
                // Sends only acknowledgements, without dispatching incoming messages, once every
                // 100 ms.
                loadBalancingPeer.SendAcksOnly();
                Thread.Sleep(100);
            }
        }

        public void handlerEventAction(EventData evt)
        {
        }

        public override void OnStatusChanged(StatusCode statusCode)
        {
            base.OnStatusChanged(statusCode);

            // Everything below runs only for the EncryptionEstablished status, after the base
            // class has already processed it.
            if (statusCode != StatusCode.EncryptionEstablished)
                return;

            Logger.logDebug("Connection Established");
            if (Server == ServerConnection.NameServer)
            {
                if (State == ClientState.ConnectedToNameServer)
                {
                    Logger.logDebug("Ready the get regions");
                    if(!gettingRegions)
                    if (OpGetRegions())
                    {
                        gettingRegions = true;
                        Logger.logDebug("Getting regions");
                    }
                }
            }
        }

        public void OnStateChange(ClientState state)
        {
            switch (state)
            {
                case ClientState.ConnectedToMaster:
                    Logger.logDebug("Connected to Master");
                    break;
                case ClientState.JoinedLobby:
                    Logger.logDebug("Joined to Lobby");
                    break;
                case ClientState.ConnectedToGameserver:
                    Logger.logDebug("Connected To Gameserver");
                    break;
                case ClientState.Joining:
                    Logger.logDebug("Joining Room");
                    break;
                case ClientState.Joined:
                    Logger.logDebug("Joined Room");
                    break;
            }
        }

        public void OperationResponseRegion(OperationResponse response)
        {
            if (response.OperationCode == OperationCode.GetRegions)
            {
                if (AvailableRegions != null && AvailableRegionsServers != null)
                {
                    Logger.logDebug("Regions received");

                    // Ping results arrive later through handlerBestRegion rather than as a return
                    // value.
                    PhotonPingManager.getBestRegion(AvailableRegions, AvailableRegionsServers, handlerBestRegion);
                }
            }
        }

        void handlerBestRegion(string bestRegion)
        {
            PhotonRegions region = PhotonRegions.getRegion(bestRegion);
            Logger.logDebug("Best region: " + (string)region);

            // Moves from the name server to the chosen region's master; the flag is then reset so
            // a later name-server connection can ask for regions again.
            ConnectToRegionMaster(region.code);

            gettingRegions = false;

            // Stores the chosen region in the shared config, which the matchmaker reads as
            // currentRegion when it builds a client.
            PhotonUtils.getThunderConfig().currentRegion = region.region;
        }

        public void Update()
        {
            // Service dispatches received events and responses and sends queued operations; the
            // callbacks in this class run from it.
            Service();
        }

        public void CleanUp()
        {
            Disconnect();
        }
    }
}
