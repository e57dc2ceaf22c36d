// Stand-in for Unity's UnityEngine.SystemInfo, Network (Network.player) and Ping (headless engine; see README "Stand-ins").
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public static class SystemInfo
    {
        // One id per simulated device: env UNITY_DEVICE_ID if set, else a SHA-1 of the machine name and the
        // PlayerPrefs folder, so two game processes with their own prefs folders act as two devices.
        public static string deviceUniqueIdentifier
        {
            get
            {
                string id = Environment.GetEnvironmentVariable("UNITY_DEVICE_ID");
                if (!string.IsNullOrEmpty(id)) return id;
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + PlayerPrefs.Folder));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        public static string deviceModel => "Headless " + System.Runtime.InteropServices.RuntimeInformation.OSDescription;
    }

    public struct NetworkPlayer
    {
        public string ipAddress { get; }
        public NetworkPlayer(string ip) { ipAddress = ip; }
    }

    public static class Network
    {
        // This machine's first non-loopback IPv4 address that is up, else 127.0.0.1.
        // Host API: env UNITY_NETWORK_IP, when set, is answered instead (read on each call).
        public static NetworkPlayer player
        {
            get
            {
                string forced = Environment.GetEnvironmentVariable("UNITY_NETWORK_IP");
                if (!string.IsNullOrEmpty(forced)) return new NetworkPlayer(forced);
                try
                {
                    foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (ni.OperationalStatus != OperationalStatus.Up || ni.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                        foreach (UnicastIPAddressInformation a in ni.GetIPProperties().UnicastAddresses)
                            if (a.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a.Address))
                                return new NetworkPlayer(a.Address.ToString());
                    }
                }
                catch (NetworkInformationException) { }
                return new NetworkPlayer("127.0.0.1");
            }
        }
    }

    // An ICMP echo sent on a background thread. time is -1 until a reply comes; a failed ping never becomes done,
    // so callers time out as they do in Unity.
    public sealed class Ping
    {
        volatile bool done;
        volatile int rtt = -1;

        public string ip { get; }
        public bool isDone => done;
        public int time => rtt;

        public Ping(string address)
        {
            ip = address;
            new Thread(Run) { IsBackground = true, Name = "Ping " + address }.Start();
        }

        void Run()
        {
            try
            {
                using (var p = new System.Net.NetworkInformation.Ping())
                {
                    PingReply reply = p.Send(ip, 2000);
                    if (reply.Status != IPStatus.Success) return;
                    rtt = (int)reply.RoundtripTime;
                    done = true;
                }
            }
            catch (Exception) { }
        }
    }
}
