// The loopback server program standing in for the Photon servers and a STUN server; runs until killed.
// Usage: StubServer [--photon 5055] [--stun 3478] [--nameserver 5058] [--region eu=5056 --region us=5057 ...]
// The name server lists each region with its master on 127.0.0.1:<port>; each region master is started here too.
using System;
using System.Collections.Generic;
using System.Threading;

namespace StubServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int photonPort = 5055, stunPort = 3478, nameServerPort = 5058;
            List<KeyValuePair<string, int>> regions = new List<KeyValuePair<string, int>>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--photon": photonPort = int.Parse(value); break;
                    case "--stun": stunPort = int.Parse(value); break;
                    case "--nameserver": nameServerPort = int.Parse(value); break;
                    case "--region":
                        string[] kv = value.Split('=');
                        regions.Add(new KeyValuePair<string, int>(kv[0], int.Parse(kv[1])));
                        break;
                    default:
                        Console.Error.WriteLine("Usage: StubServer [--photon port] [--stun port] [--nameserver port] [--region code=port ...]");
                        return 2;
                }
            }
            if (regions.Count == 0)
            {
                regions.Add(new KeyValuePair<string, int>("eu", 5056));
                regions.Add(new KeyValuePair<string, int>("us", 5057));
                regions.Add(new KeyValuePair<string, int>("asia", 5059));
            }

            PhotonServer master = new PhotonServer { Log = Console.Out };
            master.Start(photonPort);
            Console.WriteLine("Photon master server on 127.0.0.1:{0}", master.Port);

            PhotonServer nameServer = new PhotonServer { Log = Console.Out };
            foreach (KeyValuePair<string, int> region in regions)
            {
                PhotonServer regionMaster = new PhotonServer { Log = Console.Out };
                regionMaster.Start(region.Value);
                nameServer.AddRegion(region.Key, "127.0.0.1:" + regionMaster.Port);
                Console.WriteLine("Photon region '{0}' master on 127.0.0.1:{1}", region.Key, regionMaster.Port);
            }
            nameServer.Start(nameServerPort);
            Console.WriteLine("Photon name server on 127.0.0.1:{0}", nameServer.Port);

            StunServer stun = new StunServer { Log = Console.Out };
            stun.Start(stunPort);
            Console.WriteLine("STUN server on 127.0.0.1:{0}", stun.Port);

            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
