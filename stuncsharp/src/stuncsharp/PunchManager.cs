using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;

namespace stuncsharp
{
    public class PunchManager
    {
        /// <summary>Delegate that will be called at the end of the punching.</summary>
        public delegate void EndPunchDelegate(UdpClient socket, IPEndPoint remote, int remoteID);

        /// <summary>Callback used at the end of the punching process.</summary>
        private EndPunchDelegate callback;

        /// <summary>Remote player ID</summary>
        private int remoteID;

        /// <summary>Internal address of the remote player and is used for LAN infrastructure.</summary>
        private IPEndPoint remoteInternal;

        /// <summary>Public address of the remote player and is used for WAN infrastructure.</summary>
        private IPEndPoint remoteExternal;

        /// <summary>Current endpoint which can be the remoteInternal no answer received or the remoteExternal when the time is too long</summary>
        private IPEndPoint currentEndPoint;

        private bool gotAck = false;

        /// <summary>True when we sent a ping answer to the other player.</summary>
        private bool sentAck = false;

        private bool punching = false;

        private DateTime lastSent;

        /// <summary>Pong signal : reception of a pong correspond to the ack of the other player.</summary>
        private byte[] signalingDataPong = Encoding.ASCII.GetBytes("pong");

        /// <summary>Ping signal : reception of a ping need an answer from the other player to set up the communication. </summary>
        private byte[] signalingDataPing = Encoding.ASCII.GetBytes("ping");

        /// <summary>Date when the punching started. It is used to change of IP when punching is actually longer than this.</summary>
        private DateTime startPunch;

        /// <summary>Time before switching to the public EndPoint of the remote player</summary>
        private const int internalPunchTime = 5;

        /// <summary>Time after which the punching is considered as failed.</summary>
        private const int totalPunchTimeRemote = 15;

        private UdpClient client;

        /// <summary>
        /// Initialise the date of the last ping sent.
        /// </summary>
        public PunchManager()
        {
            lastSent = DateTime.Now;
        }

        public void RegisterRemoteData(IPEndPoint remoteInternal, IPEndPoint remoteExternal, int remoteID )
        {
            this.remoteInternal = remoteInternal;
            this.remoteExternal = remoteExternal;
            this.remoteID = remoteID;
            Console.WriteLine("registering punch with: " + remoteInternal + " | " + remoteExternal);
        }

        public void StartPunch(UdpClient client, EndPunchDelegate callback)
        {
            this.callback = callback;
            this.client = client;
            punching = true;
            this.currentEndPoint = remoteInternal;
            startPunch = DateTime.Now;
            Console.WriteLine("starting punch...");
            client.BeginReceive(ReceiveCallback, null);
        }

        private void ReceiveCallback(IAsyncResult res)
        {

            byte[] received;
            try
            {
                received = client.EndReceive(res, ref currentEndPoint);
            }
            catch (ObjectDisposedException)
            {
                return; // the socket was closed: nothing more to receive
            }
            catch (SocketException)
            {
                client.BeginReceive(ReceiveCallback, null); // a reset from an endpoint not open (yet): keep listening
                return;
            }
            string str = Encoding.ASCII.GetString(received);
            Console.WriteLine("receiving something: " + str);
            if ("pong".Equals(str))
            {
                gotAck = true;
            }
            else if (str.StartsWith("ping"))
            {
                client.Send(signalingDataPong, signalingDataPong.Length, currentEndPoint);
                sentAck = true;
            }

            if (!gotAck || !sentAck)
            {
                client.BeginReceive(ReceiveCallback, null);
            }
        }

        /// <summary>
        /// Every frame, we check if we have waited a sufficient amount of time to pass to the remote external endpoint instead of the remote internal endpoint.
        /// Also check if we have a valid connexion or not.
        /// Finally, we check if we can send a new ping to the remote endpoint.
        /// </summary>
        public void Service()
        {
            if (!punching)
                return;
            if ((DateTime.Now - startPunch).TotalSeconds > internalPunchTime)
            {
                currentEndPoint = remoteExternal;
            }
            if (gotAck && sentAck)
            {
                if (callback != null)
                {
                    callback(client, currentEndPoint, remoteID);

                    // clear delegate
                    callback = null;
                    punching = false;
                }
                return;
            }
            else if ((DateTime.Now - startPunch).TotalSeconds > totalPunchTimeRemote)
            {
                // punching failed
                if (callback != null)
                {
                    callback(null, null, remoteID);

                    // clear delegate
                    callback = null;
                    punching = false;
                }
                return;
            }

            double delta = (DateTime.Now - lastSent).TotalSeconds;
            if (punching && delta > 1)
            {
                Console.WriteLine("ping...");
                lastSent = DateTime.Now;
                client.Send(signalingDataPing, signalingDataPing.Length, currentEndPoint);
            }
        }

        public void disablePunch()
        {
            punching = false;
        }
    }
}
