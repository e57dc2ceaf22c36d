/*
 * A persistent UI controller for screen transitions, the loading indicator and the matchmaking
 * screen, reached through a static instance set in Awake. SetNetworkingStatus is a small state
 * machine: it runs exit actions for the current status, stores the new one, then runs entry
 * actions. Entering SearchEnemy starts a timeout coroutine; if no other status arrives in time, it
 * builds an AI opponent and loads the match scene. Player panels are filled from Player objects,
 * and null shows the searching placeholder.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class GuiPersistentManager : MonoBehaviour {

	static GuiPersistentManager instance;

	[Header("Screen Transitions")]
	public Animator transitionsAnimator;
	public float transitionTime;
	public int enableCount;

	[Header("Matchmaking")]
	public MatchmakerStatus networkingStatus;
	public static float matchmakerTimeOut = 90;
	public Animator matchmakingScreen;

	[Header("Matchmaking contents")]
	public GUiMatchmakingPlayerContent localContent;
	public GUiMatchmakingPlayerContent otherContent;
	public Sprite emptyCharacterFull;
	public Button disconnectButton;
	public Text statusText;
	public GameObject timedOutPopup;
	public Animator loadingAnimator;

	public static GuiPersistentManager Instance{
		get{ return instance; }
	}

	void Awake(){
		instance = this;
	}
	
	public void CallTransition(){
		// The integer Random.Range excludes its upper bound, so enableCount 3 gives index 0, 1 or
		// 2.
		transitionsAnimator.SetInteger ("open", UnityEngine.Random.Range (0, enableCount));
		transitionsAnimator.SetTrigger ("enable");
	}

	public static float ScreenTransition(){
		Instance.CallTransition ();

		// Returns the duration so callers can wait for the transition to finish, as AsyncLoading
		// does.
		return Instance.transitionTime;
	}

	public void SetNetworkingStatus(MatchmakerStatus status){
		// Repeating the current status is ignored, so entry actions such as starting CheckTimeOut
		// do not run twice.
		if (status == networkingStatus)
			return;
		switch (networkingStatus) {
		case MatchmakerStatus.TimedOut:
			timedOutPopup.SetActive (false);
			break;
		case MatchmakerStatus.SearchEnemy:
			
			FlowControl.SetNavigation (MainNavigation.HOME);

			if (disconnectButton)
				disconnectButton.gameObject.SetActive (false);
			break;
		}

		// Kept so that Disable can tell whether it is leaving a search or a timeout, and only in
		// those cases send the hub back to screen 0.
		MatchmakerStatus beforeStatus = networkingStatus;

		networkingStatus = status;

		switch (networkingStatus) {
		case MatchmakerStatus.TimedOut:
			MatchmakingController.Instance.Disconnect (false);

			disconnectButton.gameObject.SetActive (false);
			timedOutPopup.SetActive (true);
		
			break;
		case MatchmakerStatus.Disable:

			matchmakingScreen.SetTrigger ("disable");

			if (beforeStatus == MatchmakerStatus.SearchEnemy || beforeStatus == MatchmakerStatus.TimedOut) {
				if (GuiHubManager.Instance)
					GuiHubManager.Instance.StartCoroutine (GuiHubManager.Instance.SetScreen (0));
			}

			break;
		case MatchmakerStatus.SearchEnemy:

			FlowControl.SetNavigation (MainNavigation.WAITING_FOR_MATCH);

			// In spectate mode the local panel shows an AI clone of the user instead of the user,
			// and the cancel button stays hidden.
			if (GameManager.Instance.spectateMode) { 
				disconnectButton.gameObject.SetActive (false);

				Player ai = Player.GetClonePlayer (GameManager.user);

				ai.name = AiManager.GetAIName (true);
				ai.id = "spectated_AI";


				GameManager.spectateUser = ai;

				localContent.SetContent (ai);
			} else {
				if (disconnectButton)
					disconnectButton.gameObject.SetActive (true);

				localContent.SetContent (GameManager.user);
			}
			otherContent.SetContent (null);

			StartCoroutine (CheckTimeOut ());

			matchmakingScreen.SetTrigger ("enable");
			matchmakingScreen.SetTrigger ("loading");
			break;
		case MatchmakerStatus.ConnectToEnemy:

			otherContent.SetContent (GameManager.otherUser);

			matchmakingScreen.SetTrigger ("connect");
			break;

		case MatchmakerStatus.CreatingGame:

			matchmakingScreen.SetTrigger ("disable");

			break;
		}

	}


	IEnumerator CheckTimeOut(){

		float t = 0;

		if (GameManager.Instance.spectateMode) {
			yield return new WaitForSeconds (1);
		} else {
			// Frame time is added up instead of waiting once, so the loop can stop as soon as the
			// status leaves SearchEnemy. With matchmakerTimeOut 90 at 60 fps, it checks about 5400
			// times. Spectate mode skips the loop and waits one second with no status check.
			while (t < matchmakerTimeOut) {
				yield return new WaitForEndOfFrame ();

				t += Time.deltaTime;

				if (networkingStatus != MatchmakerStatus.SearchEnemy)
					yield break;
			}
		}

		var iaProfile = AiManager.GetIAProfile (true);

		Player faker = new Player ();

		// Uses an AI profile when one is returned; otherwise it builds a default player from fixed
		// values.
		if (iaProfile != null) {

			faker.SetAIPlayer (iaProfile);

			faker.id = iaProfile.PlayerId;

		} else {
			faker.SetNewPlayer ("42", "AI");
		}

		GameManager.otherUser = faker;

		GameManager.Instance.IABehaviour = true;

		GameManager.Instance.tempIA = true;

		// The opponent must be in GameManager.otherUser before ConnectToEnemy fills the other
		// panel from it.
		SetNetworkingStatus (MatchmakerStatus.ConnectToEnemy);

        yield return new WaitForSeconds(1);

		GameManager.LoadingScene (3);

		SetNetworkingStatus (MatchmakerStatus.CreatingGame);

		MatchmakingController.Instance.Disconnect (false);
	}

	public void RegisterClientStatus(ExitGames.Client.Photon.LoadBalancing.ClientState state){
		if(statusText)
			statusText.text = string.Format("{0}...", state.ToString());

	}

	public void ConnectToMatch(){

		print ("Connect");

		GameManager.playersInGame = 0;

		// Offline or AI games load the match scene directly. Otherwise the previous connection is
		// dropped and a search begins, with no quick match request in spectate mode.
		if (GameManager.Instance.MonoPlayer || GameManager.Instance.IABehaviour) {
			GameManager.LoadingScene (3);
		} else {
			MatchmakingController.Instance.Disconnect (true);

			if (!GameManager.Instance.spectateMode) {
				MatchmakingController.Instance.QuickMatch (0);
			}

			SetNetworkingStatus (MatchmakerStatus.SearchEnemy);

			Analytics.CustomEvent ("MatchmakingSearch", new Dictionary<string, object> {
				{ "UserID", GameManager.user.id}
			});
		}
	}

	public void ButtonDisconnectToMatch(){

		MatchmakingController.Instance.Disconnect (false);

		SetNetworkingStatus (MatchmakerStatus.Disable);

		Analytics.CustomEvent ("MatchmakingCancel", new Dictionary<string, object> {
			{ "UserID", GameManager.user.id}
		});
	}
	

	public void ButtonTimeOutMatch(){
		SetNetworkingStatus (MatchmakerStatus.Disable);

		Analytics.CustomEvent ("MatchmalingTimedOut", new Dictionary<string, object> {
			{ "UserID", GameManager.user.id}
		});
	}


	public static void SetLoadingState(bool state, bool isAsync = false){

		if (isAsync) {
			// The async path waits for a random screen transition to finish before switching the
			// indicator.
			Instance.StartCoroutine (AsyncLoading (state));
		} else {
			Instance.loadingAnimator.SetTrigger (state ? "enable" : "disable");
		}
	}

	static IEnumerator AsyncLoading(bool state){

		yield return new WaitForSeconds (ScreenTransition());

		Instance.loadingAnimator.SetTrigger (state ? "enable" : "disable");
	}
}

[Serializable]
public struct GUiMatchmakingPlayerContent{
	public Text playerName;
	public Text playerLevel;
	public Text playerElo;
	public Image playerRankIcon;

	public List<GuiHubCharacterSelect> characters;

	public GameObject searchHolder;

	public void SetContent(Player p){
		if (p == null) {

			SetUncknowPlayer (true);

			var uncknowAvatar = GuiPersistentManager.Instance.emptyCharacterFull;

			foreach (var select in characters) {
				if(select.iconFull)
					select.iconFull.sprite = uncknowAvatar;
			}

			return;
		}

		SetUncknowPlayer (false);

		playerName.text = p.name;
		playerElo.text = p.rankValue.ToString();

		// Fills only as many slots as both lists allow. For example, 3 slots and 2 selected
		// characters update slots 0 and 1 and leave the third unchanged.
		for(int i = 0; i < characters.Count && i < p.preferences.selectCharacters.Count; i++){
			characters[i].SetCharacter(p.GetSelectCharacter(i));
		}
	}

	public void SetUncknowPlayer(bool state){

		if (searchHolder != null)
			searchHolder.SetActive (state);

		playerName.gameObject.SetActive (!state);
		playerElo.gameObject.SetActive (!state);

		playerRankIcon.gameObject.SetActive (!state);
	}
}
