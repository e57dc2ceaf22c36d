/*
 * HexagonTablePart holds one board cell's state: the occupying character, an attached spell
 * effect, and basic and skill behaviour codes. UpdateView turns that state into a view state
 * index. It checks the basic code first, then the skill code, then who owns the occupant, then the
 * local spell, and finally applies a turn override. SetViewState maps the index to palette colours
 * and an animator integer. SetBasicBehaviour and SetSkillBehaviour store a code and usually
 * refresh the view. SetAction passes input codes to the Action handler.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A node record that wraps one board part, with a parent link (dad), a weight, an accumulated
/// length and child nodes.
/// </summary>
class StarNode
{
    public HexagonTablePart current;
    public StarNode dad;
    public float weight;
    public float totalLenght;
    public List<StarNode> children;
}

public class HexagonTablePart : MonoBehaviour
{
    [HideInInspector]
    public int id;

    [HideInInspector]
    public GuiGameplayAction reference;
    
    public CharacterBehaviour content;

    [HideInInspector]
    public FxBoardPart localSpell;

    public InteractablePart Action;

    public int basicBehaviour;
    public int skillBehaviour;

    /// <summary>
    /// Holds the last index given to SetViewState other than -1; a -1 call repaints neutrally but
    /// leaves this value unchanged.
    /// </summary>
    public int currentViewState;

    [HideInInspector]
    public List<HexagonTablePart> sideParts = new List<HexagonTablePart>();

    /// <summary>
    /// The part the arrow points at in view state 5; when it is null the arrow keeps its previous
    /// rotation.
    /// </summary>
    [HideInInspector]
    public HexagonTablePart walkAttackReference;

    [Header("Animator")]
    public Animator animController;

    [Header("Mesh's")]
    public SpriteRenderer baseMesh;
    public SpriteRenderer glowMesh;

    [Header("Outline's")]
    public SpriteRenderer internalOutline;
    public SpriteRenderer externalOutline;
    public SpriteRenderer characterOutline;

    [Header("Arrow")]
    public Transform arrowPivot;
    public SpriteRenderer arrowMesh;

    [Header("Check")]
    public SpriteRenderer checkMesh;

    [Header("Data")]
    public int meshState;
    public int outlineState;

    public void SetAwake()
    {
        //do nothing
    }

    /// <summary>
    /// Receives the input codes that the collider sends by name (0 enter, 2 exit, 3 click) and
    /// passes them on with this part; it does nothing when no handler is assigned.
    /// </summary>
    public void SetAction(int action)
    {
        if(Action != null)
        {
            Action(this, action);
        }
    }

    public void UpdateView()
    {
        // A value of -1 means no stage has picked a state yet; later stages only fill it in or
        // override it.
        int state = -1;
        
        //Simple Actions
        if (basicBehaviour > 0 && basicBehaviour <= 4)
        {
            switch (basicBehaviour)
            {
                case 1:
                    state = 3;
                    break;
                case 2:
                    state = 4;
                    break;
                case 3:
                    state = 5;
                    break;
                case 4:
                    state = 11;
                    break;
            }
        }

        //Skill Actions
        else if (skillBehaviour > 0 && skillBehaviour <= 4)
        {
            switch (skillBehaviour)
            {
                case 1:
                    // Skill code 1 marks only empty cells, giving 6 when skillEffectType is 1 and
                    // 7 otherwise; an occupied cell stays at -1 so the occupant rule below
                    // decides. This branch reads reference, so reference must be set.
                    if(content == null)
                    {
                        state = (reference.action.config.skillEffectType == 1) ? 6 : 7;
                    }
                    break;
                case 2:
                    // Code 2 ignores occupancy here; the occupant block below may still turn 8
                    // into 13 or 9 into 14, depending on who owns the occupant.
                    state = (reference.action.config.skillEffectType == 1) ? 8 : 9;
                    break;
                case 3:
                    state = 10;
                    break;
                case 4:
                    state = 11;
                    break;
            }
        }

        CharacterBehaviour cCharacter = BattleManager.Instance.GetCurrentCharacter();
        string localId = BattleManager.GetCurrentUserId();

        //General Actions
        if(content != null)
        {
            switch (state)
            {
                case -1:
                    state = (content.userId == localId) ? 1 : 2;
                    break;
                case 8:
                    state = (content.userId == localId) ? 8 : 13;
                    break;
                case 9:
                    state = (content.userId == localId) ? 14 : 9;
                    break;
            }
        }

        //Local Spell Actions
        if(localSpell != null && state == -1)
        {          
            if(cCharacter == content)
            {
                state = 0;
            }     
            else
            {
                state = (localSpell.origin.userId == localId) ? 1 : 2;
            }            
        }
        
        // In a multiplayer game, while the current character belongs to another user, this forces
        // every cell to 0, which overrides any state chosen above, including action targets.
        if (!GameManager.Instance.MonoPlayer)
        {           
            if(cCharacter.userId != localId)
            {
                state = 0;
            }
        }

        SetViewState(state);
    }
    
    /// <summary>
    /// When condition is true, outlines the occupant with palette 18 if it belongs to the viewing
    /// user and 19 otherwise, then fires the animator trigger. The viewing user is the spectated
    /// user, or in single player the current character's user, or else the logged-in user. When
    /// condition is true, content must be non-null. False resets the outline to palette 0.
    /// </summary>
    public void SetCurrentCharacter(bool condition)
    {
        if (condition)
        {
            string localId = string.Empty;

            if (GameManager.Instance.spectateMode)
            {
                localId = GameManager.spectateUser.id;
            }
            else
            {
                localId = (GameManager.Instance.MonoPlayer) ?
                    BattleManager.Instance.GetCurrentCharacter().userId :
                    GameManager.user.id;
            }

            characterOutline.color = HexagonTableManager.Instance.partsPallet[(content.userId == localId) ? 18 : 19];
            animController.SetTrigger("CharacterPlaying");
        }
        else
        {
            characterOutline.color = HexagonTableManager.Instance.partsPallet[0];
        }
    }

    /// <summary>
    /// Each case repaints every layer from the shared palette so no colour from an earlier state
    /// stays visible; palette 0 is the colour the do-nothing states use. The animator's Behaviour
    /// value is 0 except in these cases: 2 for states 4, 8 and 9; 3 for state 5; and 4 for state
    /// 11.
    /// </summary>
    public void SetViewState(int index)
    {
        if (index != -1)
        {
            currentViewState = index;
        }

        List<Color> palletColors = HexagonTableManager.Instance.partsPallet;
        
        switch (index)
        {
            case -1:
                //Do nothing
                baseMesh.color = palletColors[0];
                glowMesh.color = palletColors[0];
                internalOutline.color = palletColors[0];
                externalOutline.color = palletColors[0];
                // Only -1 and the cases below that set it explicitly touch the character outline;
                // every other state keeps the colour SetCurrentCharacter gave it.
                characterOutline.color = palletColors[0];
                arrowMesh.color = palletColors[0];
                checkMesh.color = palletColors[0];
                animController.SetInteger("Behaviour", 0);
                break;
            case 0:
                //Do nothing and Move to
                baseMesh.color = palletColors[0];
                glowMesh.color = palletColors[0];
                internalOutline.color = palletColors[0];
                externalOutline.color = palletColors[0];
                arrowMesh.color = palletColors[0];
                checkMesh.color = palletColors[0];
                animController.SetInteger("Behaviour", 0);
                break;
            case 1:
                //FriendSpell
                baseMesh.color = palletColors[2];
                glowMesh.color = palletColors[0];
                internalOutline.color = palletColors[0];
                externalOutline.color = palletColors[0];
                arrowMesh.color = palletColors[0];
                checkMesh.color = palletColors[0];
                animController.SetInteger("Behaviour", 0);
                break;
            case 2:
                //EnemySpell
                baseMesh.color = palletColors[3];
                glowMesh.color = palletColors[0];
                internalOutline.color = palletColors[0];
                externalOutline.color = palletColors[0];
                arrowMesh.color = palletColors[0];
                checkMesh.color = palletColors[0];
                animController.SetInteger("Behaviour", 0);
                break;
            case 3:
                //Move, focus
                baseMesh.color = palletColors[4];
                glowMesh.color = palletColors[0];
                internalOutline.color = palletColors[0];
                externalOutline.color = palletColors[5];
                arrowMesh.color = palletColors[0];
                checkMesh.color = palletColors[0];
                animController.SetInteger("Behaviour", 0);
                break;
            case 4:
                //Go to basic attack action
                baseMesh.color = palletColors[6];
                glowMesh.color = palletColors[0];
                internalOutline.color = palletColors[0];
                externalOutline.color = palletColors[7];
                arrowMesh.color = palletColors[0];
                checkMesh.color = palletColors[0];
                animController.SetInteger("Behaviour", 2);
                break;
            case 5:
                //Go to basic walk attack action
                baseMesh.color = palletColors[6];
                glowMesh.color = palletColors[0];
                internalOutline.color = palletColors[0];
                externalOutline.color = palletColors[7];
                arrowMesh.color = palletColors[8];
                // Aims the arrow after colouring it; walkAttackReference must already be assigned,
                // or the arrow keeps its old angle.
                SetTargetArrow();
                checkMesh.color = palletColors[0];
                animController.SetInteger("Behaviour", 3);
                break;
            case 6:
                //Go to Skill action (Targetless - Friendly)
                baseMesh.color = palletColors[0];
                glowMesh.color = palletColors[0];
                internalOutline.color = palletColors[0];
                externalOutline.color = palletColors[9];
                arrowMesh.color = palletColors[0];
                checkMesh.color = palletColors[0];
                animController.SetInteger("Behaviour", 0);
                break;
            case 7:
                //Go to Skill action (Targetless - Enemy)
                baseMesh.color = palletColors[0];
                glowMesh.color = palletColors[0];
                internalOutline.color = palletColors[0];
                externalOutline.color = palletColors[10];
                arrowMesh.color = palletColors[0];
                checkMesh.color = palletColors[0];
                animController.SetInteger("Behaviour", 0);
                break;
            case 8:
                //Background Allie Spell
                baseMesh.color = palletColors[0];
                glowMesh.color = palletColors[9];
                internalOutline.color = palletColors[12];
                externalOutline.color = palletColors[11];
                arrowMesh.color = palletColors[0];
                checkMesh.color = palletColors[0];
                animController.SetInteger("Behaviour", 2);
                break;
            case 9:
                //Background Enemy Spell
                baseMesh.color = palletColors[0];
                glowMesh.color = palletColors[10];
                internalOutline.color = palletColors[14];
                externalOutline.color = palletColors[13];
                arrowMesh.color = palletColors[0];
                checkMesh.color = palletColors[0];
                animController.SetInteger("Behaviour", 2);
                break;
            case 10:
                //Go to change action
                baseMesh.color = palletColors[15];
                glowMesh.color = palletColors[0];
                internalOutline.color = palletColors[0];
                externalOutline.color = palletColors[0];
                arrowMesh.color = palletColors[0];
                checkMesh.color = palletColors[0];
                animController.SetInteger("Behaviour", 0);
                break;
            case 11:
                //Set as action target
                baseMesh.color = palletColors[15];
                glowMesh.color = palletColors[0];
                internalOutline.color = palletColors[0];
                externalOutline.color = palletColors[16];
                arrowMesh.color = palletColors[0];
                checkMesh.color = palletColors[17];
                animController.SetInteger("Behaviour", 4);
                break;
            // UpdateView never produces 12, so this look appears only when SetViewState is called
            // directly with 12.
            case 12:
                //Action Error
                baseMesh.color = palletColors[1];
                glowMesh.color = palletColors[0];
                internalOutline.color = palletColors[0];
                externalOutline.color = palletColors[0];
                arrowMesh.color = palletColors[0];
                checkMesh.color = palletColors[0];
                animController.SetInteger("Behaviour", 0);
                break;
            case 13:
                //Background Enemy
                baseMesh.color = palletColors[3];
                glowMesh.color = palletColors[0];
                internalOutline.color = palletColors[0];
                externalOutline.color = palletColors[9];
                arrowMesh.color = palletColors[0];
                checkMesh.color = palletColors[0];
                animController.SetInteger("Behaviour", 0);
                break;
            case 14:
                //Background Allie
                baseMesh.color = palletColors[2];
                glowMesh.color = palletColors[0];
                internalOutline.color = palletColors[0];
                externalOutline.color = palletColors[10];
                arrowMesh.color = palletColors[0];
                checkMesh.color = palletColors[0];
                animController.SetInteger("Behaviour", 0);
                break;
            // Any index above 14 or below -1 shows the neutral look, but it is still stored in
            // currentViewState.
            default:
                //Do nothing
                baseMesh.color = palletColors[0];
                glowMesh.color = palletColors[0];
                internalOutline.color = palletColors[0];
                externalOutline.color = palletColors[0];
                arrowMesh.color = palletColors[0];
                checkMesh.color = palletColors[0];
                animController.SetInteger("Behaviour", 0);
                break;
        }
    }

    /// <summary>
    /// Rotates the arrow about its local Z axis toward the walk-attack target, using the direction
    /// in the world XZ plane. For example, a target straight along +Z gives atan2(1, 0) = 90
    /// degrees. On the matchmaking client, 180 is added, so the same target gives 270.
    /// </summary>
    void SetTargetArrow()
    {
        if (walkAttackReference == null)
        {
            return;
        }

        float angle = 0f;
        Vector3 dir = walkAttackReference.transform.position - arrowPivot.transform.position;

        dir = dir.normalized;

        angle = Mathf.Atan2(dir.z, dir.x) * Mathf.Rad2Deg;

        if (MatchmakingController.Instance.isClient)
        {
            angle += 180f;
        }

        arrowPivot.transform.localRotation = Quaternion.Euler(0, 0, angle);
    }

    /// <summary>
    /// Replaces the spell effect. The previous effect is only deactivated. The new one is moved
    /// onto this part, parented to it and activated. Passing null simply clears the effect. This
    /// does not refresh the view, so call UpdateView afterwards to apply the spell colours.
    /// </summary>
    public void SetSpellContent(FxBoardPart content)
    {
        if (localSpell != null)
        {
            localSpell.SetActive(false);
        }

        localSpell = content;

        if (localSpell != null)
        {
            localSpell.transform.position = transform.position;
            localSpell.transform.parent = transform;
            localSpell.SetActive(true);
        }
    }

    public void SetBasicBehaviour(int value, bool updateView = true)
    {
        // Values outside 0 to 4 are ignored without notice, which leaves the old code and view in
        // place. Passing updateView false lets a caller set both codes before a single refresh.
        if(value >= 0 && value <= 4)
        {
            basicBehaviour = value;

            if(updateView)
            {
                UpdateView();
            }
        }
    }

    public void SetSkillBehaviour(int value, bool updateView = true)
    {
        // Follows the same range rule as the basic code. A nonzero basic code hides this code in
        // UpdateView, so setting a skill code alone may not change the view.
        if (value >= 0 && value <= 4)
        {
            skillBehaviour = value;

            if (updateView)
            {
                UpdateView();
            }
        }
    }
}
