using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Networking;

namespace stuncsharp
{
    /// <summary> Stun protocol manager.
    /// </summary>
    public class StunManager
    {
        public delegate void stunHandler(IPEndPoint inter, IPEndPoint exter, UdpClient client);
        private UdpClient client;
        private IPEndPoint stunServer;
        private stunHandler callback;

        /// <summary> Send a BINDING REQUEST message to the configured STUN server (the predefined Google server by default) and call the handler at the end.</summary>
        public void getStunInfo(stunHandler callback)
        {
            StunMsgHeader hdr = this.buildRequest();
            this.callback = callback;
            PhotonThunderConfig config = PhotonUtils.getThunderConfig();
            stunServer = (config != null ? StunUtils.buildEndPoint(config.stunServer) : null) ?? StunServers.GOOGLE_1;
            this.send(hdr.encode(), stunServer);
        }

        /// <summary>Build a request for the classic STUN infrastructure, fill up the needed parameters for the header.</summary>
        private StunMsgHeader buildRequest()
        {
            byte[] ts_id = new byte[12];
            new System.Random().NextBytes(ts_id);
            return new StunMsgHeader((uint)defines.StunMsgType.STUN_BINDING_REQUEST, 0, (uint)defines.StunGlobalDefines.STUN_MAGIC_COOKIE, ts_id);
        }

        /// <summary>Basic function to send request to a remote endpoint.</summary>
        private void send(byte[] data, IPEndPoint target)
        {
            IPEndPoint local = new IPEndPoint(IPAddress.Parse(StunUtils.localAddress()), 0);
            this.client = new UdpClient(local);

            try
            {
                this.client.Send(data, data.Length, target);
                System.Diagnostics.Debug.WriteLine("Data sent!");
                client.BeginReceive(receiveCallback, null);

            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                this.client.Close();
            }
        }

        /// <summary>
        /// Callback function called when the STUN server return an answer.
        /// Local endpoint is stored from the socket, the public endpoint is extracted from the packet and then the delegate defined in the function #getStunInfo is called with the extracted informations.
        /// </summary>
        void receiveCallback(IAsyncResult res)
        {
            // buffer received
            byte[] received;
            try
            {
                received = client.EndReceive(res, ref this.stunServer);
            }
            catch (Exception e) // the socket was closed, or a reset came back from the server
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return;
            }
            if (received.Length < 32) // too short for a header and its address: not the server's answer, keep listening
            {
                client.BeginReceive(receiveCallback, null);
                return;
            }

            StunInfo info = StunUtils.processData(received);
            IPEndPoint local = (IPEndPoint)client.Client.LocalEndPoint;
            IPEndPoint remote = new IPEndPoint(IPAddress.Parse(info.address), (int)info.port);
            if (callback != null)
                callback(local, remote, client);
        }
    }
}
