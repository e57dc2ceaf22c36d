using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine.Networking;

namespace stuncsharp
{
    public class StunClient
    {
        private bool relay; 
        /// <summary>Bool that indicates wether we use relay or not.</summary>
        public delegate void receiveChannel(UdpClient client, IPEndPoint endPoint, int remoteID);

        /// <summary>Identification of the protocol acquired from the STUN server for peer punching.</summary>
        const byte STUN_INFO = 101;

        /// <summary>Triggering of one peer to start punching sending a message by the clients using Photon to the other player.</summary>
        const byte STUN_INIT = 102;

        const byte STUN_DISABLED = 104;
        const string STUN_DISABLED_INFO = "0|0";

        /// <summary>Client instance used for networking with the Server Photon.</summary>
        private LoadBalancingClient client;
        
        /// <summary>Function called when the STUN protocol ended.</summary>
        private receiveChannel highLevelCallback;

        /// <summary>Connection information necessary for peer punching established.</summary>
        private Dictionary<int, PunchConnection> playerTable;

        /// <summary>Connection information necessary for end to end punching with the host.</summary>
        private PunchConnection clientState;

        public StunClient(LoadBalancingClient client, receiveChannel callback)
        {
            this.client = client;
            this.highLevelCallback = callback;
            this.playerTable = new Dictionary<int, PunchConnection>();

            this.relay = false;
            this.client.OnEventAction += new Action<ExitGames.Client.Photon.EventData>(handlerEvent);
        }

        /// <summary>Update each established connection for STUN protocol ending with peer punch.</summary>
        public void Update()
        {
            foreach (PunchConnection connection in playerTable.Values)
            {
                if (connection.puncher == null)
                    continue;

                connection.puncher.Service();
            }

            if (clientState == null)
                return;

            if (clientState.puncher == null)
                return;

            clientState.puncher.Service();
        }

        public void CleanUp()
        {
            this.client.OnEventAction -= new Action<EventData>(handlerEvent);
        }

        /// <summary>
        /// This function is called each time a new event is triggered.
        /// Different behaviours are implemented depending on whether we are the host or the client.
        /// Host can receive an event of type 255 (player joined) or STUN_INFO.
        /// Client can receive an event of type 255, STUN_INIT or STUN_INFO.
        /// STUN_INFO return public and private informations of the remote player supply by the Photon Server.
        /// A STUN_INIT is done by the host and provoque the start of the punching by the client.
        /// A STUN_INFO holding STUN_DISABLED_INFO provoke the disabling of the initiated STUN process and take the path to the punching done case.
        /// </summary>
        private void handlerEvent(ExitGames.Client.Photon.EventData evt)
        {
            switch (evt.Code)
            {
                case EventCode.Join:  // Connection request between some players ( case 255)
                    if (client.LocalPlayer.IsMasterClient)
                    {
                        int remotePlayerID = (int)evt.Parameters[ParameterCode.ActorNr];
                        if (client.LocalPlayer.ID != remotePlayerID)
                        {
                            if (relay)
                            {
                                RaiseEventOptions options = new RaiseEventOptions();
                                options.TargetActors = new int[] { remotePlayerID };
                                // Send STUN DISABLED TO THE OTHER PLAYER, which takes the relay without answering, and end the processing for it here
                                client.OpRaiseEvent(STUN_INFO, STUN_DISABLED_INFO, true, options);
                                punchDone(null, null, remotePlayerID);
                            }
                            else
                            {
                                Player remotePlayer = client.CurrentRoom.GetPlayer(remotePlayerID); // Get the player with the player ID = (int)evt.Parameters[ParameterCode.ActorNr]
                                Logger.logDebug("other player saved");

                                //Create a new punch connection with parameters from the other player (internal and external IP adress, playerID )
                                PunchConnection connection = new PunchConnection();
                                connection.puncher = new PunchManager();    // Punch manager associated to this punch connection
                                connection.stunner = new StunManager();     // Stun Manager associated to this punch connection
                                connection.player = remotePlayer;           // Usefull for choosing which punch manager will begin the SYNACK-like mechanism.
                                connection.stunner.getStunInfo(delegate (IPEndPoint internalEnd, IPEndPoint externalEnd, UdpClient client)  // Get the external IP Adress from the STUN server used in the StunManager
                                {
                                    // Delegate which will be called when the STUN server answered.
                                    connection.client = client;
                                    RaiseEventOptions options = new RaiseEventOptions();
                                    options.TargetActors = new int[] { connection.player.ID };
                                    string connectionData = string.Format("{0}|{1}", internalEnd.ToString(), externalEnd.ToString());
                                    this.client.OpRaiseEvent(STUN_INFO, connectionData, true, options);
                                });
                                // Add Id and PunchConnection to the dictionary that will allows to set Data into his puncher afterward  
                                playerTable.Add(remotePlayerID, connection);
                            }
                        }
                    }
                    else
                    {
                        // Here we are a client that received an information about a new player he has to punch in case 255
                        int remotePlayerID = (int)evt.Parameters[ParameterCode.ActorNr];
                        if (client.LocalPlayer.ID == remotePlayerID)    // Verification that the punch Connection is for us and not for another player which is a client.
                        {
                            // Create the corresponding punch connection using the Master as a player.
                            clientState = new PunchConnection();
                            clientState.player = this.client.CurrentRoom.GetPlayer(this.client.CurrentRoom.MasterClientId);
                            clientState.puncher = new PunchManager();
                            clientState.stunner = new StunManager();
                            Logger.logDebug("master player saved");
                        }
                    }

                    break;

                case STUN_INIT:
                    clientState.puncher.StartPunch(clientState.client, new PunchManager.EndPunchDelegate(punchDone));
                    break;

                case STUN_INFO:
                    // Get data from the event sent.
                    Object content;
                    if (!evt.Parameters.TryGetValue(ParameterCode.CustomEventContent, out content) || content == null)
                        break;
                    string contentText = content.ToString();
                    if (contentText.Equals(STUN_DISABLED_INFO))
                    {
                        Logger.logDebug("STUN DISABLED");
                        if (client.LocalPlayer.IsMasterClient)
                        {
                            Logger.logDebug(" ON MASTER FROM CLIENT");
                            int remoteID = (int)evt.Parameters[ParameterCode.ActorNr];

                            // End the processing about the PunchConnection object linked with the remotePlayer
                            PunchConnection connection;
                            if (!playerTable.TryGetValue(remoteID, out connection))
                                break;
                            connection.disablePunch();
                            punchDone(null, null, remoteID);

                            // Inform my remote player
                            RaiseEventOptions options = new RaiseEventOptions();
                            options.TargetActors = new int[] { connection.player.ID };
                            client.OpRaiseEvent(STUN_INFO, STUN_DISABLED_INFO, true, options);
                        }
                        else if (!client.LocalPlayer.IsMasterClient)
                        {
                            Logger.logDebug(" ON CLIENT FROM MASTER");
                            if (clientState == null)
                                break;
                            clientState.disablePunch();
                            punchDone(null, null, clientState.player.ID);
                        }
                    }
                    else
                    {
                        string[] tokens = contentText.Split('|');
                        if (tokens.Length != 2)
                            break;
                        IPEndPoint internalEndPoint = StunUtils.buildEndPoint(tokens[0]); // Remote player internal IP Adress and Port
                        IPEndPoint externalEndPoint = StunUtils.buildEndPoint(tokens[1]); // Remote player external IP Adress and Port
                        if (internalEndPoint == null || externalEndPoint == null)
                            break;

                        if (client.LocalPlayer.IsMasterClient)
                        {
                            int remoteID = (int)evt.Parameters[ParameterCode.ActorNr];
                            PunchConnection connection;
                            if (!playerTable.TryGetValue(remoteID, out connection))
                                break;
                            connection.puncher.RegisterRemoteData(internalEndPoint, externalEndPoint, remoteID);            // Configure punch manager with others players information
                            connection.puncher.StartPunch(connection.client, new PunchManager.EndPunchDelegate(punchDone)); // Punch manager start the punching process and will call punchDone at the end.

                            RaiseEventOptions options = new RaiseEventOptions();                            // send a content less message to my client to start punch. its takes less bandwidth than sending back 
                                                                                                            // all the informations, which he already has
                            options.TargetActors = new int[] { connection.player.ID };
                            this.client.OpRaiseEvent(STUN_INIT, null, true, options);
                        }
                        else
                        {
                            if (clientState == null)
                                break;
                            clientState.puncher.RegisterRemoteData(internalEndPoint, externalEndPoint, clientState.player.ID); // Configure punch manager with others players information

                            RaiseEventOptions options = new RaiseEventOptions();
                            options.TargetActors = new int[] { clientState.player.ID };
                            if (relay)
                            {
                                this.client.OpRaiseEvent(STUN_INFO, STUN_DISABLED_INFO, true, options);
                            }
                            else
                            {
                                // Get my own addresses from the STUN server and send them back to the master
                                clientState.stunner.getStunInfo(delegate (IPEndPoint internalEnd, IPEndPoint externalEnd, UdpClient client)
                                {
                                    clientState.client = client;
                                    string connectionData = string.Format("{0}|{1}", internalEnd.ToString(), externalEnd.ToString());
                                    this.client.OpRaiseEvent(STUN_INFO, connectionData, true, options);
                                });
                            }
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Function called at the end of the processing, the socket is open if the connexion is succeeded, null otherwise.
        /// The result is passed to the callback given at the registration.
        /// </summary>
        public void punchDone(UdpClient socket, IPEndPoint remote, int remoteID)
        {
            Console.WriteLine("Punch done with player " + remoteID + " on its IP: " + remote);
            highLevelCallback(socket, remote, remoteID);
        }

        /// <summary>Returns true if this client is a master client.</summary>
        public bool isMaster()
        {
            return this.client.LocalPlayer.IsMasterClient;
        }

        /// <summary>Return Player ID</summary>
        public int id()
        {
            return client.LocalPlayer.ID;
        }

        public void setRelay(bool relay)
        {
            this.relay = relay;
        }
    }
}
