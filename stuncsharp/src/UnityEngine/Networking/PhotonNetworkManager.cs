/*
 * Extends the Unity NetworkManager so matches run over Photon. On start it creates a hidden,
 * persistent ping helper and registers PhotonMatchmaker as the matchmaker type. A created match
 * stores its access token if none is stored yet and then starts a host. A joined match either
 * starts a relay client the same way or builds a direct client by hand. The ping helper pings
 * every server in parallel coroutines and passes the region with the lowest average time to a
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;
using Logger = UnityEngine.Networking.Logger;


namespace UnityEngine.Networking
{
  public class PhotonNetworkManager: NetworkManager
  {
    /// <summary>
    /// Static, so only the first manager to start creates the helper. The component's own Awake
    /// also sets PhotonPingManager.pingManager, which is the field getBestRegion uses.
    /// </summary>
    internal static PhotonPingManager pingManager;
    public static PhotonThunderConnectionType currentConnectionType = PhotonThunderConnectionType.NONE;
    
    public PhotonNetworkManager(): base()
    {
    }
    
    protected void Start()
    {
      if (pingManager == null)
      {
        GameObject go = new GameObject();
        pingManager = go.AddComponent<PhotonPingManager>();
        go.name = "PhotonThunderInnerGO";
        go.hideFlags = HideFlags.HideInHierarchy;
      }

      currentConnectionType = PhotonThunderConnectionType.NONE;
      base.RegisterMatchmakerType(typeof (PhotonMatchmaker));
    }
    
    public override void OnMatchCreate(bool success, string extendedInfo, MatchInfo matchInfo)
    { 
      Logger.logDebug("PhotonNetworkManager :: OnMatchCreate :: {0}", new object[]{matchInfo});
      if (success)
      {
        NetworkAccessToken token = Utility.GetAccessTokenForNetwork(matchInfo.networkId);
        if (token == null)
        {
          Utility.SetAccessTokenForNetwork(matchInfo.networkId, new NetworkAccessToken(matchInfo.accessToken.array));
        }

        StartHost(matchInfo);

      } else
      {
        Logger.logError("PhotonNetworkManager :: OnMatchCreate :: Create failed: {0}", new object[]{matchInfo});
      }
    }

    public override void OnMatchJoined(bool success, string extendedInfo, MatchInfo matchInfo)
    {      
      Logger.logDebug("PhotonNetworkManager :: OnMatchJoined :: {0}", new object[]{matchInfo});
      if (success)
      {
        if (matchInfo.usingRelay)
        {
           NetworkAccessToken token = Utility.GetAccessTokenForNetwork(matchInfo.networkId);
           if (token == null)
           {
             Utility.SetAccessTokenForNetwork(matchInfo.networkId, new NetworkAccessToken(matchInfo.accessToken.array));
           }
           
           StartClient(matchInfo);
        } else
        {
           createPunchThroughClient(matchInfo);
        }
      } else 
      {
        Logger.logDebug("PhotonNetworkManager :: OnMatchJoined :: Join Failed: {0}", new object[]{matchInfo});
      }
    }
    
    /// <summary>
    /// Expects matchInfo.address as ip:port. The part after the colon becomes the port to connect
    /// to, while matchInfo.port is the local port the new host binds to. An address without a colon
    /// throws IndexOutOfRangeException, and a non-numeric port throws FormatException.
    /// </summary>
    private void createPunchThroughClient(MatchInfo matchInfo)
    {
      this.matchInfo = matchInfo;
      string[] split = matchInfo.address.Split(':');
      int port = matchInfo.port;
      networkPort = int.Parse(split[1]);
      string ip = split[0];
      if(ip == Network.player.ipAddress)
      {
        networkAddress = "127.0.0.1";
      } else 
      {
        networkAddress = ip;
      }
      
      Logger.logDebug("Attempting to connect to server {0}:{1}", networkAddress, networkPort);
      HostTopology hostTopology;
      // Custom channels are used only when customConfig is on and both the config and the channel
      // list exist. Otherwise a default config uses a reliable-sequenced channel 0 and an
      // unreliable channel 1; either topology allows 8 connections.
      if (this.customConfig && this.connectionConfig != null && this.channels != null)
      {
        this.connectionConfig.Channels.Clear();
        for (int i = 0; i < this.channels.Count; i++)
          this.connectionConfig.AddChannel(this.channels[i]);
        
        hostTopology = new HostTopology(this.connectionConfig, 8);
      } else {
        ConnectionConfig connectionConfig = new ConnectionConfig();
        connectionConfig.AddChannel(QosType.ReliableSequenced);
        connectionConfig.AddChannel(QosType.Unreliable);
        hostTopology = new HostTopology(connectionConfig, 8);
      }
        
      int hostId = TransportAdapter.AddHost(hostTopology, port);
      
      client = new NetworkClient();
      client.Configure(hostTopology);
      client.Connect(this.networkAddress, this.networkPort);
      // Connect has already run at this point; this overwrites the client's non-public m_ClientId
      // with the host id from AddHost.
      client.GetType().GetField("m_ClientId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, hostId);
      base.UseExternalClient(client);
    }
  }
  
  class PhotonPingManager: MonoBehaviour
  {
    public static PhotonPingManager pingManager;

    public PhotonPingManager(): base()
    {
    }
    
    protected void Awake()
    {
      // A newer instance destroys the previous instance's GameObject, so the most recent Awake
      // wins.
      if (pingManager != null && pingManager != this && pingManager.gameObject != null)
      {
        DestroyImmediate(pingManager.gameObject);
      }
      pingManager = this;
      DontDestroyOnLoad(gameObject);
    }
    
    /// <summary>
    /// Returns at once, and the callback runs later from a coroutine. regions and servers are
    /// parallel arrays, and only the text before any colon in a server entry is pinged.
    /// </summary>
    public static void getBestRegion(string[] regions, string[] servers, Action<string> callback)
    {
      Logger.logDebug("Looking for best server...");
      pingManager.StartCoroutine(pingRegions(regions, servers, callback));
    }
    
    private static IEnumerator pingRegions(string[] regions, string[] servers, Action<string> callback)
    {
      var pingStats = new Dictionary<string, int>();

      for (int i = 0; i < servers.Length; i++)
      {
        string server = servers[i];
        string region = regions[i];
        string ip = server.Split(':')[0];
        // The lambda captures this iteration's region. Regions must be distinct, because a
        // repeated key makes Add throw and the count below then never reaches servers.Length.
        pingManager.StartCoroutine(pingIp(ip, (totalTime)=>{pingStats.Add(region, totalTime);}));
      }

      while(pingStats.Count != servers.Length)
      {
        yield return new WaitForSeconds(0.1f);
      }
            
      string bestRegion = null;
      int bestTime = Int32.MaxValue;
      // Keeps the strictly smallest average, so ties go to the first one seen. If every server
      // timed out, all values are Int32.MaxValue and the callback gets null; an empty servers
      // array also gives null.
      foreach(KeyValuePair<string, int> kvp in pingStats)
      {
        if(bestTime > kvp.Value)
        {
          bestRegion = kvp.Key;
          bestTime = kvp.Value;
        }
      }
      
      Logger.logDebug("Best server found: {0}", bestRegion);
      
      callback(bestRegion);
    }
    
    /// <summary>
    /// Sends 10 pings in sequence, each allowed 800 ms, with a 0.1 s pause after each. The first
    /// ping and any that time out are left out of the average.
    /// </summary>
    private static IEnumerator pingIp(string ip, Action<int> callback)
    {
      int count = 10, totalTime = 0, pingCount = 0, i = 0;
      Ping ping;
      Stopwatch stopWatch;
      bool timeouted;

      while (i < count)
      {
        stopWatch = new Stopwatch();
        stopWatch.Start();
        timeouted = false;
        ping = new Ping(ip);
      
        while(!ping.isDone)
        {
          if(stopWatch.ElapsedMilliseconds >= 800)
          {
            timeouted = true;
            break;
          }
          yield return 0;
        }
      
        if(i != 0 && !timeouted)
        {
          totalTime += ping.time;
          pingCount++;
        }
        yield return new WaitForSeconds(0.1f);
        i++;
      }
                  
      // Integer average of the counted pings: 30, 40 and 55 ms give 125 / 3 = 41. With none
      // counted the result is Int32.MaxValue, which loses every comparison.
      totalTime = pingCount == 0 ? Int32.MaxValue : totalTime / pingCount;
      
      callback(totalTime);
    }
  }
}
