using ExitGames.Client.Photon.LoadBalancing;
using stuncsharp;

namespace stuncsharp
{
    /// <summary>High level architecture to manage Photon Stun clients.</summary>
    public class StunAPI
    {
        private static volatile StunClient stunClient;

        private StunAPI() { }

        /// <summary>Register the client which will start to use the STUN protocol.</summary>
        public static void registerClient(LoadBalancingClient client, StunClient.receiveChannel callback)
        {
            if (stunClient != null)
            {
                stunClient.CleanUp();
                stunClient = null;
            }
            stunClient = new StunClient(client, callback);
        }

        /// <summary>Change the behaviour of the STUN client : If a client is true is punch-relay, false full-punch.</summary>
        public static void SetRelay(bool relay)
        {
            if (stunClient == null)
                return;

            stunClient.setRelay(relay);
        }

        /// <summary>Free the memory of the StunClient.</summary>
        public static void quit()
        {
            if (stunClient == null)
                return;

            stunClient.CleanUp();
        }

        /// <summary>Pulse function that will be called every update.</summary>
        public static void Service()
        {
            if (stunClient == null)
                return;

            stunClient.Update();
        }
    }
}
