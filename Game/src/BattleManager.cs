/*
 * Sets up and runs one turn-based battle between two PlayerController sides, then settles the
 * result. Awake and Start either begin at once through StartGame (single-player or AI) or register
 * the network match first. MakeBattleGround builds a single characterQueue from both sides and
 * then starts the CountGameplayTimer loop. Turns move through ToggleCharacterPlay,
 * NetworkSetCharacterPlay and SetCharacterToPlay, which share currentCharacter, playTime and
 * waitingCharacterTurn. CheckEndGame calls BattleEnd, and battleState lets it settle gold and
 * ranking at most once per battle. RankResult computes the rating change from both players'
 * rankValue.
 */
using UnityEngine;
using GameAnalyticsSDK;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.Analytics;
using System;

public class BattleManager : MonoBehaviour {

	/// <summary>
	/// Shared seed for UnityEngine.Random; each UpdateRandom call raises it by one and reseeds, so
	/// callers that start from the same seed and call it in the same order get the same random
	/// sequence.
	/// </summary>
	public static int randomSeed = 0;

	// battle
	private static BattleManager instance = null;
	/// <summary>
	/// Only the first BattleManager that runs Awake is stored here, and later ones leave it
	/// unchanged.
	/// </summary>
	public static BattleManager Instance { get { return instance; } }

	[Header ("Players")]
	public PlayerController playerOne;
	public PlayerController playerTwo;

	//turn/time
	public static float maxTimeToPlay;
	public static float alertTime;
	float playTime;
	/// <summary>
	/// Set by NetworkSetCharacterPlay while a turn-change message is pending and cleared by
	/// SetCharacterToPlay; while it is set, the timer loop does not pass the turn again.
	/// </summary>
	[HideInInspector]
	public bool waitingCharacterTurn;
	float battleTime = 0;
	int turnsCount = 0;
	[Header ("Turn manager")]
	public int currentCharacter = -1;
	/// <summary>
	/// Counts ToggleCharacterPlay steps in a row that find no playable character; it resets when
	/// one is found.
	/// </summary>
	int count = 0;
	public List<CharacterBehaviour> characterQueue = new List<CharacterBehaviour> ();

	[Header ("Flow Controller")]
    public BattleState battleState;
	public static void UpdateRandom() {
		randomSeed++;
		UnityEngine.Random.InitState (randomSeed);
	}

    // Use this for initialization
    void Awake ()
    {
        if (instance == null)
        {
            instance = this;
        }

        battleState = BattleState.WaitingStart;

        // Single-player and AI battles go straight into the game view; online battles tell the
        // server that the scene has loaded instead.
        if (GameManager.Instance.MonoPlayer || GameManager.Instance.IABehaviour) {
            FlowControl.SetNavigation(MainNavigation.IN_GAME);
        } else {
            // envia mensagem de player na tela para sincronizar com o do servidor.
            NetworkingClientMessageController.Instance.SendSceneJoined();
        }

        FlowControl.SetNavigationMusic(NavigationMusicType.BattleAmbience);
	}
    // Use this for initialization
    public void Start ()
    {
        GameAnalytics.Initialize();

		// Online, the battle does not start here; only the match id is stored and registered.
		if (GameManager.Instance.MonoPlayer || GameManager.Instance.IABehaviour) {
			StartGame ();
		} else {
			ConnectionController.matchID = MatchmakingController.Instance.currentMatchInfo.networkId.ToString ();
			ConnectionController.RegisterMatch ();
		}
    }

	public void StartGame() {
		StartCoroutine (MakeBattleGround ());
	}

    /// <summary>
    /// playerOne is laid out as the local side, so when this device is the matchmaking client it
    /// takes otherUser. Online only, the routine waits 2 s plus the screen transition time. The
    /// queue must exist before LoadingFx and SetCharacterToPlay(0) use it, and battleState becomes
    /// OnBattle last, which is the only state in which BattleEnd acts.
    /// </summary>
    public IEnumerator MakeBattleGround() {
        // setar jogadores em relacao a cima e baixo do layout, relacionado ao local player
		if (GameManager.Instance.spectateMode) {
			playerOne.SetPlayerController (GameManager.spectateUser);
			playerTwo.SetPlayerController (GameManager.otherUser);
		} else {
			playerOne.SetPlayerController (MatchmakingController.Instance.isClient ? GameManager.otherUser : GameManager.user);
            if (GameManager.Instance.MonoPlayer || GameManager.Instance.IABehaviour) {
                playerTwo.SetPlayerController(GameManager.otherUser);
            } else {
                playerTwo.SetPlayerController(MatchmakingController.Instance.isClient ? GameManager.user : GameManager.otherUser);
            }
        }

        GuiGameplayManager.Instance.SetTimerState (false);

		if (!GameManager.Instance.MonoPlayer && !GameManager.Instance.IABehaviour) {
			yield return new WaitForSeconds(2f);

            GuiPersistentManager.Instance.SetNetworkingStatus ( MatchmakerStatus.CreatingGame );

			yield return new WaitForSeconds(GuiPersistentManager.ScreenTransition());
		}

		SetViewCam ();
		SetCharacterQueue ();

		StartCoroutine (FxManager.LoadingFx (characterQueue));
        
        SetGui ();

		FlowControl.SetNavigationMusic(NavigationMusicType.Battle);

		EnableCam ();

		yield return new WaitForSeconds (1.1f);

		// With -1 here, SetCharacterToPlay(0) finds no previous character to disable.
		currentCharacter = -1;

		SetCharacterToPlay (0);
   
		foreach (HexagonTablePart part in HexagonTableManager.Instance.parts) {
			part.UpdateView ();
		}

		turnsCount = 0;
		battleTime = 0f;
		// The timer loop starts only after playTime is set to a full turn.
		playTime = maxTimeToPlay;

        StartCoroutine(CountGameplayTimer());

        battleState = BattleState.OnBattle;

		if (!GameManager.Instance.MonoPlayer && !GameManager.Instance.IABehaviour)
			StartCoroutine (ConnectionController.Ping ());
	}

	void SetViewCam() {
		bool isLocal = true;
		if (!GameManager.Instance.spectateMode) {
			// If the local user is not playerOne, the table is turned 180 degrees so that the
			// local side still faces the camera.
			isLocal = GameManager.user.id == playerOne.user.id;
		}

		HexagonTableManager.Instance.tableBackground.rotation = Quaternion.Euler (new Vector3 (0f, isLocal ? 0 : 180, 0f));
	}

	void EnableCam() {
		HexagonTableManager.Instance.gameCameraAnimator.SetTrigger ("StartGame");
	}
		
	/// <summary>
	/// playerTwo's characters are added only when it has a user.
	/// </summary>
	private void SetCharacterQueue() {
        List<CharacterBehaviour> queue = new List<CharacterBehaviour>();

        for (int i = 0; i < playerOne.characters.Count; ++i) {
            queue.Add(playerOne.characters[i]);
        }

        if (playerTwo != null && playerTwo.user != null) {
            for (int i = 0; i < playerTwo.characters.Count; ++i) {
                queue.Add(playerTwo.characters[i]);
            }
        }

		// Higher agility plays first, so agility 7 comes before 5. On equal agility the owner with
		// the lower rankValue goes first, so 1000 comes before 1200. Full ties return 0, and
		// List.Sort does not keep their original order.
		queue.Sort(delegate(CharacterBehaviour A, CharacterBehaviour B) {
			if (A.status.agility == B.status.agility)
			{
				int rankA = GetPlayer (A.userId).user.rankValue;
				int rankB = GetPlayer (B.userId).user.rankValue;
				if (rankA == rankB)
				{
					return 0;                    
				} else {
					return rankA < rankB ? -1 : 1;
				}
			} else {
				return A.status.agility > B.status.agility ? -1 : 1;
            }
		});

		characterQueue = queue;
	}

	//--------------------------------------------------------- GUI
	private void SetGui() {
        GuiGameplayManager.Instance.SetGameplayGui ();
	}

	/// <summary>
	/// Returns null when the id matches neither side.
	/// </summary>
	public PlayerController GetPlayer(string userID) {
		if (playerOne.user.id == userID)
			return playerOne;
		else if (playerTwo.user.id == userID)
			return playerTwo;
		else
			return null;
	}

	/// <summary>
	/// Returns the first character of the owning side that has the given characterId, or null when
	/// the side or the character is not found.
	/// </summary>
	public CharacterBehaviour GetCharacter(string userId, int characterId) {
		PlayerController player = null;
		if (playerOne.user.id == userId)
			player = playerOne;
		else if (playerTwo.user.id == userId)
			player = playerTwo;

		if (player == null)
			return null;

		for (int i = 0; i < player.characters.Count; ++i) {
			if (player.characters [i].characterId == characterId)
				return player.characters [i];
		}
		return null;
    }

	/// <summary>
	/// Requires currentCharacter to be a valid index, so it cannot be used before the first
	/// SetCharacterToPlay.
	/// </summary>
	public CharacterBehaviour GetCurrentCharacter() {
		return characterQueue [currentCharacter];
	}

	/// <summary>
	/// In spectate mode playerOne counts as local. Otherwise playerTwo is returned whenever
	/// playerOne's id differs from the local user's.
	/// </summary>
	public PlayerController GetLocalPlayer() {
		if (GameManager.Instance.spectateMode)
			return playerOne;
		return playerOne.user.id == GameManager.user.id ? playerOne : playerTwo;
	}

	public PlayerController GetOtherPlayer() {
		if (GameManager.Instance.spectateMode)
			return playerTwo;
		return playerOne.user.id != GameManager.user.id ? playerOne : playerTwo;
	}

	// Chama as funções de SetCharacterToPlay.
	public void NetworkSetCharacterPlay (int index, int rason) {
		// Only the owner of the current character, or the AI, asks the network for the change; the
		// flag then blocks the timer from passing the turn a second time.
		if (characterQueue [currentCharacter].userId == GameManager.user.id || GameManager.Instance.IABehaviour) {
			// chamar a mensagem de mudança de personagem, que servirá tanto para quando o player apertar passar, quando o character acabar seu turno
			// ou quando passar um determinado tempo pro player atual, e passará triggerando o SetCharacterToPlay
            NetworkingClientMessageController.Instance.SendNetworkingSetCharacter (new SetCharacterPlayMessage(index, rason));
            this.waitingCharacterTurn = true ;
        }
	}

	/// <summary>
	/// Disables the previous character before the new one is enabled, adds one to turnsCount and
	/// restarts the turn clock at maxTimeToPlay.
	/// </summary>
	public void SetCharacterToPlay(int index) {
        int previous = currentCharacter;

		currentCharacter = index;
        DisableCharacterPlay (previous);
        EnableCharacterPlay (currentCharacter);
        turnsCount++;
		playTime = maxTimeToPlay;
		GuiGameplayManager.Instance.SetTimerState (false);
        this.waitingCharacterTurn = false ;
    }

    public void ForcedAIBehaviour()
    {
        CharacterBehaviour current = GetCurrentCharacter();

        // Does nothing while AiBehaviour.lastAIBehaviour is set. Otherwise it acts only for the
        // local user's character with autoBattle on, and then clears the pending GUI actions and
        // table highlights.
        if (AiBehaviour.lastAIBehaviour)
            return;

        if (current.userId == GameManager.user.id && GameManager.Instance.autoBattle)
        {
            AiBehaviour.SetBehaviour(current);
            GuiGameplayManager.Instance.CleanActions();
            HexagonTableManager.Instance.CleanTableBehaviour();
        }
    }

    /// <summary>
    /// Runs once per frame for the rest of the battle. battleTime always grows, while playTime
    /// counts down only while it is within [0, maxTimeToPlay], so it stops just below zero until
    /// SetCharacterToPlay resets it.
    /// </summary>
    IEnumerator CountGameplayTimer() {
		while (true) {
			battleTime += Time.deltaTime;

			if (playTime >= 0 && playTime <= maxTimeToPlay) {
				playTime -= UnityEngine.Time.deltaTime;
				// The GUI timer is updated only once less than alertTime remains.
				if (playTime < alertTime) {
					GuiGameplayManager.Instance.SetTimerValue(playTime, alertTime);
				}
			}

            // A timeout passes the turn only on the device that owns the current character, and
            // the loop waits for PassTurn to finish before it plays the sound.
            if (characterQueue[currentCharacter].userId == GameManager.user.id) {
                if (playTime <= 0 && !this.waitingCharacterTurn)
                {
					HexagonTableManager.Instance.CleanTableBehaviour ();
					yield return StartCoroutine (CharacterBehaviour.PassTurn (characterQueue [currentCharacter], true, !GameManager.Instance.IABehaviour));
                    SoundController.CallSound(SoundController.soundUi, SoundUi.END_TIMER);
                }
            }

            yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Indexes outside the queue are ignored, including the -1 used before the first turn.
	/// </summary>
	void EnableCharacterPlay(int index) {
		if (index < 0 || index >= characterQueue.Count)
			return;

		GuiGameplayManager.Instance.SetTurnAnimation(characterQueue [index].userId);
		GuiGameplayManager.Instance.UpdateCharacterQueue (false);
        
        HexagonTableManager.Instance.SetCharacterPlaying (characterQueue [index].tablePart);

        characterQueue[index].SetTurnAction();
    }

    void DisableCharacterPlay(int index) {
		if (index < 0 || index >= characterQueue.Count)
			return;

        CharacterBehaviour c = characterQueue[index];

        // Skill turn counts are registered for the character that is leaving its turn. A character
        // still in Behaviour state goes back to Waiting.
        CharacterBehaviour.RegisterSkillsTurnCount(c);

        if (c.state == CharacterState.Behaviour) {
            CharacterBehaviour.SetState(c, CharacterState.Waiting);
        }

        HexagonTableManager.Instance.SetCharacterPlaying (null);
		
        HexagonTableManager.Instance.CleanTableBehaviour ();
	}

    /// <summary>
    /// Moves to the next character with Normal state and wraps past the end, so with 4 characters
    /// and current 3 the next is 0. raison 0 sends the change over the network; any other value
    /// applies it at once.
    /// </summary>
    public void ToggleCharacterPlay(int raison) {
        if (CheckEndGame()) {
            return;
        } else {
			int next = currentCharacter + 1;

			if (next >= characterQueue.Count) {
				next = 0;
			}

			// After more than 20 steps in a row without finding a Normal character, it logs an
			// error and stops instead of recursing further.
			count++;
			if (count > 20)
			{
				count = 0;
				LogManager.PrintLog("ERROR : INFINITY LOOP TO TOGGLE CHARACTER", false);
				return;
			}
			if (characterQueue[next].state == CharacterState.Normal)
			{
				count = 0;
				if (raison == 0)
				{
					NetworkSetCharacterPlay(next, raison);
				}
				else
				{
					SetCharacterToPlay(next);
				}
			}
			else
			{
				// A skipped character is disabled and becomes current before the next recursive
				// step, so each step moves one place further along the queue.
				DisableCharacterPlay(currentCharacter);
				currentCharacter = next;
				ToggleCharacterPlay(raison);
			}
		}
	}

	/// <summary>
	/// Reports a draw (0) when no characters on either side are alive. When only one side has none
	/// left, the local player gets 2 if that side is theirs and 1 otherwise.
	/// </summary>
	public bool CheckEndGame() {
        int aliveOne = GetCharacterCount(playerOne.characters);
        int aliveTwo = GetCharacterCount(playerTwo.characters);

        if (aliveOne == 0 && aliveTwo == 0) {
			BattleEnd (0, 0);
            return true;
		} else if (aliveOne == 0) {
			if (playerOne.user.id == GetLocalPlayer ().user.id)
				BattleEnd (2, 0);
			else
				BattleEnd (1, 0);

            return true;
		} else if (aliveTwo == 0) {
			if (playerTwo.user.id == GetLocalPlayer().user.id) 
				BattleEnd (2, 0);
			else
				BattleEnd (1, 0);
            return true;
		}

		return false;
	}

    int GetCharacterCount(List<CharacterBehaviour> list)
    {
        int alive = 0;
        foreach (CharacterBehaviour character in list)
        {
            if (character.state != CharacterState.Dead)
                alive++;
        }
        return alive;
    }

    public void BattleEnd(int state, int reason) {
		// Only the first call during OnBattle has any effect, so the call in OnDestroy after a
		// normal end does nothing.
		if (battleState != BattleState.OnBattle)
			return;
		battleState = BattleState.GameOver;

		string reasonString = string.Empty;
		switch (reason)
		{
		case 0:
			reasonString = "Battle Check";
			break;
		case 1:
			reasonString = "This Disconnect";
			break;
		case 2:
			reasonString = "Other Disconnect";
			break;
		case 3:
			reasonString = "Closed Application";
			break;
		default:
			reasonString = "Unknown";
			break;
		}

        Analytics.CustomEvent("EndBattle", new Dictionary<string, object> {
            { "UserId", GameManager.user.id },
            { "Reason", reasonString }
        });

		// Random.Range with ints excludes the maximum, so a win (state 1) gives 50 to 80 gold in
		// steps of 10, and any other state gives 10 to 30.
		int gold = (state == 1 ? UnityEngine.Random.Range (5, 9) : UnityEngine.Random.Range (1, 4)) * 10;																				

		// The local user is player A, so BattleEnd's state uses RankResult's meaning: 1 means the
		// local player won and 2 means the other player won.
		RankResult rankResult = new RankResult (GetLocalPlayer().user, GetOtherPlayer().user, state);

		LogManager.PrintLog (string.Format ("End game from total Time: [{0}s] in [{1} turns]", battleTime, turnsCount), false);

        // The rank is read before RegisterGameOver so that the GUI can show the old and new
        // positions.
        int oldRank = GameManager.user.rankPosition;

		// disconectar do matchmaking.
		MatchmakingController.Instance.Disconnect(false);
		// regitosr reward e ranking apenas quando nao eh disconect.
		if (reason != 3) {
			// For reason 3 (closing the application) no reward or ranking is applied; the match is
			// recorded as missing instead.
			GameManager.RegisterGameOver (state, gold, rankResult.PlayerA_Result);
			GuiGameplayManager.Instance.SetGameOver (state, gold, rankResult.PlayerA_Result);

            GuiGameplayManager.Instance.UpdatePlayerPosition(oldRank, GameManager.user.rankPosition);

            SoundController.CallSound(SoundController.soundUi, state == 1 ? SoundUi.GAME_WIN : SoundUi.GAME_OVER);
		} else {
            ConnectionController.RegisterMissingMatch (GameManager.user.id, GameManager.otherUser.id, state, GameManager.Instance.IABehaviour);
		}
        ConnectionController.matchID = string.Empty;
    }

	/// <summary>
	/// Destroying the manager during a battle ends it as a loss for the local player, with reason
	/// 3.
	/// </summary>
	public void OnDestroy() {
		BattleEnd(2, 3);
    }

	// Retorna o User ID do personagem em execução.
	// Controles de cliques que serão sempre locais na HexagonTableManager usam isso.
	// GameManager.user.id é valido no IA para todos os personagem, mas se fosse usado o currentCharacter.userId em campanha também, só iria
	// verificar o id correto quando o local Player for o player atual, e invalidaria personagens do outro.
	// isso so deve valer para quando agente arrasta personagens em cima de coisas no tabuleiro.
	// qualquer outra interação sempre vai acontecer no player atual.
	public static string GetCurrentUserId() {
		// Spectate mode takes precedence over MonoPlayer.
		if (GameManager.Instance.spectateMode)
			return GameManager.spectateUser.id;
		if (GameManager.Instance.MonoPlayer) {
			return Instance.GetCurrentCharacter ().userId;
		}

        return GameManager.user.id;
	}
}

/// <summary>
/// Holds both players' ratings before and after one battle, and the change for each player as the
/// difference.
/// </summary>
public struct RankResult
{
    public int playerA_OldElo;
    public int playerB_OldElo;
    public int playerA_Elo;
    public int playerB_Elo;

    // 0 null, 1 a wins, 2 b wins
    public RankResult(Player playerA, Player playerB, int winState)
    {
        RankData data = GameManager.Instance.data.rank;
        playerA_OldElo = playerA.rankValue;
        playerB_OldElo = playerB.rankValue;

        // A draw (0) leaves both ratings unchanged. Otherwise each change is based on that
        // player's share of the two combined ratings.
        if (winState == 0)
        {
            playerA_Elo = playerA_OldElo;
            playerB_Elo = playerB_OldElo;
        }
        else
        {
            float ratioA = (float)playerA_OldElo / (float)(playerA_OldElo + playerB_OldElo);
            float ratioB = (float)playerB_OldElo / (float)(playerA_OldElo + playerB_OldElo);

            if (winState == 1)
            {
                // The winner gains (1 - own share) * eloGain / BaseDivisor, rounded up. With A
                // 1200, B 800, eloGain 40 and BaseDivisor 2, ratioA is 0.6, so A gains ceil(8) = 8
                // and ends at 1208.
                int A_Result = Mathf.CeilToInt(Mathf.Abs((1 - ratioA) * data.eloGain / data.BaseDivisor));
                playerA_Elo = playerA_OldElo + A_Result;

                if (playerA_Elo < 0)
                    playerA_Elo = 0;

                // The loser loses own share * eloLoss / BaseDivisor, and CeilToInt rounds the
                // negative value toward zero. With eloLoss 30, B loses 6 and ends at 794; a result
                // below zero is clamped to zero.
                int B_Result = Mathf.CeilToInt(-1 * Mathf.Abs((ratioB) * data.eloLoss / data.BaseDivisor));
                playerB_Elo = playerB_OldElo + B_Result;

                if (playerB_Elo < 0)
                    playerB_Elo = 0;
            }
            else
            {
                int A_Result = Mathf.CeilToInt(-1 * Mathf.Abs((ratioA) * data.eloLoss / data.BaseDivisor));
                playerA_Elo = playerA_OldElo + A_Result;

                if (playerA_Elo < 0)
                    playerA_Elo = 0;

                int B_Result = Mathf.CeilToInt(Mathf.Abs((1 - ratioB) * data.eloGain / data.BaseDivisor));
                playerB_Elo = playerB_OldElo + B_Result;

                if (playerB_Elo < 0)
                    playerB_Elo = 0;
            }
        }
    }

    public int PlayerA_Result
    {
        get
        {
            return playerA_Elo - playerA_OldElo;
        }
    }

    public int PlayerB_Result
    {
        get
        {
            return playerB_Elo - playerB_OldElo;
        }
    }
}
