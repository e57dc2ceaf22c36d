/*
 * Drives the battle screen's interface and switches between the in-game, game-over and return-home
 * states. SetGameplayGui fills in the player names and ranks, creates a life bar for every
 * fighter, builds the turn-order slots and then shows the in-game screen. During play, SetActions
 * and ActionBehaviour move the skill buttons between states while the hexagon board shows matching
 * targets. Floating numbers come from a reusable pool of effects, and the timer bar's fill and
 * colour follow the remaining time. SetGameOver and UpdatePlayerPosition fill in the result
 * screen; SetScreen starts every change of screen as a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// A single instance is reachable through Instance, and Awake sets it, so the last instance to wake
/// is the one returned.
/// </summary>
public class GuiGameplayManager : MonoBehaviour
{
    public List<GuiGameplayAction> actionList = new List<GuiGameplayAction>();
    private static GuiGameplayManager instance;
    public static GuiGameplayManager Instance
    {
        get
        {
            return instance;
        }
    }

    [Header("Screens")]
    public Animator inGameAnimator;
    public Animator gameOverAnimator;
    public Animator turnController;
    /// <summary>
    /// Holds -1 before any screen is shown, then 0 for in-game, 1 for game over and 2 for returning
    /// to the hub.
    /// </summary>
    private int currentScreen;

    [Header("PlayerData")]
    public Toggle autoBattleToggle;
    public Text localPlayerName;
    public Text localPlayerRank;
    public Text otherPlayerName;
    public Text otherPlayerRank;

    [Header("Skills")]
    public GuiGameplayAction passTurnAction;
    public Text passTurnRestText;
    public List<Color> skillPallet;

    [Header("Tool Tip Skill")]
    public Animator toolTipContent;
    public Text toolTipText;

    [Header("Character")]
    public List<GuiGameplayCharacter> characterQueue;
    public List<Sprite> effectsSprite;
    public Color allyColorUp;
    public Color allyColorDown;
    public Color enemyColorUp;
    public Color enemyColorDown;

    [Header("BonusEffects")]
    public GUIGameplayValueEffect valueEffect;
    public List<ValueEffectCollorPackage> valueEffectColorPallet;
    private List<GUIGameplayValueEffect> valueEffectPool = new List<GUIGameplayValueEffect>();

    [Header("LifeEffect")]
    public Transform lifeEffectHolder;
    public GUIGameplayLifeEffect lifeEffect;
    public List<Color> lifePallet;

    [Header("TimerView")]
    public Animator timerContent;
    public Image timeBar;
    public float timerAdjusted;
    public List<TimeColorPoints> timeColors;
    private bool hasTimer = false;

    [Header("Players GameOver")]
    public EndGamePlayer endGameLocal;

    [Header("Details GameOver")]
    public Image endGameRankIcon;
    public List<Sprite> rankIconContent;
    public Text endGamePosition;
    public LayoutGroup endGamePositionLayout;
    public Text endGameMedals;
    public List<Sprite> endGameCharacterStates;
    public Text endGameLabelState;
    public List<Color> endGameLabelColors;

    private void Awake()
    {
        instance = this;
        currentScreen = -1;
    }

    /// <summary>
    /// Does nothing when asked for the screen already shown. Otherwise it fires "disable" on the
    /// previous screen's animator and then "enable" on the new one. Index 2 shows the loading
    /// overlay, waits one second, clears the temporary IA flags and loads scene 2.
    /// </summary>
    public IEnumerator SetScreen(int index)
    {
        if (index == currentScreen)
            yield break;

        switch (currentScreen)
        {
            case 0:
                inGameAnimator.SetTrigger("disable");
                break;
            case 1:
                gameOverAnimator.SetTrigger("disable");
                break;
        }

        currentScreen = index;
        switch (currentScreen)
        {
            case 0:
                // Runtime listeners are removed first, so assigning isOn below does not call the
                // handler, and entering this screen again does not stack handlers.
                autoBattleToggle.onValueChanged.RemoveAllListeners();
                autoBattleToggle.isOn = GameManager.Instance.autoBattle;
                autoBattleToggle.onValueChanged.AddListener((bool state) =>
                {
                    GameManager.Instance.AutoBattle = state;
                });

                inGameAnimator.SetTrigger("enable");
                break;
            case 1:
                gameOverAnimator.SetTrigger("enable");
                break;
            case 2:
                GuiPersistentManager.SetLoadingState(true, false);
                yield return new WaitForSeconds(1f);
                if (GameManager.Instance.tempIA)
                {
                    GameManager.Instance.IABehaviour = false;
                    GameManager.Instance.tempIA = false;
                }
                GameManager.LoadingScene(2);
                break;
        }
    }



    /// <summary>
    /// Spectators see the spectated user's name and rank on the local side instead of their own.
    /// </summary>
    public void SetGameplayGui()
    {
        if (GameManager.Instance.spectateMode)
        {
            localPlayerName.text = GameManager.spectateUser.name;
            localPlayerRank.text = GameManager.spectateUser.rankValue.ToString();
        }
        else
        {
            localPlayerName.text = GameManager.user.name;
            localPlayerRank.text = GameManager.user.rankValue.ToString();
        }
        otherPlayerName.text = GameManager.otherUser.name;
        otherPlayerRank.text = GameManager.otherUser.rankValue.ToString();

        // Life bars must exist before the queue update, because in mono-player mode that update
        // recolours every character's lifeGui.
        UpdateCharacterLifeBar();
        UpdateCharacterQueue();

        CleanActions();

        StartCoroutine(SetScreen(0));
    }

    public void SetTurnAnimation(string userId)
    {
        // Compares against GameManager.user even in spectate mode.
        turnController.SetTrigger(userId == GameManager.user.id ? "player" : "enemy");
    }

    /// <summary>
    /// With fake set, only the existing bars are recoloured, using palette index 0 for the current
    /// user's fighters and 1 for the rest. Otherwise a new bar is created for every character in
    /// the battle queue, coloured the other way round and linked both ways through holder and
    /// lifeGui.
    /// </summary>
    private void UpdateCharacterLifeBar(bool fake = false)
    {
        if (fake)
        {
            //FAKE
            foreach (CharacterBehaviour c in BattleManager.Instance.characterQueue)
            {
                if (c.lifeGui != null)
                    c.lifeGui.lifeBar.color = GetLifePallet(c, 0, 1);
            }


        }
        else
        {
            foreach (CharacterBehaviour c in BattleManager.Instance.characterQueue)
            {
                var newLifeGui = Instantiate(lifeEffect, lifeEffectHolder);
                newLifeGui.lifeBar.color = GetLifePallet(c, 1, 0);
                newLifeGui.holder = c.transform;
                c.lifeGui = newLifeGui;
                newLifeGui.SetBar();

                // Index -1 makes the bar use the ratio of current to base health.
                newLifeGui.SetValue(c.status.health, c.statusBasic.health, -1);
                newLifeGui.SetViewEffect(true);
            }
        }
    }

    /// <summary>
    /// Fills every GUI slot from the battle queue in order, wrapping back to its start when there
    /// are more slots than characters. For example, 3 characters and 5 slots show characters 0, 1,
    /// 2, 0, 1. A slot given to a living character becomes that character's gui.
    /// </summary>
    public void UpdateCharacterQueue(bool dieUpdate = false)
    {
        BattleManager battle = BattleManager.Instance;
        int index = 0;
        foreach (GuiGameplayCharacter g in characterQueue)
        {
            g.CleanEffects();
            g.SetAnimatorSelect(false);
        }
        for (int x = 0; x < characterQueue.Count; x++)
        {
            CharacterBehaviour character = battle.characterQueue[index];
            PlayerCharacter playerC = battle.GetPlayer(character.userId).user.GetCharacter(character.characterId);

            // A dead character takes no slot. Its previously linked gui is redrawn in the dead
            // style and the link is cleared.
            if (character.state == CharacterState.Dead)
            {
                if (character.gui != null)
                {
                    character.gui.SetCharacter(playerC, character.userId, true);
                    character.gui = null;
                }
            }
            else
            {
                characterQueue[x].SetCharacter(playerC, character.userId);
                character.gui = characterQueue[x];
                character.gui.lifeBar.color = lifePallet[character.userId == BattleManager.GetCurrentUserId() ? 1 : 0];
            }

            index++;
            if (index >= battle.characterQueue.Count)
            {
                index = 0;
            }
        }

        // Only the current character's slot plays the select animation, and only while it is
        // alive.
        var currentCharacter = BattleManager.Instance.GetCurrentCharacter();
        if (currentCharacter.gui != null)
        {
            currentCharacter.gui.SetAnimatorSelect(currentCharacter.state == CharacterState.Dead ? false : true);
        }
        // Effects are refreshed after every slot has its character, because CleanEffects at the
        // start wiped them.
        foreach (GuiGameplayCharacter g2 in characterQueue)
        {
            g2.UpdateEffects();
        }
        if (GameManager.Instance.MonoPlayer)
        {
            UpdateCharacterLifeBar(true);
        }
    }

    /// <summary>
    /// Disables every button first. Buttons are then filled only for a character of the local user,
    /// or for any character in mono-player mode, and never while auto battle is on.
    /// </summary>
    public void SetActions(CharacterBehaviour character)
    {
        print(string.Format("Character [{0}] Pass: {1}", BattleManager.Instance.characterQueue.IndexOf(character), 9));

        CleanActions();

        if (character.userId == GameManager.user.id || GameManager.Instance.MonoPlayer)
        {
            if (GameManager.Instance.autoBattle)
                return;

            // basicActions[3] is the pass-turn action; its label shows the first value of its
            // second effect as a percentage of HP.
            passTurnRestText.text = string.Format("{0}% HP", character.basicActions[3].effects[1].indexs[0]);
            passTurnAction.SetAction(character, character.basicActions[3]);

            // Expects actionList to have at least as many buttons as the character has actions.
            for (int i = 0; i < character.actions.Count; i++)
            {
                actionList[i].SetAction(character, character.actions[i]);
            }
            HexagonTableManager.Instance.SetBasicBehaviour(character);
        }
    }

    public void CleanActions()
    {
        DisableToolTip();
        passTurnAction.SetState(GuiActionState.Disable, true);
        foreach (GuiGameplayAction g in actionList)
        {
            g.SetState(GuiActionState.Disable, true);
        }
    }

    /// <summary>
    /// Behaviour 0 selects current, resets the other buttons to Normalized and shows its targets on
    /// the board. Behaviour 1 undoes a selection and returns the board to its basic view, or marks
    /// a focused, unselected button as selected. Behaviour 2 sends a click to a valid board cell
    /// under the pointer, or, with no cell, returns a focused, unselected button to Normalized.
    /// </summary>
    public void ActionBehaviour(GuiGameplayAction current, int behaviour)
    {
        switch (behaviour)
        {
            case 0: //Play
                if (!current.hasSelect)
                {
                    SetActionListState(actionList, GuiActionState.Normalized, current, GuiActionState.Selected);
                    current.hasFoccus = true;
                    HexagonTableManager.Instance.SetTableBehaviour(current);
                    SoundController.CallSound(SoundController.soundUi, 101);
                }
                break;
            case 1: //Exit
                if (current.hasSelect)
                {
                    SetActionListState(actionList, GuiActionState.Normalized);
                    HexagonTableManager.Instance.SetBasicBehaviour(current.character);
                    SoundController.CallSound(SoundController.soundUi, 103);
                }
                else if (current.hasFoccus && !current.hasSelect)
                {
                    current.hasSelect = true;
                }
                break;
            case 2: //ClickButton
                HexagoTableCollider target = GetTablePartTarget();
                if (target != null)
                {
                    // Input message 3 passes the click on to the board cell.
                    target.SendInputMessage(3);
                }
                else
                {
                    if (!current.hasSelect)
                    {
                        if (current.hasFoccus)
                        {
                            current.SetState(GuiActionState.Normalized);
                            HexagonTableManager.Instance.SetBasicBehaviour(BattleManager.Instance.GetCurrentCharacter());
                            SoundController.CallSound(SoundController.soundUi, 103);
                        }
                    }
                }
                break;
        }

    }

    /// <summary>
    /// The target button gets targetAction and every other button gets genericAction.
    /// passTurnAction is appended to a copy of the given list before the loop, so it always takes
    /// part.
    /// </summary>
    public void SetActionListState(List<GuiGameplayAction> list, GuiActionState genericAction, GuiGameplayAction target = null, GuiActionState targetAction = GuiActionState.Normalized)
    {
        list = new List<GuiGameplayAction>(list) { passTurnAction };
        foreach (GuiGameplayAction g in list)
        {
            if (target != null && target == g)
            {
                g.SetState(targetAction);
            }
            else
            {
                g.SetState(genericAction);
            }
        }
    }

    /// <summary>
    /// Casts a ray from the mouse and keeps the first hit whose collider's parent is tagged
    /// "BattleBoard". RaycastAll does not order its hits by distance. The result is null when
    /// nothing is hit or when the table manager says that cell is not a target of the current
    /// behaviour.
    /// </summary>
    public HexagoTableCollider GetTablePartTarget()
    {
        HexagoTableCollider part = null;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit[] hits = Physics.RaycastAll(ray);
        foreach (RaycastHit h in hits)
        {
            if (h.collider.transform.parent.CompareTag("BattleBoard"))
            {
                part = h.collider.gameObject.GetComponent<HexagoTableCollider>();
                break;
            }
        }
        if (part != null && !HexagonTableManager.Instance.IsPartBehaviourTarget(part.transform.parent.GetComponent<HexagonTablePart>()))
            return null;
        return part;
    }

    public void SetToolTip(string text)
    {
        toolTipText.text = text;
        toolTipContent.SetBool("Active", true);
    }

    public void DisableToolTip()
    {
        toolTipContent.SetBool("Active", false);
    }

    /// <summary>
    /// Takes an effect from the pool and places it at the screen point of the target cell's world
    /// position.
    /// </summary>
    public void SendValueEffect(HexagonTablePart target, int value, EffectType type, int state)
    {
        GUIGameplayValueEffect effect = GetValueEffect();
        var rect = effect.GetComponent<RectTransform>();
        rect.position = Camera.main.WorldToScreenPoint(target.transform.position);
        effect.SetValueEffect(value, type, state, valueEffectColorPallet);
    }

    public void SendValueEffect(HexagonTablePart target, string value, EffectType type, int state)
    {
        GUIGameplayValueEffect effect = GetValueEffect();
        var rect = effect.GetComponent<RectTransform>();
        rect.position = Camera.main.WorldToScreenPoint(target.transform.position);
        effect.SetValueEffect(value, type, state, valueEffectColorPallet);
    }

    /// <summary>
    /// Reuses the first inactive effect in the pool. Effects switch themselves off when they
    /// finish, so the pool only grows when every effect is still showing.
    /// </summary>
    private GUIGameplayValueEffect GetValueEffect()
    {
        foreach (GUIGameplayValueEffect v in valueEffectPool)
        {
            if (!v.gameObject.activeSelf)
                return v;
        }
        GUIGameplayValueEffect newEffect = Instantiate(valueEffect, transform);
        valueEffectPool.Add(newEffect);
        return newEffect;
    }

    #region TimerView

    /// <summary>
    /// One colour stop on the timer bar; valor is its position from 0 to 1.
    /// </summary>
    [System.Serializable]
    public struct TimeColorPoints
    {
        [Range(0, 1)]
        public float valor;
        public Color color;
    }

    /// <summary>
    /// Fires the animator trigger only when the state really changes, so repeated calls do not
    /// replay the animation.
    /// </summary>
    public void SetTimerState(bool state)
    {
        if (hasTimer == state)
            return;

        timerContent.SetTrigger(state ? "enable" : "disable");
        hasTimer = state;
    }

    public void SetTimerValue(float value, float maxValue)
    {
        if (!hasTimer)
            SetTimerState(true);

        // The time ratio is clamped to 0..1 and then scaled, so timerAdjusted is the fill of a
        // full bar. For example, 0.8 at half the time gives a fill of 0.4.
        float p = Mathf.Clamp01(value / maxValue);
        timeBar.fillAmount = p * timerAdjusted;

        // curr starts at the first stop and is replaced only by a stop above p with a lower valor.
        // last starts at the final stop and is replaced only by a stop at or below p with a higher
        // valor. For stops 1 green, 0.5 yellow, 0 red in that order and p 0.75, curr stays at 1
        // and last becomes 0.5, so cP is (0.75-0.5)/(1-0.5) = 0.5.
        var curr = timeColors[0];
        var last = timeColors[timeColors.Count - 1];
        foreach (TimeColorPoints t in timeColors)
        {
            if (t.valor > p)
            {
                if (t.valor < curr.valor)
                {
                    curr = t;
                }
            }
            else
            {
                if (t.valor > last.valor)
                {
                    last = t;
                }
            }
        }

        float cP = curr.valor == last.valor ? 0 : (p - last.valor) / (curr.valor - last.valor);
        timeBar.color = Color.Lerp(last.color, curr.color, cP);
    }
    #endregion

    #region GameOver

    /// <summary>
    /// State 0 is a loss, 1 a win and 2 a draw, which is shown as a defeat. endGameLabelColors is
    /// indexed by state, so it needs three entries.
    /// </summary>
    public void SetGameOver(int state, int coins, int rank)
    {
        switch (state)
        {
            case 0: //LOSE
                SetPlayerWinState(false, endGameLocal);
                endGameLabelState.text = "DEFEAT";
                break;
            case 1: //WIN
                SetPlayerWinState(true, endGameLocal);
                endGameLabelState.text = "VICTORY";
                break;
            case 2: //DRAW
                SetPlayerWinState(false, endGameLocal);
                endGameLabelState.text = "DEFEAT";
                break;
        }
        endGameLabelState.color = endGameLabelColors[state];

        // The rank icon and position stay hidden until UpdatePlayerPosition supplies them.
        endGameRankIcon.gameObject.SetActive(false);
        endGamePosition.text = string.Empty;

        if (GameManager.Instance.spectateMode)
        {
            endGameLocal.name.text = GameManager.spectateUser.name;
        }
        else
        {
            endGameLocal.name.text = GameManager.user.name;
        }
        // Shows the rank change with a sign, for example +15 or -7.
        endGameMedals.text = GetFullNumberString(rank);

        StartCoroutine(SetScreen(1));
    }

    /// <summary>
    /// Positions are zero-based and a lower number is better. Last 9 and current 4 shows "#5" with
    /// icon 1 (up); an equal position gives icon 0 and a higher number gives icon 2.
    /// </summary>
    public void UpdatePlayerPosition(int lastPosition, int currentPosition)
    {
        endGamePosition.text = string.Format("#{0}", currentPosition + 1);
        endGameRankIcon.gameObject.SetActive(true);
        int rankIndex = 0;

        if(lastPosition == currentPosition)
        {
            rankIndex = 0;
        }else if(currentPosition < lastPosition)
        {
            rankIndex = 1;
        }
        else
        {
            rankIndex = 2;
        }

        endGameRankIcon.sprite = rankIconContent[rankIndex];

        // Recalculates the horizontal layout straight away, so the row fits the new text and the
        // icon that was just shown.
        endGamePositionLayout.CalculateLayoutInputHorizontal();
        endGamePositionLayout.SetLayoutHorizontal();
    }

    private void SetPlayerWinState(bool win, EndGamePlayer p)
    {
        p.loseBackground.SetActive(!win);
        p.winBackground.SetActive(win);
    }

    /// <summary>
    /// A dead character gets state 1. A living one gets state 2, giving up, when state is 2 for the
    /// local side or 1 for the other side, and state 0 otherwise. Giving up then falls back to the
    /// dead sprite, so only state 0 shows the winning face. endCharacters needs one entry per
    /// character of the player.
    /// </summary>
    private void SetEndGameCharacter(bool isLocal, int state, List<EndGameCharacter> endCharacters)
    {
        PlayerController p = isLocal ? BattleManager.Instance.GetLocalPlayer() : BattleManager.Instance.GetOtherPlayer();
        for (int x = 0; x < p.characters.Count; x++)
        {
            CharacterBehaviour c = BattleManager.Instance.GetCharacter(p.user.id, p.characters[x].characterId);
            CharacterViewPackage cP = GameManager.Instance.content.GetCharacterPackage(c.characterId);

            int charState = -1;
            if (c.state == CharacterState.Dead)
            {
                charState = 1; //Dead
            }
            else if (state == (isLocal ? 2 : 1))
            {
                charState = 2; //Giveup
            }
            else
            {
                charState = 0; //Win
            }

            if(charState == 2)
            {
                charState = 1;
            }

            endCharacters[x].endState.sprite = endGameCharacterStates[charState];
            endCharacters[x].characterIcon.sprite = charState == 0 ? cP.iconFaceEndGameWon : cP.iconFaceEndGameDie;
        }
    }

    #endregion

    #region GenericUtils

    public void ButtonGoToHome()
    {
        StartCoroutine(SetScreen(2));
    }

    public string GetFullNumberString(int value)
    {
        // Only positive values get a "+"; zero shows as "0" and negatives keep their own "-".
        return string.Format("{0}{1}", value > 0 ? "+" : string.Empty, value.ToString());
    }

    /// <summary>
    /// Returns a copy of the list and appends every item to pool.
    /// </summary>
    private List<T> CleanList<T>(List<T> list, List<T> pool)
    {
        List<T> newList = new List<T>(list);
        foreach (T v in list)
        {
            pool.Add(v);
        }
        list = new List<T>();
        return newList;
    }

    public Color GetLifePallet(CharacterBehaviour character, int trueIndex, int falseIndex)
    {
        // Index trueIndex is used when the character belongs to the current user, and falseIndex
        // otherwise.
        return BattleManager.GetCurrentUserId() == character.userId ? lifePallet[trueIndex] : lifePallet[falseIndex];
    }

    #endregion
}
