/*
 * Runs two-player online matchmaking over a Photon-backed UNET matchmaker, and relays gameplay
 * messages when this peer hosts. A search restarts the matchmaker and waits until the Photon
 * client is connected and ready. It then lists matches and joins one that has a single player, or
 * creates its own match. Timed Invoke calls retry a stalled join and send a host that nobody joins
 * back to searching. Once the UNET connection is up on either side, handlers are registered,
 * MatchSetupCompleted fires and the game scene loads. Loss of the opponent is detected from Photon
 * room state, UNET disconnect messages and a message-time watchdog, and is reported through
 * OnOpponentDisconnected at most once per matchmaker session.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.Types;
using System;
using ExitGames.Client.Photon.LoadBalancing;
using ExitGames.Client.Photon;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;

/// <summary>
/// Matchmaking controller for networking purposes
/// </summary>
public class MatchmakingController : MonoBehaviour
{
    /// <summary>
    /// Listeners get the reason and an Action; as raised by Fire_OnOpponentDisconnected, calling
    /// that Action runs Disconnect(true).
    /// </summary>
    public delegate void OpponnentDisconnectedDelegate(OpponentDisconnectReason reason, Action confirmCallback);
    public delegate void OpponentReceivedDelegate();
    public delegate void OpponentConnectedDelegate();
    public delegate void OpponentIsAliveDelegate();


    /// <summary>
    /// Set only by the first instance to run Awake; later instances leave it and their own fields
    /// untouched.
    /// </summary>
    private static MatchmakingController _instance = null;

    /// <summary>
    /// Score of the current search, reused by OnJoinTimedOut so a retry keeps the same score.
    /// </summary>
    private int _currentEloScore;
    private int _currentConnectedPlayers;
    private ulong _currentLobbyID; 

    private bool _isCheckingInternet;

    private bool _findLanMatch;
    private bool _waitingForNetworkingMatch;

    public bool isConnected = false;

    public bool returningToMenu = false;

    /// <summary>
    /// One-shot callback run when a joining client sees its room drop below two players. Before the
    /// UNET connection it retries the join (OnJoinTimedOut); after the connection it reports the
    /// opponent as disconnected.
    /// </summary>
    private Action hostAbandonedMatchEvent;

    [HideInInspector]
    public UnityEngine.Networking.Match.MatchInfo currentMatchInfo;
    [HideInInspector]
    public NetworkingPlayer mySelf;
    [HideInInspector]
    public NetworkingPlayer opponent;
    [HideInInspector]
    public bool isClient { get; set; }

    private NetworkConnection currentConnection;

    public static MatchmakingController Instance
    {
        get
        {
            return _instance;
        }
    }

    private bool matchmakerInitializing; 
    private bool matchmakerReady; // set to true when we establish a connection with photon lb
    public Action onMatchMakerReady; // subscribe to this if you want to do some action when the matchmaker is ready to use.

    /// <summary>
    /// Guards Fire_OnOpponentDisconnected so only the first reason per session reaches listeners;
    /// reset in StartMatchMakerAsync.
    /// </summary>
    private bool notifiedOpponentDisconnected;

    /// <summary>
    /// Raised when the Photon client state becomes Disconnected; subscribers differ by phase (retry
    /// during join, teardown after connecting).
    /// </summary>
    private event System.Action clientDisconnectEvent;

    /// <summary>
    /// Raised only when the Photon disconnect cause is DisconnectByServer; OnJoinTimedOut
    /// subscribes to it while a join is pending.
    /// </summary>
    private event Action matchmakerTimeOutEvent;

    public PhotonThunderConfig _thunderConfig;

    [HideInInspector]
    public PhotonMatchmaker photonMatchmaker;
    public EvrolinNetworkManager manager;
    public event OpponnentDisconnectedDelegate OnOpponentDisconnected;
    public event OpponentReceivedDelegate OnReceivedOponnentInfo;
    public event OpponentIsAliveDelegate OnOpponentIsAlive;
    public event OpponentIsAliveDelegate OnOpponentConnected;
    public event Action MatchSetupCompleted;

    /// <summary>
    /// Holds the score across the random delay between QuickMatch and DelayLoadMatch.
    /// </summary>
    private int storageEloScore;
    /// <summary>
    /// When true, OnMatchCreated schedules no LookForMatches, and the next player-joined event
    /// clears the flag instead of calling CheckLanConnection.
    /// </summary>
    private bool _lanMatch;
    private List<int> connectionIDs = new List<int>();

    void Awake()
    {
        // Only the first instance configures the shared network manager and subscribes the logging
        // handler.
        if (_instance == null)
        {
            _instance = this;

            mySelf = new NetworkingPlayer();
            opponent = new NetworkingPlayer();
            NetworkTransport.Init();
            manager = GetComponent<EvrolinNetworkManager>();
            ConnectionConfig connectionConfig = manager.connectionConfig;
            manager.connectionConfig.NetworkDropThreshold = (byte) 100; // Percentage threshold at which to inform the user that the network is poor.
            manager.connectionConfig.OverflowDropThreshold = (byte)100; // Percentage threshold at which to start dropping the data
            manager.connectionConfig.MaxSentMessageQueueSize = (ushort) 8;
            manager.connectionConfig.MaxConnectionAttempt = (byte) 30;
            manager.connectionConfig.MinUpdateTimeout = 1;
            manager.globalConfig.ThreadAwakeTimeout = 1;

            // UNET channel ids follow list order (0 ReliableSequenced, 1 StateUpdate, 2
            // ReliableFragmented, 3 Unreliable), so reordering changes which QoS every send on a
            // given channel id gets.
            manager.channels.Clear();
            manager.channels.Add(QosType.ReliableSequenced);
            manager.channels.Add(QosType.StateUpdate);
            manager.channels.Add(QosType.ReliableFragmented);
            manager.channels.Add(QosType.Unreliable);
            _thunderConfig = PhotonUtils.getThunderConfig();

            // Keeps OnOpponentDisconnected non-null, so Fire_OnOpponentDisconnected always has a
            // listener to call with its teardown callback.
            OnOpponentDisconnected += this.HandleOnOpponentDisconnected;
        }

    }
    void OnConnectionDroppedEvent()
    {
        LogManager.PrintLog("OnConnectionDroppedEvent");

        Fire_OnOpponentDisconnected(OpponentDisconnectReason.Disconnected);
    }
    void HandleOnOpponentDisconnected(OpponentDisconnectReason reason, Action confirm)
    {
        LogManager.PrintLog("Opponent disconnected! " + reason);
    }
    // Use this for initialization
    void Start()
    {
    }

    #region HOST_MATCH
    /// <summary>
    /// Calls LoadMatch with ELO score, it will find a match with similar ELO score
    /// </summary>
    /// <param name="eloScore"></param>
    public void QuickMatch(int eloScore = 0)
    {
        LogManager.PrintLog("QuickMatch");
        storageEloScore = eloScore;
        // Reseeds with a value from 0 to 99 drawn from the current generator state before picking
        // the delay.
        UnityEngine.Random.InitState(UnityEngine.Random.Range(0, 100));
        // A random 0 to 6 second delay before searching; DelayLoadMatch is called by name, so
        // renaming it breaks this silently.
        Invoke("DelayLoadMatch", UnityEngine.Random.Range(0, 6f));
    }
    public void DelayLoadMatch()
    {
        LoadMatch(storageEloScore, string.Empty);
    }

    /// <summary>
    /// Loads a match                   
    /// </summary>
    /// <param name="eloScore"></param>
    /// <param name="matchName"></param>
    void LoadMatch(int eloScore, string matchName = "")
    {
        LogManager.PrintLog($"LoadMatch {matchName} | connectionType: {PhotonNetworkManager.currentConnectionType}");
        _currentEloScore = eloScore;
        // The listing runs only after the matchmaker restart completes; results arrive in
        // OnMatchesLoaded, which joins or creates.
        ExecuteWhenMatchmakerIsReady(()=> {          
            // request a list of matches
            manager.matchMaker.ListMatches(0, 20, matchName,false, 0,0, OnMatchesLoaded);
        });    
    }

    void ExecuteWhenMatchmakerIsReady(Action action)
    {
        // if there's already a match happening, leave it.
        manager.StopHost();

        // Replaces any pending ready action, so only the latest request runs after the restart.
        onMatchMakerReady = action;
        LogManager.PrintLog("Initializing matchmaker...");
        // Clears timers from an earlier search so they cannot fire into the new one.
        CancelInvoke("OnJoinTimedOut");
        CancelInvoke("ReloadAndChangeToLanMatch");
        if (matchmakerCoroutine != null)
        {
            StopCoroutine(matchmakerCoroutine);
        }
        // Restarting the coroutine abandons a half-finished earlier connection attempt.
        matchmakerCoroutine = StartCoroutine(StartMatchMakerAsync());
    }

    IEnumerator StartMatchMakerAsync()
    {
        LogManager.PrintLog("Starting matchmaker, connectionType: " + _thunderConfig.connectionType);
        // Per-session flags are reset here; this is the only place notifiedOpponentDisconnected
        // becomes false again.
        matchmakerReady = false;
        notifiedOpponentDisconnected = false;
        didDesync = false;
        exitingToMainMenu = false;
        isGoingToMultiplayerOnline = false;
        isConnected = false;

        // Removing handlers first keeps a previous session's retry or drop handling from reacting
        // to the restart.
        matchmakerTimeOutEvent -= OnJoinTimedOut;
        clientDisconnectEvent = null;
        manager.ConnectionDroppedEvent -= OnConnectionDroppedEvent;
        // The short wait between stop and start lets the old matchmaker shut down; the cast below
        // requires the new matchmaker to be a PhotonMatchmaker.
        manager.StopMatchMaker();
        yield return new WaitForSeconds(.1f);
        manager.StartMatchMaker();
        photonMatchmaker = manager.matchMaker as PhotonMatchmaker;

        // Polls once per second with no upper limit until a client exists and reports connected
        // and ready.
        while (photonMatchmaker.client == null || !photonMatchmaker.client.IsConnectedAndReady)
        {
            yield return new WaitForSeconds(1f);
        }
        // did the player quit during the connection?
        PhotonClient sessionClient = photonMatchmaker.client;
        // After the extra second, the captured client is compared with the current one, so a
        // client replaced or dropped meanwhile ends the coroutine without running the ready
        // action.
        yield return new WaitForSeconds(1f);
        if (sessionClient == photonMatchmaker.client && sessionClient.IsConnectedAndReady)
        {
            // Photon callbacks are attached only to a client that passed the stability check.
            sessionClient.OnEventAction += OnClientEventAction;
            sessionClient.OnStateChangeAction += OnClientStateChanged;
            sessionClient.OnOpResponseAction += OnOpResponseAction;

            photonMatchmaker.startKeepAlive();
            LogManager.PrintLog("MATCHMAKER INITIALIZED! " + PhotonNetworkManager.currentConnectionType);

            // A second one-second check repeats the same test before the matchmaker is declared
            // ready.
            yield return new WaitForSeconds(1);
            if (sessionClient == photonMatchmaker.client && sessionClient.IsConnectedAndReady)
            {
                // The action is cleared before it runs, so it runs once even if it starts a new
                // request; a failed check leaves it stored but not run.
                matchmakerReady = true;
                var action = onMatchMakerReady;
                onMatchMakerReady = null;
                if (action != null)
                {
                    action();
                }
            }
        }
    }

    private void OnOpResponseAction(OperationResponse obj)
    {
        LogManager.PrintLog("~~~~~~~~~~~~  OnOpResponseAction = " + obj.ToStringFull());
    }

    void OnClientStatusChanged(StatusCode statusCode)
    {
        LogManager.PrintLog("!!!!!!!!!! STATUS CODE = " + statusCode + "!!!!!!!!!!");
    }

    void OnClientStateChanged(ClientState state)
    {       
        if (GuiPersistentManager.Instance != null)
        {
            GuiPersistentManager.Instance.RegisterClientStatus(state);
        }       
        LogManager.PrintLog("===================== CLIENT ACTION: " + state + " | Cause: " + photonMatchmaker.client.DisconnectedCause.ToString());
        // Disconnect subscribers run first; the timeout retry runs only when the server caused the
        // disconnect.
        if (state == ClientState.Disconnected)
        {
            if (clientDisconnectEvent != null)
            {
                clientDisconnectEvent();
            }
            if (photonMatchmaker.client.DisconnectedCause == DisconnectCause.DisconnectByServer)
            {
                if (matchmakerTimeOutEvent != null)
                {
                    matchmakerTimeOutEvent();
                }
            }
        }
    }
    private void OnClientEventAction(EventData obj)
    {
        // This event code returns early, skipping all handling and logging below.
        if (obj.Code == 155)
        {
            return;
        }

        switch (obj.Code)
        {
            case 101: // some player joined the room
                // A join while _lanMatch is set only consumes the flag, so it affects just one
                // join event.
                if (!_lanMatch)
                {
                    CheckLanConnection(obj);
                }
                else
                {
                    _lanMatch = false;
                }
                // Someone joined this host's room, so the scheduled switch back to searching is
                // dropped.
                CancelInvoke("LookForMatches");
                break;
            default:
                break;
        }


        // Any room event lets a joining client notice the host has left, with a player count under
        // two.
        if (isClient && photonMatchmaker.client.CurrentRoom != null)
        {
            LogManager.PrintLog("Current Room: " + photonMatchmaker.client.CurrentRoom.ToStringFull());
            if (photonMatchmaker.client.CurrentRoom.PlayerCount < 2 && hostAbandonedMatchEvent != null)
            {
                LogManager.PrintLog("HOST ABANDONED MATCH!");
                // Copied and cleared before the call so a callback that triggers more events
                // cannot run twice.
                var callback = hostAbandonedMatchEvent;
                hostAbandonedMatchEvent = null;
                callback();
            }
        }

        foreach (var parameter in obj.Parameters)
        {
            LogManager.PrintLog("DICTIONARY! " + parameter.Key + " | " + parameter.Value);
        }
        LogManager.PrintLog("CLIENT CHANGED! EVENT: " + obj.ToStringFull());
    }

    void CheckLanConnection(EventData obj)
    {
    }

    void ReloadAndChangeToLanMatch()
    {
        LogManager.PrintLog("ReloadAndChangeToLanMatch");
        // Setting this flag stops OnMatchCreated from scheduling LookForMatches for the new match.
        _lanMatch = true;

        // Only a host with a created match tries to remove it from the listing; any exception is
        // swallowed so teardown continues.
        if(!isClient && currentMatchInfo != null)
        {
            LogManager.PrintLog("Trying to destroy match");
            try
            {

                photonMatchmaker.DestroyMatch(currentMatchInfo.networkId, currentMatchInfo.domain, OnMatchDestroyRequestComplete);
            }
            catch (Exception)
            {

            }
        }
        manager.StopHost();

        // Both roles switch to RELAY; the host branch also cancels its pending search.
        _thunderConfig.connectionType = PhotonThunderConnectionType.RELAY;
        if (!isClient)
        {
            LogManager.PrintLog("Changing connection type to RELAY");
            _thunderConfig.connectionType = PhotonThunderConnectionType.RELAY;
            CancelInvoke("LookForMatches");
        }

        // Without _findLanMatch the peer hosts a fresh match after a matchmaker restart; otherwise
        // it searches with score 0.
        if (!_findLanMatch)
        {
            LogManager.PrintLog("NOT _findLanMatch");
            ExecuteWhenMatchmakerIsReady(() =>
            {
                CreateMatch();
            });
        }
        else
        {
            LoadMatch(0);
        }
    }

    private void OnMatchDestroyRequestComplete(bool success, string extendedInfo)
    {
        LogManager.PrintLog("OnMatchDestroyRequestComplete " + success);
    }

    /// <summary>
    /// Creates a new match
    /// </summary>
    /// <param name="matchName"></param>
    /// <param name="matchSize"></param>
    void CreateMatch(string matchName = "", uint matchSize = 2)
    {
        // Marks this peer as host; OnStartGame and SetupInGameMessageHandler branch on this flag.
        isClient = false;
        LogManager.PrintLog($"CreateMatch {matchName} | connectionType: {PhotonNetworkManager.currentConnectionType}");
        // create a new match, delegate OnMatchCreate will execute when this is completed 
        manager.matchMaker.CreateMatch(matchName,
                                       matchSize,
                                       true,
                                       string.Empty,
                                       string.Empty,
                                       "",
                                       0,
                                       0,
                                       OnMatchCreated);
    }

    void OnJoinTimedOut()
    {
        LogManager.PrintLog("Join match failed, retrying...");
        // Unsubscribing first keeps a later server disconnect from starting a second retry for the
        // same attempt.
        matchmakerTimeOutEvent -= OnJoinTimedOut;
        // LoadMatch restarts the matchmaker, which also cancels any still-pending OnJoinTimedOut
        // invoke.
        LoadMatch(_currentEloScore);
    }


    // if we didn't find any match, then create our own
    void OnMatchesLoaded(bool success, string extendedINfo, List<MatchInfoSnapshot> matches)
    {
        // The chosen match is the last one in the list with exactly one player; no score
        // comparison is made. With sizes [2, 1, 1] the third match is chosen.
        manager.matches = matches;
        LogManager.PrintLog("Current available matches: " + matches.Count);
        MatchInfoSnapshot lowestEloDiffMatch = null;

        foreach (MatchInfoSnapshot match in manager.matches)
        {
            LogManager.PrintLog("Match ID: " + match.networkId + " | Match name: " + match.name + " | Current elo score: " + match.averageEloScore + " | Players count: " + match.currentSize);
            if (match.currentSize == 1)
            {
                lowestEloDiffMatch = match;
            }
        }

        // A failed listing, or no single-player match, leads to hosting a new match.
        if (success && lowestEloDiffMatch != null)
        {
            // While joining, either the host leaving the room or a server disconnect triggers a
            // retry.
            hostAbandonedMatchEvent = OnJoinTimedOut;
            matchmakerTimeOutEvent += OnJoinTimedOut;
            isClient = true;
            // The retry timer after this call uses an integer range, so it fires 6, 7, 8 or 9
            // seconds later unless OnMatchJoined succeeds first.
            manager.matchMaker.JoinMatch(lowestEloDiffMatch.networkId, "", "", "", 0, 0, OnMatchJoined);

            // in case we can't join the match, maybe we're being blocked by other player because they depend on a host to join
            Invoke("OnJoinTimedOut", UnityEngine.Random.Range(6,10));
        }
        else
        {
            LogManager.PrintLog("No matches found, creating...");
            CreateMatch();
        }
    }

    /// <summary>
    /// A match was joined
    /// </summary>
    /// <param name="success"></param>
    /// <param name="extendedInfo"></param>
    /// <param name="info"></param>
    void OnMatchJoined(bool success, string extendedInfo, MatchInfo info)
    {
        // On failure only a log is written; the OnJoinTimedOut timer set in OnMatchesLoaded stays
        // armed and performs the retry.
        if (success)
        {
            isClient = true;
            LogManager.PrintLog($"Joined in match: MatchID = {info.networkId} | extendedInfo: {extendedInfo}");
            // The join went through, so the fallback timer is cancelled; a Photon disconnect
            // before the UNET connection still retries through OnClientDisconnectedDuringJoin.
            CancelInvoke("OnJoinTimedOut");
            clientDisconnectEvent += OnClientDisconnectedDuringJoin;
            currentMatchInfo = info;
            // manager.client is used right after this call to register the Connect handler.
            manager.OnMatchJoined(success, extendedInfo, info);
            Utility.SetAccessTokenForNetwork(info.networkId, info.accessToken);
            manager.client.RegisterHandler(MsgType.Connect, OnConnectedAsClient);
            LogManager.PrintLog($"MatchInfo. IP Address: {info.address} | Port: {info.port} | UseRelay: {info.usingRelay}");
        }
        else
        {
            LogManager.PrintLog("Couldn't join. Reason: " + extendedInfo);
        }
    }

    // delegate will be executed when the match has been created.
    void OnMatchCreated(bool success, string extendedINfo, MatchInfo matchInfo)
    {
        if (success)
        {
            // Only the success path records the match and registers server handlers; a failure is
            // logged and nothing in this class retries it.
            LogManager.PrintLog($"Match successful created! | MatchID = {matchInfo.networkId} | IP: = {matchInfo.address} | Port: = {matchInfo.port} | UseRelay: = {matchInfo.usingRelay}");
            manager.OnMatchCreate(success, extendedINfo, matchInfo);
            currentMatchInfo = matchInfo;
            Utility.SetAccessTokenForNetwork(matchInfo.networkId, matchInfo.accessToken);
            AddServerHandlers();
            if (!_lanMatch)
            {
                // A host with no opponent after 35 to 45 seconds drops the match and searches
                // again through LookForMatches.
                Invoke("LookForMatches", UnityEngine.Random.Range(35f, 45));
            }
        }
        else
        {
            LogManager.PrintLog("Match couldn't be created " + extendedINfo);
        }
    }

    void LookForMatches()
    {
        LogManager.PrintLog("Retrying looking for match...");
        // Disconnect(false) cancels every pending invoke and coroutine before the new search; the
        // search uses score 0, not the stored score.
        Disconnect(false);
        LoadMatch(0);
    }
    #endregion

    public EvrolinNetworkManager GetNetworkManager()
    {
        return manager;
    }

    public NetworkConnection GetConnection()
    {
        return currentConnection;
    }

    #region CLIENT_HANDLERS
    void AddServerHandlers()
    {
        // Handlers are registered on the static NetworkServer; the custom ones mostly relay the
        // payload to every connection, the sender included.
        NetworkServer.RegisterHandler(MsgType.Connect, OnClientConnected);
        NetworkServer.RegisterHandler(MsgType.AddPlayer, OnPlayerAdded);
        NetworkServer.RegisterHandler(MsgType.Disconnect, OnDisconnected);
        NetworkServer.RegisterHandler(MsgType.Error, OnError);
        NetworkServer.RegisterHandler(MsgType.Ready, OnReady);
        NetworkServer.RegisterHandler(NETWORKING_MESSAGES.PLAYER_READY, OnPlayerReady);
        NetworkServer.RegisterHandler(NETWORKING_MESSAGES.START_GAME, OnStartGame);
        NetworkServer.RegisterHandler(NETWORKING_MESSAGES.PLAYER_ACTION, OnNetworkingPlayerAction);
        NetworkServer.RegisterHandler(NETWORKING_MESSAGES.SET_CHARACTER_PLAY, OnNetworkingCharacterSet);
        NetworkServer.RegisterHandler(NETWORKING_MESSAGES.GET_READY_PHASE, OnNetworkingReadyPhase);
        NetworkServer.RegisterHandler(NETWORKING_MESSAGES.GAME_OVER, OnGameOver);
        NetworkServer.RegisterHandler(NETWORKING_MESSAGES.PLAYER_RECEIVED, OnPlayerReceived);
        LogManager.PrintLog("Server Handlers registered!");
    }

    void OnPlayerReceived(NetworkMessage msg)
    {
        try
        {
            var data = msg.ReadMessage<PlayerInfoMessage>();
            // Any read or send failure is caught and logged, so a bad payload does not break the
            // server loop.
            NetworkServer.SendToAll(msg.msgType, data);
        }
        catch (Exception e)
        {
            LogManager.PrintLog("Player couldn't be sent... Exception: " + e);
        }
    }


    /// <summary>
    /// Unregisters all server handlers
    /// </summary>
    void UnRegisterHandlers()
    {
        LogManager.PrintLog("UnregisterHandlers");
        // Clears every NetworkServer handler, including Connect and the relays registered in
        // AddServerHandlers.
        NetworkServer.ClearHandlers();
    }

    void OnClientConnected(NetworkMessage netMsg)
    {
        LogManager.PrintLog("Player connected to server!");
        // A client reached this host, so timers that would tear down or replace the match are
        // cancelled.
        CancelInvoke("ReloadAndChangeToLanMatch");
        CancelInvoke("LookForMatches");

        // The host sets id 1 here and a joining client sets 10 in OnConnectedAsClient; both then
        // register the same client handlers.
        NetworkingClientMessageController.Instance.id = 1;
        NetworkTransport.Init();
        NetworkingClientMessageController.Instance.RegisterClientHandlers();
        // From here a Photon disconnect or a dropped UNET connection is treated as losing the
        // opponent.
        clientDisconnectEvent += OnClientDisconnected;
        manager.ConnectionDroppedEvent += OnConnectionDroppedEvent;
        // Fired before the scene change in SetupInGameMessageHandler.
        if (MatchSetupCompleted != null)
        {
            MatchSetupCompleted();
        }
        SetupInGameMessageHandler();
    }

    void SetupInGameMessageHandler()
    {
        // we have to set up the inthegame messages here because it was causing issues when updating network message handlers in gui-scene.
        if (isClient)
        {
            // The in-game notification handler is registered on the side that matches the current
            // role.
            GetNetworkManager().client.RegisterHandler(NETWORKING_MESSAGES.INTHEGAME_NOTIFICATION, HandleInGameMessage);
        }
        else
        {
            NetworkServer.RegisterHandler(NETWORKING_MESSAGES.INTHEGAME_NOTIFICATION, HandleInGameMessage);
        }

        // Match has been setup, changetoscene
        GuiPersistentManager.Instance.SetNetworkingStatus(MatchmakerStatus.WaitingEnemy);
        // Loads scene 3 once the match is set up; reached from both OnClientConnected and
        // OnConnectedAsClient.
        GameManager.LoadingScene(3);
    }

    private void HandleInGameMessage(NetworkMessage netMsg)
    {
        var msg = netMsg.ReadMessage<InGameMessage>();
    }

    public void OnConnectedAsClient(NetworkMessage netMsg)
    {
        LogManager.PrintLog("Player connected as client!");
        CancelInvoke("LookForMatches");
        CancelInvoke("ReloadAndChangeToLanMatch");
        // After connecting, the host leaving the room is reported as a disconnect instead of
        // retrying the join.
        hostAbandonedMatchEvent = () =>
        {
            Fire_OnOpponentDisconnected(OpponentDisconnectReason.Disconnected);
        };
        // The join-phase retry no longer applies once connected; OnClientDisconnected takes over
        // below.
        clientDisconnectEvent -= OnClientDisconnectedDuringJoin;

        NetworkingClientMessageController.Instance.id = 10;
        NetworkTransport.Init();
        NetworkingClientMessageController.Instance.RegisterClientHandlers();

        if (manager.client != null)
        {
            // UNET Disconnect and Error messages both go to OnDisconnected, which maps the
            // connection's last error to a reason.
            manager.client.RegisterHandler(MsgType.Disconnect, OnDisconnected);
            manager.client.RegisterHandler(MsgType.Error, OnDisconnected);
        }
        clientDisconnectEvent += OnClientDisconnected;
        manager.ConnectionDroppedEvent += OnConnectionDroppedEvent;

        if (MatchSetupCompleted != null)
        {
            MatchSetupCompleted();
        }
        SetupInGameMessageHandler();
    }

    void OnClientDisconnected()
    {
        LogManager.PrintLog("OnClientDisconnected");

        Fire_OnOpponentDisconnected(OpponentDisconnectReason.Disconnected);
        Disconnect(false);
    }

    void OnClientDisconnectedDuringJoin()
    {
        LogManager.PrintLog("OnClientDisconnectedDuringJoin");
        // Retries the whole search 5 seconds after Photon drops during a join, unless a restart
        // cancels it first.
        Invoke("OnJoinTimedOut", 5f);
    }

    float lastMessageTime = -1;
    Coroutine matchmakerCoroutine;
    bool didDesync;
    bool exitingToMainMenu;
    bool isGoingToMultiplayerOnline;

    public void BeginDisconnectMonitoring()
    {
        LogManager.PrintLog("BeginDisconnectMonitoring");
        // Stopping any earlier monitor first ensures only one watchdog runs.
        EndDisconnectMonitoring();
        disconnectMonitor = StartCoroutine(MonitorDisconnect());
    }

    public void EndDisconnectMonitoring()
    {
        if (disconnectMonitor != null)
        {
            LogManager.PrintLog("EndDisconnectMonitoring");
            // Also cancels the pending drop timer, so stopping monitoring cannot leave a late
            // OnConnectionDroppedEvent.
            CancelInvoke("OnConnectionDroppedEvent");
            StopCoroutine(disconnectMonitor);
            disconnectMonitor = null;
        }
    }

    Coroutine disconnectMonitor;

    IEnumerator MonitorDisconnect()
    {

        // Starting from -1 makes the first tick that sees any message time arm the 16-second
        // timer.
        lastMessageTime = -1;
        while (true)
        {

            // Checks every 4 seconds; the Photon room check and the UNET message check run
            // independently.
            yield return new WaitForSeconds(4f);
            if (photonMatchmaker != null && photonMatchmaker.client != null)
            {
                Room room = photonMatchmaker.client.CurrentRoom;
                // A missing room, a lone player or a client that is not ready counts as a timeout,
                // reported once through the guarded Fire method.
                if (room == null || room.PlayerCount == 1 || !photonMatchmaker.client.IsConnectedAndReady)
                {
                    Fire_OnOpponentDisconnected(OpponentDisconnectReason.Timedout);
                    EndDisconnectMonitoring();
                }
            }




            List<NetworkClient> clients = NetworkClient.allClients;
            for (int i = 0; i < clients.Count; i++)
            {
                // Each change in last message time restarts a 16-second drop timer. If times
                // change at t=4 the timer is due at t=20, and with no newer message by then
                // OnConnectionDroppedEvent fires.
                if (clients[i].connection.lastMessageTime != lastMessageTime)
                {
                    CancelInvoke("OnConnectionDroppedEvent");
                    Invoke("OnConnectionDroppedEvent", 16f);
                    lastMessageTime = clients[i].connection.lastMessageTime;
                }
            }
        }
    }

    public void OpponentIsAlive()
    {
        // A liveness notice cancels the drop timer and resets the time, so the next monitor tick
        // re-arms it from fresh data.
        CancelInvoke("OnConnectionDroppedEvent");
        lastMessageTime = -1;
        if (OnOpponentIsAlive != null)
        {
            OnOpponentIsAlive();
        }
    }
    public void Disconnect(bool goToMainMenu = true)
    {
        LogManager.PrintLog("Disconnect " + goToMainMenu);
        // Join-retry hooks and search flags are cleared so nothing re-enters matchmaking after
        // teardown.
        matchmakerTimeOutEvent -= OnJoinTimedOut;
        hostAbandonedMatchEvent = null;
        _findLanMatch = false;
        _lanMatch = false;
        matchmakerReady = false;
        EndDisconnectMonitoring();
        // Unity's bool check on this fails once the component is destroyed, and then the invoke
        // and coroutine cleanup is skipped.
        if (this)
        {
            // Cancels every name-based timer and stops the matchmaker and monitor coroutines at
            // once.
            CancelInvoke();
            StopAllCoroutines();
        }

        if (manager.client != null)
        {
            manager.client.Disconnect();
        }
        manager.StopHost();
        // The opponent reference is dropped; Awake is the only place it is created.
        opponent = null;

        // Only records that an exit was asked for; the flag is cleared again when the matchmaker
        // restarts.
        if (goToMainMenu && !exitingToMainMenu)
        {
            exitingToMainMenu = true;
        }
    }
    #endregion

    #region GAME_HANDLERS
    public void LoadOnlineMatchScene()
    {
        // isConnected stays true until the next matchmaker restart clears it.
        isConnected = true;
        LogManager.PrintLog("LoadOnlineMatchScene ");

        NetworkingClientMessageController.Instance.RegisterClientHandlers();

        NetworkingClientMessageController.Instance.CreateAndSendNetworkingPlayer();

    }

    void OnReady(NetworkMessage netMsg)
    {
        // Marks the sending connection ready in ClientScene.
        ClientScene.Ready(netMsg.conn);
        LogManager.PrintLog("Player Ready!");
    }

    void OnPlayerAdded(NetworkMessage netMsg)
    {
        LogManager.PrintLog("Player Added!");
        AddPlayerMessage msg = netMsg.ReadMessage<AddPlayerMessage>();
        LogManager.PrintLog(msg.msgSize.ToString());

    }

    /// <summary>
    /// Both players are ready to start
    /// </summary>
    /// <param name="netMsg"></param>
    void OnPlayerReady(NetworkMessage netMsg)
    {
        // The host rebroadcasts the ready message to all connections, the sender included.
        NetworkServer.SendToAll(NETWORKING_MESSAGES.PLAYER_READY, netMsg.ReadMessage<PlayerReadyMessage>());
    }

    // initialize the game loop
    void OnStartGame(NetworkMessage netMsg)
    {
        // Server and client ids swap by role: when isClient is false the host reports its own user
        // as server and the other user as client.
        Analytics.CustomEvent("StartBattle", new Dictionary<string, object>
        {
            { "ServerId" , isClient ? GameManager.otherUser.id : GameManager.user.id },
            { "ClientId" ,isClient? GameManager.user.id : GameManager.otherUser.id  }
        });


        // The start signal is rebroadcast so both peers start from the same message.
        NetworkServer.SendToAll(NETWORKING_MESSAGES.START_GAME, netMsg.ReadMessage<EmptyMessage>());
    }

    /// <summary>
    /// Send a message or "action" from a player to the player connected to
    /// </summary>
    /// <param name="netMsg"></param>
    void OnNetworkingPlayerAction(NetworkMessage netMsg)
    {
        NetworkServer.SendToAll(NETWORKING_MESSAGES.PLAYER_ACTION, netMsg.ReadMessage<CharacterActionMessage>());
    }

    void OnNetworkingCharacterSet(NetworkMessage netMsg)
    {
        NetworkServer.SendToAll(NETWORKING_MESSAGES.SET_CHARACTER_PLAY, netMsg.ReadMessage<SetCharacterPlayMessage>());

    }

    void OnNetworkingReadyPhase(NetworkMessage netMsg)
    {
        // The ready-phase payload is read with the same type as the character selection message.
        NetworkServer.SendToAll(NETWORKING_MESSAGES.GET_READY_PHASE, netMsg.ReadMessage<SetCharacterPlayMessage>());
    }

    void OnTimeOutGameOver(NetworkMessage netMsg)
    {
        NetworkServer.SendToAll(NETWORKING_MESSAGES.TIMEOUT_GAME_OVER, netMsg.ReadMessage<PlayerReadyMessage>());
    }

    void OnGameOver(NetworkMessage netMsg)
    {
        NetworkServer.SendToAll(NETWORKING_MESSAGES.GAME_OVER, netMsg.ReadMessage<PlayerReadyMessage>());
    }

    void OnDisconnected(NetworkMessage netMsg)
    {
        LogManager.PrintLog("Client disconnected from host");

        // The reason comes from the connection's last error; the teardown follows right after.
        Fire_OnOpponentDisconnected(netMsg);

        Disconnect(false);
    }

    void Fire_OnOpponentDisconnected(NetworkMessage netMsg)
    {
        // Defaults to Disconnected, which also covers a null message and NetworkError.Ok; Timeout
        // maps to Timedout and any other error to UnknownError.
        OpponentDisconnectReason disconnectReason = OpponentDisconnectReason.Disconnected;
        if (netMsg != null)
        {
            switch (netMsg.conn.lastError)
            {
                case NetworkError.Ok:
                    break;
                case NetworkError.Timeout:
                    disconnectReason = OpponentDisconnectReason.Timedout;
                    break;
                default: // some error, same as we just disconnected
                    disconnectReason = OpponentDisconnectReason.UnknownError;
                    break;
            }
        }
        Fire_OnOpponentDisconnected(disconnectReason);
    }
    void Fire_OnOpponentDisconnected(OpponentDisconnectReason disconnectReason)
    {
        // Only the first reason in a session reaches listeners; if a desync is reported and the
        // drop timer fires later, only Desync is seen.
        if (!notifiedOpponentDisconnected)
        {
            notifiedOpponentDisconnected = true;
            if (OnOpponentDisconnected != null)
            {
                // Teardown is left to the listener, which calls the Action to run
                // Disconnect(true).
                OnOpponentDisconnected(disconnectReason, () =>
                {
                    Disconnect(true);
                });
            }
        }
    }
    public void Fire_OnReceivedOpponentInfo()
    {
        if (OnReceivedOponnentInfo != null)
        {
            OnReceivedOponnentInfo();
        }
    }
    void Fire_OnOpponentConnected()
    {
        if (OnOpponentConnected != null)
        {
            OnOpponentConnected();
        }
    }
    public void NotifyMatchDesync()
    {
        // Records the desync, then reports it through the same once-per-session path as other
        // disconnects.
        didDesync = true;
        Fire_OnOpponentDisconnected(OpponentDisconnectReason.Desync);
    }
    void OnError(NetworkMessage netMsg)
    {
        LogManager.PrintLog("Received server error! " + netMsg);
    }

    void OnCommandReceived(NetworkMessage netMsg)
    {
        LogManager.PrintLog("Command received! ");
    }

    void OnMatchRejected(NetworkMessage netMsg)
    {
    }
    #endregion

    private string LoadRandomRoomName(int length)
    {
        // The integer Range below has an exclusive upper bound, so indexes stay in 0 to 61 for
        // these 62 characters.
        string alphaNumericString = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        string generatedString = string.Empty;
        for (int i = 0; i < length; i++)
        {
            // A length of zero or less skips the loop and returns an empty string.
            generatedString += alphaNumericString[UnityEngine.Random.Range(0, alphaNumericString.Length)];
        }

        return generatedString;
    }
}
