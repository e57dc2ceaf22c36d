/*
 * The hub: the local user's name, rank, gold and team cards. A team card opens the team manager,
 * which lists the owned heroes; the chosen one takes that slot and the profile is saved. Play
 * (GuiPersistentManager.ConnectToMatch) starts a match in the mode the GameManager holds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GuiHubManager : MonoBehaviour
{
    private static GuiHubManager instance;
    public static GuiHubManager Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// 0 home, 1 team manager.
    /// </summary>
    [Header("Screens")]
    public List<GameObject> screens = new List<GameObject>();
    private int currentScreen = -1;

    [Header("Player")]
    public Text playerName;
    public Text playerRank;
    public Text playerGold;
    public List<GuiHubCharacterSelect> teamCards = new List<GuiHubCharacterSelect>();

    [Header("Team Manager")]
    public GuiHubCharacterSelect characterCard;
    public Transform characterHolder;
    private List<GuiHubCharacterSelect> characterCards = new List<GuiHubCharacterSelect>();
    private int teamSlot = -1;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        FlowControl.SetNavigation(MainNavigation.HOME);

        if (GuiPersistentManager.Instance)
            GuiPersistentManager.SetLoadingState(false);

        StartCoroutine(SetScreen(0));
    }

    /// <summary>
    /// A change of screen waits for the transition; the home screen is refreshed every time.
    /// </summary>
    public IEnumerator SetScreen(int index)
    {
        if (index != currentScreen)
        {
            if (currentScreen >= 0 && GuiPersistentManager.Instance)
                yield return new WaitForSeconds(GuiPersistentManager.ScreenTransition());

            currentScreen = index;
            for (int i = 0; i < screens.Count; i++)
            {
                screens[i].SetActive(i == index);
            }
        }

        if (index == 0)
            UpdateHub();
    }

    public void UpdateHub()
    {
        Player user = GameManager.user;

        playerName.text = user.name;
        playerRank.text = user.rankValue.ToString();
        playerGold.text = user.gold.ToString("n0");

        for (int i = 0; i < teamCards.Count; i++)
        {
            teamCards[i].index = i;
            teamCards[i].SetCharacter(user.GetSelectCharacter(i));
        }
    }

    /// <summary>
    /// One card per owned hero; a card's button chooses its hero for the slot.
    /// </summary>
    public void OpenTeamManager(int slot)
    {
        teamSlot = slot;

        List<PlayerCharacter> owned = GameManager.user.characters;
        for (int i = 0; i < owned.Count; i++)
        {
            if (i == characterCards.Count)
            {
                GuiHubCharacterSelect card = Instantiate(characterCard, characterHolder);
                Button button = card.GetComponent<Button>();
                if (button != null)
                    button.onClick.AddListener(() => SelectTeamCharacter(card.index));
                characterCards.Add(card);
            }
            characterCards[i].index = i;
            characterCards[i].SetCharacter(owned[i]);
        }
        for (int i = owned.Count; i < characterCards.Count; i++)
        {
            characterCards[i].gameObject.SetActive(false);
        }

        StartCoroutine(SetScreen(1));
    }

    /// <summary>
    /// A hero already in another slot swaps places with the slot's hero, so the team never holds
    /// a hero twice.
    /// </summary>
    public void SelectTeamCharacter(int index)
    {
        Player user = GameManager.user;
        PlayerCharacter chosen = user.characters[index];
        PlayerCharacter current = user.GetSelectCharacter(teamSlot);

        int other = user.preferences.selectCharacters.IndexOf(chosen.characterId);
        if (other >= 0 && current != null)
            user.ToggleCharacterTeam(other, current);
        user.ToggleCharacterTeam(teamSlot, chosen);

        Player.SaveLocalPlayer(user);

        StartCoroutine(SetScreen(0));
    }
}
