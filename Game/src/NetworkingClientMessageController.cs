/*
 * Runs the online start handshake and carries the battle messages for one side of a match.
 * RegisterClientHandlers resets the handshake flags and must run before SendSceneJoined. Each side
 * sends its profile once its battle scene loads, and it takes the first profile that carries the
 * other id. It sends PLAYER_READY once both of those have happened, and the host sends START_GAME
 * when it has counted two distinct ready ids. Every message is stamped with the sender's id, so a
 * receiver can tell its own echo from the opponent's message.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

/// <summary>
/// Carries the battle's messages: board actions, turn hand-over, game over and the online start handshake.
/// In hot-seat, vs-AI and spectate modes they are carried locally; online they go to the host, which echoes them
/// to both sides (MatchmakingController's server handlers), and each side plays them when they come back.
/// </summary>
public class NetworkingClientMessageController : MonoBehaviour
{
    /// <summary>
    /// Awake sets this only while it is null, so a later copy leaves it pointing at the first one.
    /// </summary>
    private static NetworkingClientMessageController instance;
    public static NetworkingClientMessageController Instance { get { return instance; } }

    [HideInInspector]
    public int id = 0; //1 host, 10 client (set by MatchmakingController)

    public float aliveTime = 4f; //Interval of the keep-alive message during an online battle

    /// <summary>
    /// Handshake flags, all reset by RegisterClientHandlers. Each one lets its step happen at most
    /// once per match.
    /// </summary>
    private bool sceneJoined;
    private bool opponentReceived;
    private bool readySent;
    private bool startSent;
    private bool started;
    /// <summary>
    /// The distinct sender ids that have reported ready. The host starts the game when it holds two
    /// of them.
    /// </summary>
    private List<int> readyIds = new List<int>();
    private float lastAlive;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    /// <summary>
    /// When true, each send is played straight back on this side and no network client is used.
    /// </summary>
    private static bool IsLocal
    {
        get { return GameManager.Instance.MonoPlayer || GameManager.Instance.IABehaviour || GameManager.Instance.spectateMode; }
    }

    private static NetworkClient Client
    {
        get { return MatchmakingController.Instance == null ? null : MatchmakingController.Instance.GetNetworkManager().client; }
    }

    #region Handlers
    /// <summary>
    /// MatchmakingController.Instance is used before the client check, so it must exist. Removing
    /// and then adding the disconnect handler leaves exactly one subscription, however many times
    /// this runs.
    /// </summary>
    public void RegisterClientHandlers()
    {
        sceneJoined = false;
        opponentReceived = false;
        readySent = false;
        startSent = false;
        started = false;
        readyIds.Clear();

        MatchmakingController.Instance.OnOpponentDisconnected -= OnOpponentDisconnected;
        MatchmakingController.Instance.OnOpponentDisconnected += OnOpponentDisconnected;

        NetworkClient client = Client;
        if (client == null)
        {
            LogManager.PrintLog("RegisterClientHandlers: no client");
            return;
        }
        // GAME_OVER reuses PlayerReadyMessage, and START_GAME reads no payload.
        client.RegisterHandler(NETWORKING_MESSAGES.PLAYER_RECEIVED, msg => ReceivePlayerInfo(msg.ReadMessage<PlayerInfoMessage>()));
        client.RegisterHandler(NETWORKING_MESSAGES.PLAYER_READY, msg => ReceivePlayerReady(msg.ReadMessage<PlayerReadyMessage>()));
        client.RegisterHandler(NETWORKING_MESSAGES.START_GAME, msg => ReceiveStartGame());
        client.RegisterHandler(NETWORKING_MESSAGES.PLAYER_ACTION, msg => ReceivePlayerAction(msg.ReadMessage<CharacterActionMessage>()));
        client.RegisterHandler(NETWORKING_MESSAGES.SET_CHARACTER_PLAY, msg => ReceiveSetCharacter(msg.ReadMessage<SetCharacterPlayMessage>()));
        client.RegisterHandler(NETWORKING_MESSAGES.GAME_OVER, msg => ReceiveGameOver(msg.ReadMessage<PlayerReadyMessage>()));
        client.RegisterHandler(NETWORKING_MESSAGES.INTHEGAME_NOTIFICATION, msg => ReceiveInGame(msg.ReadMessage<InGameMessage>()));
        LogManager.PrintLog(string.Format("Client Handlers registered! id: {0}", id));
    }

    private void Send(short msgType, MessageBase msg)
    {
        NetworkClient client = Client;
        // A failed send is only logged; it is not retried.
        if (client == null || !client.Send(msgType, msg))
        {
            LogManager.PrintLog(string.Format("Message {0} couldn't be sent", msgType));
        }
    }

    private void Alive(int senderId)
    {
        // Only messages carrying the other side's id count as a sign that the opponent is alive;
        // this side's own echoes are ignored.
        if (senderId != id && MatchmakingController.Instance != null)
        {
            MatchmakingController.Instance.OpponentIsAlive();
        }
    }
    #endregion

    #region Start
    // Sends this side's profile to the other side.
    public void CreateAndSendNetworkingPlayer()
    {
        MatchmakingController.Instance.mySelf = new NetworkingPlayer() { id = id };
        Send(NETWORKING_MESSAGES.PLAYER_RECEIVED, new PlayerInfoMessage()
        {
            senderId = id,
            userId = GameManager.user.id,
            player = JsonUtility.ToJson(GameManager.user)
        });
    }

    // The battle scene is loaded on this side (BattleManager.Awake).
    public void SendSceneJoined()
    {
        // The flag is set first so that CheckReady can fire if the opponent's profile is already
        // in.
        sceneJoined = true;
        CreateAndSendNetworkingPlayer();
        CheckReady();
    }

    private void ReceivePlayerInfo(PlayerInfoMessage msg)
    {
        // Dropping duplicates stops the answer from looping. B's profile reaches A, and A answers.
        // A's answer reaches B, and B answers too. A ignores B's second profile because
        // opponentReceived is already set.
        if (msg.senderId == id || opponentReceived)
        {
            return;
        }
        Alive(msg.senderId);
        opponentReceived = true;
        GameManager.otherUser = JsonUtility.FromJson<Player>(msg.player);
        MatchmakingController.Instance.opponent = new NetworkingPlayer() { id = msg.senderId };
        MatchmakingController.Instance.Fire_OnReceivedOpponentInfo();
        LogManager.PrintLog(string.Format("Opponent received: {0}", GameManager.otherUser.name));

        //The other side may have sent its profile before this side listened: answer with ours
        if (sceneJoined)
        {
            CreateAndSendNetworkingPlayer();
        }
        CheckReady();
    }

    private void CheckReady()
    {
        // Whichever of SendSceneJoined or ReceivePlayerInfo completes the pair is the call that
        // sends ready, and it is sent only once.
        if (sceneJoined && opponentReceived && !readySent)
        {
            readySent = true;
            Send(NETWORKING_MESSAGES.PLAYER_READY, new PlayerReadyMessage() { senderId = id, userId = GameManager.user.id });
        }
    }

    // The host starts the game when both sides are ready.
    private void ReceivePlayerReady(PlayerReadyMessage msg)
    {
        Alive(msg.senderId);
        if (!readyIds.Contains(msg.senderId))
        {
            readyIds.Add(msg.senderId);
        }

        // The host's own echoed ready counts as one of the two ids (1 and 10). Only the host sends
        // START_GAME, and only once.
        if (id == 1 && readyIds.Count >= 2 && !startSent)
        {
            startSent = true;
            Send(NETWORKING_MESSAGES.START_GAME, new EmptyMessage());
        }
    }

    private void ReceiveStartGame()
    {
        // A repeated START_GAME, or one that arrives with no BattleManager, is ignored.
        if (started || BattleManager.Instance == null)
        {
            return;
        }
        started = true;
        // Resetting the timer here means the first keep-alive goes out aliveTime seconds after the
        // start.
        lastAlive = Time.time;
        BattleManager.randomSeed = 0; //Both sides roll the same numbers
        BattleManager.Instance.StartGame();
        MatchmakingController.Instance.BeginDisconnectMonitoring();
    }

    private void ReceiveInGame(InGameMessage msg)
    {
        Alive(msg.senderId);
    }

    private void Update()
    {
        // Keep-alives go out every aliveTime seconds, only after the start and before game over.
        // With 4 they go out at 4 s, 8 s and so on.
        if (!started || BattleManager.Instance == null || BattleManager.Instance.battleState == BattleState.GameOver || Time.time - lastAlive < aliveTime)
        {
            return;
        }
        lastAlive = Time.time;
        InGameMessage msg = new InGameMessage() { senderId = id };
        if (id == 1)
        {
            // The host sends through the server to every client, itself included; Alive ignores
            // its own id.
            NetworkServer.SendToAll(NETWORKING_MESSAGES.INTHEGAME_NOTIFICATION, msg);
        }
        else
        {
            Send(NETWORKING_MESSAGES.INTHEGAME_NOTIFICATION, msg);
        }
    }
    #endregion

    #region Battle
    public void SendNetworkingPlayerAction(CharacterActionMessage msg)
    {
        // The id stamp lets ReceivePlayerAction tell this side's own echo from the opponent's
        // action.
        msg.senderId = id;
        if (IsLocal)
        {
            ReceivePlayerAction(msg);
        }
        else
        {
            Send(NETWORKING_MESSAGES.PLAYER_ACTION, msg);
        }
    }

    private void ReceivePlayerAction(CharacterActionMessage msg)
    {
        Alive(msg.senderId);
        if (BattleManager.Instance == null)
        {
            return;
        }
        // A character or action that cannot be resolved is logged, and the message is dropped.
        CharacterBehaviour character = BattleManager.Instance.GetCharacter(msg.userId, msg.characterId);
        CharacterActions action = character == null ? null : msg.GetAction(character);
        if (action == null)
        {
            LogManager.PrintLog(string.Format("ACTION NOT FOUND: User[{0}] character {1} action {2}", msg.userId, msg.characterId, msg.actionIndex));
            return;
        }

        //The other side's click already did this on its own units
        if (msg.senderId != id)
        {
            // Kind 0 without a turn pass sets walked. Kind 2 restarts the action's turn count and
            // adds one use.
            if (msg.kind == 0 && !msg.passTurn)
            {
                character.walked = true;
            }
            else if (msg.kind == 2)
            {
                action.config.turnCount = 0;
                action.config.usedCount++;
            }
        }
        // The echo of this side's own action and the opponent's action both reach this call; only
        // the steps above differ.
        character.SetAction(action, msg.GetParts(HexagonTableManager.Instance), msg.passTurn, msg.dontClean);
    }

    public void SendNetworkingSetCharacter(SetCharacterPlayMessage msg)
    {
        msg.senderId = id;
        if (IsLocal)
        {
            //Played after the sender has marked itself waiting, as an echo would be
            StartCoroutine(NextFrame(() => ReceiveSetCharacter(msg)));
        }
        else
        {
            Send(NETWORKING_MESSAGES.SET_CHARACTER_PLAY, msg);
        }
    }

    /// <summary>
    /// Yielding null defers the action to the next frame.
    /// </summary>
    private IEnumerator NextFrame(System.Action action)
    {
        yield return null;
        action();
    }

    private void ReceiveSetCharacter(SetCharacterPlayMessage msg)
    {
        Alive(msg.senderId);
        // A character hand-over that arrives outside OnBattle, such as after game over, is
        // dropped.
        if (BattleManager.Instance != null && BattleManager.Instance.battleState == BattleState.OnBattle)
        {
            BattleManager.Instance.SetCharacterToPlay(msg.index);
        }
    }

    // The game is over for userId (who lost or left).
    public void SendGameOver(string userId, int state)
    {
        PlayerReadyMessage msg = new PlayerReadyMessage() { senderId = id, userId = userId };
        if (!IsLocal)
        {
            Send(NETWORKING_MESSAGES.GAME_OVER, msg);
        }
        //Ended here at once too: the other side may be gone
        ReceiveGameOver(msg);
    }

    private void ReceiveGameOver(PlayerReadyMessage msg)
    {
        if (BattleManager.Instance == null)
        {
            return;
        }
        // The side named in userId loses. Here that gives BattleEnd(2, 1), and on the other side
        // BattleEnd(1, 2).
        bool lost = msg.userId == GameManager.user.id;
        BattleManager.Instance.BattleEnd(lost ? 2 : 1, lost ? 1 : 2);
    }

    private void OnOpponentDisconnected(OpponentDisconnectReason reason, System.Action confirm)
    {
        BattleManager battle = BattleManager.Instance;
        // If the match never started, the game goes back to scene 2 when a battle exists, and the
        // status becomes TimedOut. During a battle that has not already ended, this side gets the
        // same BattleEnd(1, 2) that ReceiveGameOver gives when the other user lost.
        if (battle == null || battle.battleState == BattleState.WaitingStart)
        {
            // The match never started: back to the hub, where the matchmaking screen says it timed out.
            if (battle != null)
            {
                GameManager.LoadingScene(2);
            }
            GuiPersistentManager.Instance.SetNetworkingStatus(MatchmakerStatus.TimedOut);
        }
        else if (battle.battleState == BattleState.OnBattle && !battle.CheckEndGame())
        {
            battle.BattleEnd(1, 2);
        }
    }
    #endregion
}
