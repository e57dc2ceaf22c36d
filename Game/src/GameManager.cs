/*
 * The persistent game singleton, kept across scenes: the game data loaded from the shipped tables,
 * the view content, the players of the current match and the mode flags of that match. At boot it
 * moves old login keys and opens the login scene; after a battle it applies the result to the
 * local profile, saves it and uploads it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    private static GameManager instance;
    public static GameManager Instance
    {
        get
        {
            return instance;
        }
    }

    public static Player user;
    public static Player otherUser;
    public static Player spectateUser;
    public static int playersInGame;

    [HideInInspector]
    public GameData data;
    [Header("Content")]
    public GameContentPackage content = new GameContentPackage();

    /// <summary>
    /// MonoPlayer: both sides are played on this device (hot seat). IABehaviour: the other side is
    /// played by the AI. spectateMode: AI against AI, watched. tempIA marks an IABehaviour that
    /// only lasts for this match (the matchmaking gave an AI opponent).
    /// </summary>
    [Header("Mode")]
    public bool MonoPlayer;
    public bool IABehaviour;
    public bool spectateMode;
    [HideInInspector]
    public bool tempIA;
    [HideInInspector]
    public bool autoBattle;

    /// <summary>
    /// Turned on while the local player's character waits for a command, the AI plays that turn
    /// at once; later turns see autoBattle when they start.
    /// </summary>
    public bool AutoBattle
    {
        get
        {
            return autoBattle;
        }
        set
        {
            autoBattle = value;

            BattleManager battle = BattleManager.Instance;
            if (value && battle != null && battle.battleState == BattleState.OnBattle && !battle.waitingCharacterTurn
                && battle.GetCurrentCharacter().state == CharacterState.Behaviour)
            {
                battle.ForcedAIBehaviour();
            }
        }
    }

    private void Awake()
    {
        // The first instance stays; the copy of a reloaded boot scene goes.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);

        data = Resources.Load<GameData>("GameData");
        JsonReader.ReaderGameData(Resources.Load<TextAsset>("Tables/GameBalancing").text, data);
        JsonReader.ReaderCharacterData(Resources.Load<TextAsset>("Tables/Characters").text, data);
    }

    private void Start()
    {
        if (instance != this)
            return;

        GuiLoginManager.UpdateOldData();

        // Boot: the login scene follows when the build holds it.
        if (SceneManager.sceneCountInBuildSettings > 1)
        {
            LoadingScene(1);
        }
    }

    /// <summary>
    /// 0 boot, 1 login, 2 hub, 3 battle.
    /// </summary>
    public static void LoadingScene(int index)
    {
        // A match against the AI or in hot seat gets its opponent here; one the matchmaking made (tempIA) has it.
        if (index == 3 && !Instance.tempIA && (Instance.IABehaviour || Instance.MonoPlayer))
        {
            otherUser = LocalOpponent();
        }
        SceneManager.LoadScene(index);
    }

    /// <summary>
    /// An AI profile against the AI; in hot seat the second seat plays a new profile ranked like the user.
    /// </summary>
    static Player LocalOpponent()
    {
        Player opponent;
        if (Instance.MonoPlayer)
        {
            opponent = Player.GetDummiePlayer("hotseat", "PLAYER 2");
            opponent.rankValue = user.rankValue;
            return opponent;
        }

        var iaProfile = AiManager.GetIAProfile(true);
        opponent = new Player();
        if (iaProfile != null)
            opponent.SetAIPlayer(iaProfile);
        else
            opponent.SetNewPlayer("42", "AI");
        return opponent;
    }

    /// <summary>
    /// State as BattleManager gives it: 0 draw, 1 win, 2 loss. A watched match is not the user's,
    /// so it changes nothing. A hot-seat opponent has no account, so that result stays local.
    /// </summary>
    public static void RegisterGameOver(int state, int gold, int rankDelta)
    {
        if (Instance.spectateMode)
            return;

        user.GoldImplement(gold);
        user.RankImplement(rankDelta);
        if (state == 1)
        {
            user.winCount++;
        }
        else if (state == 2)
        {
            user.loseCount++;
        }

        Player.SaveLocalPlayer(user);

        if (!Instance.MonoPlayer)
        {
            ConnectionController.UpdateRanking(user.id, otherUser.id, state, Instance.IABehaviour, LeaderboardManager.UpdateLocalUser);
        }
    }
}
