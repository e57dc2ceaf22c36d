/*
 * Drives one action button in the gameplay GUI. SetAction binds a character and action, fills in
 * the name, icon and colour, then UpdateView works out Enable or Blocked from the use and charge
 * counters and hands it to SetState, which applies the animator flag, visibility and
 * interactivity. SelectBehaviour is the button's input entry: it times the press for the tooltip
 * and forwards the state code to GuiGameplayManager.ActionBehaviour. Update polls the tooltip
 * flags every frame, showing the skill description once a press outlasts toolTipTimeToAppear and
 * hiding it after a release code.
 */
using TranslateGameDataUtils;
using UnityEngine;
using UnityEngine.UI;

public class GuiGameplayAction : MonoBehaviour
{
    [Header("View")]
    public Image icon;
    public Image backgroundColor;
    public GameObject blockContent;
    public GameObject blockTextHolder;
    public Text blockText;
    public Text actionName;
    public Button selectButton;
    [Header("Manager")]
    public Animator animController;
    public CharacterActions action;
    [HideInInspector]
    public CharacterBehaviour character;
    [HideInInspector]
    public bool hasActive;
    [HideInInspector]
    public GuiActionState currentState;
    [HideInInspector]
    public GuiActionState normalizedState;
    [HideInInspector]
    public bool hasFoccus;
    [HideInInspector]
    public bool hasSelect;
    [HideInInspector]
    public bool requestConfirm;

    /// <summary>
    /// Time.time of the last press (code 0), compared against toolTipTimeToAppear in UpdateToolTip.
    /// </summary>
    float clickTime;
    bool canToolTip; //Enable tooltip click..
    bool hasToolTip; //Actived content..

    /// <summary>
    /// Seconds a press must last before the tooltip opens; static, so every action button shares
    /// it.
    /// </summary>
    public static float toolTipTimeToAppear = 0.03f;

    public void SetAction(CharacterBehaviour c, CharacterActions a)
    {
        character = c;
        action = a;
        actionName.text = a.name;
        icon.sprite = GameManager.Instance.content.GetSkillPackage(a.iconId).icon;
        backgroundColor.color = GuiGameplayManager.Instance.skillPallet[a.config.skillEffectType];

        //Default 0 seconds await confirm on skill
        if (a.config.lenght > 0)
        {
            // A positive lenght marks the action as needing confirmation; zero or negative leaves
            // requestConfirm as it already was.
            requestConfirm = true;
        }

        // Must be set before UpdateView, because SetState returns at once while hasActive is
        // false.
        hasActive = true;
        UpdateView();
    }

    public void UpdateView()
    {
        if (character == null || action == null)
        {
            return;
        }

        GuiActionState state = GuiActionState.Enable;

        // A negative maxUsed means no use limit; e.g. maxUsed 3 and usedCount 3 blocks the action
        // and hides the count holder, so the text set here is not shown.
        if (action.config.maxUsed >= 0 && action.config.usedCount >= action.config.maxUsed)
        {
            state = GuiActionState.Blocked;
            blockText.text = "∞";
            blockTextHolder.SetActive(false);
        }
        else
        {
            blockTextHolder.SetActive(true);
            // Charging case: chargeTurn 3, turnCount 1 gives Blocked with "2" turns left;
            // turnCount 3 gives Enable.
            if (action.config.turnCount >= action.config.chargeTurn)
            {
                state = GuiActionState.Enable;
            }
            else
            {
                state = GuiActionState.Blocked;
                blockText.text = string.Format("{0}", action.config.chargeTurn - action.config.turnCount);
            }
        }

        //Verify conditions to action view..
        SetState(state, true);
    }

    public void SetState(GuiActionState newState, bool overlap = false)
    {
        //nothing.. no have action
        if (!hasActive)
        {
            return;
        }

        //Set state..
        if (overlap || newState != this.currentState)
        {
            if (overlap)
            {
                // Normalized is stored as Enable so a later Normalized request resolves to a real
                // style instead of leaving the button in Normalized.
                normalizedState = newState == GuiActionState.Normalized ? GuiActionState.Enable : newState;
            }
            this.currentState = newState;
        }
        else
        {
            // Without overlap, repeating the current state leaves the view untouched.
            return;
        }

        //Set style..
        switch (this.currentState)
        {
            case GuiActionState.Enable:
                animController.SetBool("select", false);
                gameObject.SetActive(true);
                blockContent.gameObject.SetActive(false);
                selectButton.interactable = true;

                hasActive = true;
                hasFoccus = false;
                hasSelect = false;
                break;
            case GuiActionState.Disable:
                animController.SetBool("select", false);
                gameObject.SetActive(false);
                blockContent.gameObject.SetActive(false);
                selectButton.interactable = false;

                hasActive = false;
                hasFoccus = false;
                hasSelect = false;
                break;
            // Selected keeps hasActive, hasFoccus and hasSelect as they were.
            case GuiActionState.Selected:
                animController.SetBool("select", true);
                gameObject.SetActive(true);
                blockContent.gameObject.SetActive(false);
                selectButton.interactable = true;
                break;
            case GuiActionState.Blocked:
                animController.SetBool("select", false);
                gameObject.SetActive(true);
                blockContent.gameObject.SetActive(true);
                selectButton.interactable = false;

                hasActive = true;
                hasFoccus = false;
                hasSelect = false;
                break;
            // currentState already holds Normalized here, so the recursive call sees a different
            // state and applies normalizedState's style; e.g. Blocked from UpdateView, then
            // Selected, then Normalized, returns to Blocked.
            case GuiActionState.Normalized:
                SetState(normalizedState);
                break;
        }
    }

    /// <summary>
    /// Blocked and Disabled buttons are not interactable, so they ignore every input code; code 0
    /// starts tooltip timing, 3 or 4 cancel it, and all codes reach the manager.
    /// </summary>
    public void SelectBehaviour(int state)
    {
        if (!selectButton.interactable)
        {
            return;
        }

        SetToolTip(state);
        GuiGameplayManager.Instance.ActionBehaviour(this, state);
    }

    public void SetToolTip(int state)
    {
        if (state == 0)
        {
            clickTime = Time.time;
            canToolTip = true;
        }
        else if (state == 3 || state == 4)
        {
            canToolTip = false;
        }
    }

    public void UpdateToolTip()
    {
        // canToolTip stays true from the press until a 3 or 4 code; pressed at 10.00, the tooltip
        // opens on the first frame after 10.03, once.
        if (canToolTip)
        {
            //Clicked enough, Create tooltip..
            if (!hasToolTip && Time.time > clickTime+toolTipTimeToAppear)
            {
                // Skill data is looked up by the action's name, and the bound character is passed
                // as both arguments.
                string description = GameDataUtils.GetSkillDescription(character, character, GameManager.Instance.data.GetSkill(action.name));
                GuiGameplayManager.Instance.SetToolTip(description);
                hasToolTip = true;
            }
        }
        else if(hasToolTip)
        {
            GuiGameplayManager.Instance.DisableToolTip();
            hasToolTip = false;
        }
    }

    private void Update()
    {
        UpdateToolTip();
    }

}
