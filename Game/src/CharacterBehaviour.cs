/*
 * Runs one character on a hexagon board in a turn-based battle: starting its turn, carrying out an
 * action's list of effects, and applying damage, heals, movement and effects that last several
 * turns. A turn starts in TurnBehaviour, which ticks and expires the entries in effectForTurn and
 * then hands control to the GUI or the AI. A chosen action goes through ActionBehaviour: it splits
 * the effects into packages, runs them through OpenActionPackage and EffectBehaviour, and ends
 * with PassTurn. Nearly every method is static and takes the character as an argument, and each
 * coroutine runs on that character's MonoBehaviour. The asyncBehaviour counter is shared state:
 * work that others must wait for raises it and lowers it when done, and the waiting helpers loop
 * until it is zero or below, so any new awaited work has to keep that pairing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

/// <summary>
/// Extends HexagonTableContent, so a character can be the content of a board part; SneakBehaviour
/// switches the inherited contentType between Character and Sneak.
/// </summary>
public class CharacterBehaviour : HexagonTableContent
{


    //GLOBAL CONFIGURATION
    [Header("Global Manager")]
    public static bool canWalkAndSkill = true;

    //VIEW CONFIGURATION
    [Header("View")]
    public float walkSpeed;
    /// <summary>
    /// rotateSpeed scales the per-frame LerpAngle step in RotateCharacter, and walkSpeed above
    /// scales the per-frame progress in MovementCharacter, so both act as per-second rates.
    /// </summary>
    public float rotateSpeed;

    //CHARACTER CONFIG
    [Header("Manager")]
    public string userId;
    /// <summary>
    /// Together with userId this identifies the character: CheckTarget compares both to tell This
    /// from OtherAlly, and lasting effects store the pair as strings so BattleManager.GetCharacter
    /// can find the target again later.
    /// </summary>
    public int characterId;
    public int level;

    //CHARACTER STATE
    public CharacterState state;
    /// <summary>
    /// statusBasic holds the base values: it caps healing in TakeHeal, gives the maximum for the
    /// health bars and is the base for percentage stat changes, while status is the live copy that
    /// damage, buffs and rooting change.
    /// </summary>
    public CharacterStatus statusBasic;
    public CharacterStatus status;

    //CHARACTER SKILLS
    public List<TurnEffect> effectForTurn = new List<TurnEffect>();
    /// <summary>
    /// effectForTurn above holds the lasting effects that count down on this character's turns;
    /// some of them act on another character named by ids in their indexs. Each passive here lists
    /// in calls the action types that trigger it, and VerifyPassive runs its action after each
    /// matching effect and with ActionType.Null at the start of a turn.
    /// </summary>
    public List<PassiveEffect> effectPassive = new List<PassiveEffect>();
    /// <summary>
    /// Entry 0 has its range overwritten with status.speed on every turn, so it works as the
    /// movement action; TurnBehaviour expects this list to have at least one entry.
    /// </summary>
    public List<CharacterActions> basicActions;
    public List<CharacterActions> actions;
    /// <summary>
    /// Indexed by FxCharacterFixed with indexs[0]; an index outside the list is ignored.
    /// </summary>
    public List<FxFixeCharacter> fixedEffects;

    //CHARACTER REFERENCES   
    public CharacterAnimator anim;

    /// <summary>
    /// The part the character stands on. Dead sets it to null, Walk sets it for a moment while a
    /// passed part's local spell fires, and PassTurn nulls it briefly to force a re-seat.
    /// </summary>
    public HexagonTablePart tablePart;
    /// <summary>
    /// Both health displays are optional; SetHealth and SetState check each one for null before
    /// updating it.
    /// </summary>
    public GuiGameplayCharacter gui;

    public GUIGameplayLifeEffect lifeGui;

    //CONTROL ATTRIBUTES
    [Header("Behaviour")]
    public bool walked = false;
    public bool basicAttackRotateFx = false;
    public Transform socketSkill;
    /// <summary>
    /// Set from the result of the animator trigger in HolderAnim, which loops until AnimRegister(0)
    /// clears it.
    /// </summary>
    public bool holderAnim = false; //wait anim register register
    /// <summary>
    /// Raised by one for each static effect that FxStatic starts and by the count that
    /// FxMultipleStatic spawns, and lowered by MagicRegister; FxMultipleStatic waits until it is
    /// back at zero.
    /// </summary>
    private int magicAnimCount = 0; //wait anim register register
    /// <summary>
    /// A counter rather than a flag, so overlapping Invulnerable and Protection effects stack: each
    /// adds one, each expiry or cleanse takes one away, and HasInvulnerable holds while the count
    /// is above zero.
    /// </summary>
    [SerializeField] private int invulnerableCount;
    public bool HasInvulnerable => invulnerableCount > 0;
    /// <summary>
    /// Multiplier for damage and heals when canWalkAndSkill is on and the caster has not walked
    /// this turn; for example 40 damage becomes ceil(40 × 1.5) = 60.
    /// </summary>
    public static float staticSkillMultiply = 1.5f;

    /// <summary>
    /// Count of this character's pending work. OpenActionPackage, SetTablePart, knockback, pull,
    /// HolderAnim and the death sequence raise it and lower it when they finish, or through
    /// AnimRegister(1). The waiting helpers loop until it is at or below zero.
    /// </summary>
    public int asyncBehaviour = 0;

    /// <summary>
    /// The visual made while hidden, parented to the character; SneakBehaviour replaces or destroys
    /// it.
    /// </summary>
    private GameObject sneakContent;


    //################################################################################/
    //behaviourSession
    //################################################################################/
    private static IEnumerator TurnBehaviour(CharacterBehaviour caster)
    {
        // The state is set to Behaviour first so that a stun tick in the loop below can change it
        // to Stunned; the checks after the loop rely on that.
        SetState(caster, CharacterState.Behaviour);
        GuiGameplayManager guiManager = GuiGameplayManager.Instance;

        // Cycle for effect Over Turn
        foreach (TurnEffect effect in new List<TurnEffect>(caster.effectForTurn))
        {
            // The loop works on a copy of effectForTurn because the awaited effects can change the
            // real list; bleeding damage, for example, breaks sneak through TakeDamage, and that
            // removes Sneak entries. Every entry, including types without a case here, loses one
            // turn per pass.
            switch (effect.type)
            {
                case ActionType.Stun:
                    yield return caster.StartCoroutine(StunTurnEffect(caster, effect));
                    break;
                case ActionType.Bleeding:
                    yield return caster.StartCoroutine(BleedingTurnEffect(caster, effect));
                    break;
                case ActionType.Sneak:
                    yield return caster.StartCoroutine(SneakTurnEffect(caster, effect));
                    break;
                case ActionType.Rooting:
                    // RootingTarget stores one turn more than asked for, so the ROOTED notice is
                    // skipped on the final tick, when turnCount is 1 and the entry is about to
                    // expire.
                    if (effect.turnCount > 1)
                    {
                        yield return caster.StartCoroutine(RootingTurnEffect(caster, effect));
                    }
                    break;
            }
            if (effect.fx != null)
            {
                effect.fx.BehaviourSound();
            }
            effect.turnCount--;
        }
        //CHECK COUNT
        for (int i = caster.effectForTurn.Count - 1; i >= 0; i--)
        {
            // Walks backwards so that RemoveEffectForTurn can drop index i without skipping the
            // next entry. Before removal, each expired type undoes what it applied: local spell
            // squares are cleared, stat changes are reverted with a negative delta, protection and
            // invulnerability release one invulnerableCount, and rooting gives speed back.
            if (caster.effectForTurn[i].turnCount <= 0)
            {
                switch (caster.effectForTurn[i].type)
                {
                    case ActionType.SpellLocal:
                        CleanLocalSpell(caster, caster.effectForTurn[i]);
                        break;
                    case ActionType.Sneak:
                        caster.StartCoroutine(SneakBehaviour(caster, false));
                        break;
                    case ActionType.Invulnerable:
                        // Invulnerable entries live on the character that is protected, so expiry
                        // lowers the count on that same character.
                        caster.invulnerableCount--;
                        break;
                    case ActionType.Protection:
                        // Protection is stored on the caster's list but raised the count on the
                        // protected character, so ProtectionOverBehaviour finds that character
                        // from the userId and characterId kept in indexs.
                        caster.StartCoroutine(ProtectionOverBehaviour(caster.effectForTurn[i]));
                        break;
                    case ActionType.ReflectDamage:
                        caster.StartCoroutine(ReflectionOverBehaviour(caster.effectForTurn[i]));
                        break;
                    case ActionType.ChangeAttack:
                    case ActionType.ChangePower:
                    case ActionType.ChangeDefensePhysical:
                    case ActionType.ChangeDefenseMagical:
                        // Only the stat reverts are awaited, so each one's on-screen text plays
                        // before the next expiry is handled.
                        yield return caster.StartCoroutine(ChangeStatusBehaviour(caster.effectForTurn[i], false));
                        break;
                    case ActionType.Rooting:
                        caster.StartCoroutine(RootingBehaviour(caster.effectForTurn[i], false));
                        break;
                }
                RemoveEffectForTurn(caster, i, ref caster.effectForTurn);
            }
        }

        //SKILL ANALYSE
        caster.basicActions[0].config.range = caster.status.speed;

        // basicActions[0] range has just been set from status.speed, so rooting, which takes 1000
        // off speed, cuts the movement range. The state is still Behaviour unless a stun tick
        // changed it; any other state skips the action phase and goes straight to PassTurn.
        if (caster.state == CharacterState.Behaviour)
        {
            // Starts passives whose calls include ActionType.Null, aimed at the character's own
            // part; a passive can change the state, which is why the state is checked again before
            // the GUI opens.
            VerifyPassive(caster, ActionType.Null, new List<HexagonTablePart>() { caster.tablePart });
            if (caster.state == CharacterState.Behaviour)
            {
                caster.anim.CallAnimatorTrigger("Entry");
                guiManager.SetActions(caster);
                // With IABehaviour on, the AI plays other users' characters and also the local
                // user's characters when autoBattle is on; with it off, only autoBattle hands the
                // local user's characters to the AI. Otherwise the actions set in the GUI above
                // wait for input.
                if (GameManager.Instance.IABehaviour)
                {
                    if (caster.userId != GameManager.user.id)
                    {
                        AiBehaviour.SetBehaviour(caster);
                    }
                    else if (GameManager.Instance.autoBattle)
                    {
                        AiBehaviour.SetBehaviour(caster);
                    }
                }
                else if (GameManager.Instance.autoBattle && caster.userId == GameManager.user.id)
                {
                    AiBehaviour.SetBehaviour(caster);
                }
            }
        }
        else
        {
            // A stunned character goes back to Waiting before passing, so Stunned does not carry
            // into the next round; the pass is forced so a local spell under the character still
            // fires.
            if (caster.state == CharacterState.Stunned)
            {
                SetState(caster, CharacterState.Waiting);
            }

            yield return caster.StartCoroutine(PassTurn(caster, true));
        }
    }

    //################################################################################/
    //ActionBehaviour
    //################################################################################/
    public static IEnumerator ActionBehaviour(CharacterBehaviour caster, CharacterActions action, List<HexagonTablePart> partsEffect, bool passTurn, bool dontClean)
    {
        //LOCK
        if (action.effects == null || action.effects.Count <= 0)
        {
            // An action with no effects is logged and ends here without passing the turn or
            // cleaning the board.
            LogManager.PrintLog("EMPTY ACTION ERROR");
            yield break;
        }


        // dontClean is true for passive actions started by VerifyPassive; they leave the board
        // highlighting, the waiting flag and the GUI of the running turn alone.
        if (!dontClean)
        {
            HexagonTableManager.Instance.CleanTableBehaviour();
        }

        // One config object is shared by all packages and effects of this action: Walk and Jump
        // write the destination into toPart, movement effects set resetAnim, SpellLocal sets
        // breakAction, and originPart is kept so the end of the action can tell whether the
        // character moved.
        ActionBehaviourConfig behaviourConfig = new ActionBehaviourConfig()
        {
            origin = caster.tablePart.transform.position,
            originPart = caster.tablePart,
            toPart = caster.tablePart,
            resetAnim = false
        };

        // Stays raised while the action plays; it is lowered here only for an action that neither
        // passes the turn nor is a passive.
        BattleManager.Instance.waitingCharacterTurn = true;

        // Break Effect behaviour
        foreach (ActionType breakType in action.breakTurnEffect)
        {
            // Each type listed in breakTurnEffect ends matching turn effects when the action
            // starts. Only Sneak is handled, and SneakBehaviour(false) removes every Sneak entry
            // itself.
            for (int i = caster.effectForTurn.Count - 1; i >= 0; i--)
            {
                if (caster.effectForTurn[i].type == breakType)
                {
                    switch (breakType)
                    {
                        case ActionType.Sneak:
                            caster.StartCoroutine(SneakBehaviour(caster, false));
                            break;
                    }
                }
            }
        }

        HexagonTableManager.Instance.SetCharacterPlaying(null);

        //CREATE ACTION PACKAGE - > SORT TARGET EFFECT
        List<ActionPackage> packages = ConstructActionPackage(caster, action, partsEffect);

        //ACTION CYCLE
        yield return caster.StartCoroutine(OpenActionPackage(caster, action, behaviourConfig, packages));

        //BREAK BEHAVIOUR CYCLE
        if (passTurn)
        {
            // Before the final part is committed, waits until this character's own pending work,
            // such as a package chain or a held animation, has brought asyncBehaviour to zero or
            // below.
            yield return caster.StartCoroutine(WaitingThisAsyncBehaviour(caster));
        }
        // Commits the destination chosen by Walk or Jump, or the current part if neither ran; for
        // a living character SetTablePart returns at once when the part did not change.
        yield return caster.StartCoroutine(SetTablePart(caster, behaviourConfig.toPart, false));
        // Idle is forced only after movement effects that set resetAnim; otherwise a short pause
        // lets the last animation play out.
        if (behaviourConfig.resetAnim && caster.state != CharacterState.Dead)
        {
            caster.anim.CallAnimatorTrigger("Idle");
        }
        else
        {
            yield return new WaitForSeconds(0.3f);
        }

        // At the end of the action PassTurn is forced only when the character ended on its
        // starting part, because moving to a new part already ran that part's local spell through
        // SetTablePart.
        if (passTurn)
        {
            // An action that passes the turn waits for every character in the queue, since its
            // effects may have started knockbacks, pulls or deaths on others.
            yield return caster.StartCoroutine(WaitingAsyncBehaviour());
        }
        else
        {
            // An action that keeps the turn waits only for its own character, then reopens the
            // action GUI unless it is a passive.
            yield return caster.StartCoroutine(WaitingThisAsyncBehaviour(caster));
            if (!dontClean)
            {
                BattleManager.Instance.waitingCharacterTurn = false;
                GuiGameplayManager.Instance.SetActions(caster);
            }
        }

        //FINALIZE TURN
        if (passTurn)
        {
            //CHECK MOVIMENT PART FOR CURRENT PLAYER
            yield return caster.StartCoroutine(PassTurn(caster, behaviourConfig.originPart.id == caster.tablePart.id));
        }
    }


    /// <summary>
    /// Runs packages one after another, but the first async effect in a package starts the next
    /// package at once instead of after this one. For example, with package A holding [sound
    /// (async), slash] and package B holding [heal], B starts when the sound is reached while slash
    /// is still awaited. Each call holds one count on asyncBehaviour for its own run, which is how
    /// the waits in ActionBehaviour cover packages that are never awaited. An index outside the
    /// list ends the chain.
    /// </summary>
    private static IEnumerator OpenActionPackage(CharacterBehaviour caster, CharacterActions action, ActionBehaviourConfig behaviourConfig, List<ActionPackage> packages, int packIndex = 0)
    {
        if (packages == null || packages.Count == 0 || packIndex < 0 || packIndex >= packages.Count)
        {
            yield break;
        }

        //register async behaviour
        caster.asyncBehaviour++;

        bool callNextPack = true;

        //GET CURRENT PACKAGE INFO
        ActionPackage pack = packages[packIndex];

        // A package with no targets skips its effects but still chains to the next package.
        if (pack.effects.Count != 0 && pack.targets.Count != 0)
        {
            foreach (ActionEffect e in pack.effects)
            {
                if (callNextPack && e.isAsync)
                {
                    callNextPack = false;
                    caster.StartCoroutine(OpenActionPackage(caster, action, behaviourConfig, packages, packIndex + 1));
                }

                // breakAction is reset for each effect; SpellLocal sets it, which stops the rest
                // of this package because LocalSpellEffect copies those later effects into the
                // spell squares to run when they trigger.
                behaviourConfig.breakAction = false;
                yield return caster.StartCoroutine(EffectBehaviour(caster, action, behaviourConfig, e, pack.targets));
                if (behaviourConfig.breakAction)
                {
                    break;
                }
                // A dead caster stops the chain completely, including packages not yet started.
                if (caster.state == CharacterState.Dead)
                {
                    callNextPack = false;
                    break;
                }
            }

            if (behaviourConfig.resetAnim)
            {
                caster.anim.CallAnimatorTrigger("Idle");
            }
        }

        // The next package is started without waiting; the asyncBehaviour counts keep the overall
        // wait correct.
        if (callNextPack)
        {
            caster.StartCoroutine(OpenActionPackage(caster, action, behaviourConfig, packages, packIndex + 1));
        }

        //unregister async behaviour
        caster.asyncBehaviour--;
    }

    //behaviourGlobal colors
    private static IEnumerator EffectBehaviour(CharacterBehaviour caster, CharacterActions action, ActionBehaviourConfig config, ActionEffect effect, List<HexagonTablePart> partsEffect)
    {
        // Effects that take time are collected as coroutines and run after the switch in list
        // order, with non-async ones awaited and async ones started without waiting. Instant
        // effects such as attacks, heals, stuns and knockbacks are applied during the switch
        // itself.
        List<EffectCorotine> rotines = new List<EffectCorotine>();
        LogManager.PrintLog(string.Format("User[{0}] : {1} => {2}", BattleManager.Instance.GetPlayer(caster.userId).user.name, GameManager.Instance.data.GetCharacter(caster.characterId).name, effect.effect.ToString()));
        switch (effect.effect)
        {
            case ActionType.Walk:
                // partsEffect[0] is the destination. The weighted path is cut by indexs[2] parts
                // at its end, so a path of 5 parts with indexs[2] = 1 stops on the fourth.
                // indexs[0] is the speed and indexs[1] the walk trigger.
                if (CheckTarget(caster, effect.target, partsEffect[0]))
                {
                    config.resetAnim = true;
                    List<HexagonTablePart> parts = HexagonTableManager.GetPathForPointsWeight(caster.tablePart, partsEffect[0]);
                    int cutIndex = parts.Count - int.Parse(effect.indexs[2]);
                    parts.RemoveRange(cutIndex, parts.Count - cutIndex);
                    config.toPart = parts[parts.Count - 1];
                    rotines.Add(new EffectCorotine() { corotine = Walk(caster, parts, float.Parse(effect.indexs[0], CultureInfo.InvariantCulture), effect.indexs[1]), isAsync = false });

                    // The old part is freed at once so that pathing and targeting during the walk
                    // see it empty; the new part is claimed later by SetTablePart in
                    // ActionBehaviour.
                    if (config.toPart != caster.tablePart)
                    {
                        caster.tablePart.content = null;
                        caster.tablePart.UpdateView();
                    }
                }
                break;
            case ActionType.Jump:
                if (CheckTarget(caster, effect.target, partsEffect[0]))
                {
                    config.toPart = partsEffect[0];
                    // indexs[0] is the jump time, [1] the base wait, [2] the arc height and [3]
                    // the trigger. The jump itself runs async while a separate wait is what gets
                    // awaited.
                    float jumpTime = float.Parse(effect.indexs[0], CultureInfo.InvariantCulture);
                    print(string.Format("JumpTime: {0}; WaitingTime: {1} ", jumpTime, float.Parse(effect.indexs[0], CultureInfo.InvariantCulture)));
                    rotines.Add(new EffectCorotine() { corotine = Jump(caster, partsEffect[0].transform.position, jumpTime, float.Parse(effect.indexs[2], CultureInfo.InvariantCulture), effect.indexs[3]), isAsync = true });
                    // The wait is scaled by d / (d − 0.3), where d is the jump distance: a base of
                    // 1 second over d = 2 gives 1 / 1.7 × 2 ≈ 1.18 seconds.
                    float awaitTime = float.Parse(effect.indexs[1], CultureInfo.InvariantCulture);
                    awaitTime /= (caster.tablePart.transform.position - partsEffect[0].transform.position).magnitude - 0.3f;
                    awaitTime *= (caster.tablePart.transform.position - partsEffect[0].transform.position).magnitude;
                    print("JumpWait: " + awaitTime);
                    rotines.Add(new EffectCorotine() { corotine = YieldRotine(new WaitForSeconds(awaitTime)), isAsync = false });
                    caster.tablePart.content = null;
                    caster.tablePart.UpdateView();
                }
                break;

            // HoldAnim leaves resetAnim false so no Idle is forced afterwards; HoldAnimToTarget
            // faces the part at index indexs[1] instead of the first one.
            case ActionType.HoldAnim:
                config.resetAnim = false;
                rotines.Add(new EffectCorotine() { corotine = HolderAnim(caster, partsEffect[0].transform.position, effect.indexs[0]), isAsync = false });
                break;
            case ActionType.HoldAnimToTarget:
                config.resetAnim = false;
                rotines.Add(new EffectCorotine() { corotine = HolderAnim(caster, partsEffect[int.Parse(effect.indexs[1])].transform.position, effect.indexs[0]), isAsync = false });
                break;
            case ActionType.AttackWave:
                rotines.Add(new EffectCorotine() { corotine = WaveAttack(caster, partsEffect[0], effect, action.config.lenght, action.config.effectType), isAsync = false });
                break;
            case ActionType.AttackDelay:
                rotines.Add(new EffectCorotine() { corotine = AttackDelay(caster, partsEffect, effect, action.config.effectType), isAsync = true });
                break;

            case ActionType.SpellLine:
                // Straight projectile; indexs[1] "true" makes it async, so the effects after it do
                // not wait for it to land.
                rotines.Add(new EffectCorotine() { corotine = FxProjectile(caster, partsEffect[0], effect, 0), isAsync = effect.indexs[1].ToLower() == "true" });
                break;
            case ActionType.SpellParable:
                rotines.Add(new EffectCorotine() { corotine = FxProjectile(caster, partsEffect[0], effect, 1), isAsync = false });
                break;
            case ActionType.SpellStatic:
                rotines.Add(new EffectCorotine() { corotine = FxStatic(caster, partsEffect[0].transform.position, effect, !effect.isAsync), isAsync = false });
                break;
            case ActionType.SpellStaticToTarget:
                // indexs[2] is a comma list of indexes into partsEffect; "0,2" places the effect
                // on the first and third parts.
                List<string> partIndexs = new List<string>(effect.indexs[2].Split(','));
                foreach (string index in partIndexs)
                {
                    rotines.Add(new EffectCorotine() { corotine = FxStatic(caster, partsEffect[int.Parse(index)].transform.position, effect, !effect.isAsync), isAsync = false });
                }
                break;
            case ActionType.MultipleSpellStatic:
                // Only the positions of parts that pass the target filter are collected;
                // FxMultipleStatic then uses at most indexs[1] of them.
                List<Vector3> targets = new List<Vector3>();
                foreach (HexagonTablePart part in partsEffect)
                {
                    if (CheckTarget(caster, effect.target, part))
                    {
                        targets.Add(part.transform.position);
                    }
                }
                rotines.Add(new EffectCorotine() { corotine = FxMultipleStatic(caster, targets, effect), isAsync = false });
                break;
            case ActionType.SpellFixedCharacter:
                rotines.Add(new EffectCorotine() { corotine = FxCharacterFixed(caster, effect), isAsync = true });
                break;
            case ActionType.SpellLocal:
                rotines.Add(new EffectCorotine() { corotine = LocalSpellEffect(caster, partsEffect, action, effect), isAsync = false });
                // Stops the remaining effects of this package, which now live in the spell
                // squares.
                config.breakAction = true;
                break;
            case ActionType.SoundBehaviour:
                rotines.Add(new EffectCorotine() { corotine = SoundBehaviour(effect), isAsync = true });
                break;
            case ActionType.CameraShake:
                rotines.Add(new EffectCorotine() { corotine = CameraShake(effect), isAsync = true });
                break;
            case ActionType.CameraShakeTarget:
                rotines.Add(new EffectCorotine() { corotine = CameraShakeTarget(caster, effect, partsEffect), isAsync = true });
                break;
            case ActionType.WaitingTime:
                // x is the shortest and y the longest wait; when x >= y, x is used as is,
                // otherwise a random time between them. UpdateRandom runs before the draw, as it
                // does before most random draws in this class.
                Vector2 timeToWait = new Vector2(float.Parse(effect.indexs[0], CultureInfo.InvariantCulture), float.Parse(effect.indexs[1], CultureInfo.InvariantCulture));
                BattleManager.UpdateRandom();
                rotines.Add(new EffectCorotine() { corotine = YieldRotine(new WaitForSeconds(timeToWait.x >= timeToWait.y ? timeToWait.x : Random.Range(timeToWait.x, timeToWait.y))), isAsync = false });
                break;
            case ActionType.ChangeAttack:
            case ActionType.ChangePower:
            case ActionType.ChangeDefensePhysical:
            case ActionType.ChangeDefenseMagical:
                foreach (HexagonTablePart part in partsEffect)
                {
                    if (CheckTarget(caster, effect.target, part))
                    {
                        // Each status change is awaited in turn so its text shows before the next
                        // target's.
                        rotines.Add(new EffectCorotine() { corotine = ChangeStatusTarget(caster, part.content, effect, action.config.effectType), isAsync = false });
                    }
                }
                break;
            case ActionType.CleanStatusEffects:
                foreach (HexagonTablePart part in partsEffect)
                {
                    if (CheckTarget(caster, effect.target, part))
                    {
                        // Cleansing runs async for each matching part.
                        rotines.Add(new EffectCorotine() { corotine = CleanStatusEffectTarget(caster, part.content), isAsync = true });
                    }
                }
                break;
            case ActionType.AttackBasic:
                foreach (HexagonTablePart part in partsEffect)
                {
                    if (CheckTarget(caster, effect.target, part))
                    {
                        // Attacks land immediately, not as coroutines, on each part that passes
                        // the target filter.
                        BasicAttackTarget(caster, part.content, effect, action.config.effectType);
                    }
                }
                break;
            case ActionType.AttackMaxTarget:
                // indexs[2] caps how many valid targets are hit, taken in the order of
                // partsEffect; a cap of 0 hits none.
                int maxCount = int.Parse(effect.indexs[2]);
                foreach (HexagonTablePart part in partsEffect)
                {
                    if (CheckTarget(caster, effect.target, part))
                    {
                        if (maxCount <= 0)
                        {
                            break;
                        }
                        BasicAttackTarget(caster, part.content, effect, action.config.effectType);
                        maxCount--;
                    }
                }
                break;

            case ActionType.AttackToTarget:
                List<string> indexTargets = new List<string>(effect.indexs[2].Split(','));
                foreach (string indexT in indexTargets)
                {
                    // Spaces are stripped from each index; the commas are already gone after the
                    // split.
                    HexagonTablePart partTarget = partsEffect[int.Parse(indexT.Replace(",", string.Empty).Replace(" ", string.Empty))];
                    if (CheckTarget(caster, effect.target, partTarget))
                    {
                        BasicAttackTarget(caster, partTarget.content, effect, action.config.effectType);
                    }
                }
                break;
            case ActionType.HealPercent:
                foreach (HexagonTablePart part in partsEffect)
                {
                    if (CheckTarget(caster, effect.target, part))
                    {
                        HealPercentLifeTarget(caster, part.content, effect);
                    }
                }
                break;
            case ActionType.HealPower:
                foreach (HexagonTablePart part in partsEffect)
                {
                    if (CheckTarget(caster, effect.target, part))
                    {
                        HealPowerTarget(caster, part.content, effect);
                    }
                }
                break;
            case ActionType.Knockback:
                foreach (HexagonTablePart part in partsEffect)
                {
                    if (CheckTarget(caster, effect.target, part))
                    {
                        // The push centre is where the caster ends up: toPart after a walk or
                        // jump, otherwise its current part; config.origin, the caster's starting
                        // position, is used when the target stands on that centre.
                        KnockbackTarget(effect, part.content, config.toPart == null ? caster.tablePart.transform.position : config.toPart.transform.position, config.origin);
                    }
                }
                break;
            case ActionType.ConditionalKnockback:
                BattleManager.UpdateRandom();
                // The chance is 1 in indexs[2]: integer Random.Range leaves out the maximum, so 3
                // draws from 0, 1 and 2 and only 0 triggers the knockback.
                if (Random.Range(0, int.Parse(effect.indexs[2])) == 0)
                {
                    foreach (HexagonTablePart part in partsEffect)
                    {
                        if (CheckTarget(caster, effect.target, part))
                        {
                            KnockbackTarget(effect, part.content, config.toPart == null ? caster.tablePart.transform.position : config.toPart.transform.position, config.origin);
                        }
                    }
                }
                break;

            case ActionType.Pull:
                foreach (HexagonTablePart part in partsEffect)
                {
                    if (CheckTarget(caster, effect.target, part))
                    {
                        PullTarget(effect, part.content, config.toPart == null ? caster.tablePart.transform.position : config.toPart.transform.position, config.origin);
                    }
                }
                break;
            case ActionType.Bleeding:
                foreach (HexagonTablePart part in partsEffect)
                {
                    if (CheckTarget(caster, effect.target, part))
                    {
                        BleedingTarger(caster, part.content, effect, action.config.effectType);
                    }
                }
                break;
            case ActionType.Stun:
                foreach (HexagonTablePart part in partsEffect)
                {
                    if (CheckTarget(caster, effect.target, part))
                    {
                        StunTarget(caster, part.content, effect, action.config.effectType);
                    }
                }
                break;
            case ActionType.ConditionalStun:
                BattleManager.UpdateRandom();
                // Same one-in-N roll as the conditional knockback, but N comes from indexs[1].
                int rand = Random.Range(0, int.Parse(effect.indexs[1]));
                if (rand == 0)
                {
                    foreach (HexagonTablePart part in partsEffect)
                    {
                        if (CheckTarget(caster, effect.target, part))
                        {
                            StunTarget(caster, part.content, effect, action.config.effectType);
                        }
                    }
                }
                break;
            case ActionType.Sneak:
                foreach (HexagonTablePart part in partsEffect)
                {
                    if (CheckTarget(caster, effect.target, part))
                    {
                        // Sneak is applied with state true; SneakTarget turns it into a reveal
                        // when the caster already has a Sneak entry.
                        SneakTarget(caster, part.content, effect, true, action.config.effectType);
                    }
                }
                break;
            case ActionType.Protection:
                foreach (HexagonTablePart part in partsEffect)
                {
                    if (CheckTarget(caster, effect.target, part))
                    {
                        ProtectionTarget(caster, part.content, effect, action.config.effectType);
                    }
                }
                break;
            case ActionType.Invulnerable:
                foreach (HexagonTablePart part in partsEffect)
                {
                    if (CheckTarget(caster, effect.target, part))
                    {
                        InvulnerableTarget(caster, part.content, effect, action.config.effectType);
                    }
                }
                break;
            case ActionType.ReflectDamage:
                foreach (HexagonTablePart part in partsEffect)
                {
                    if (CheckTarget(caster, effect.target, part))
                    {
                        ReflectDamageTarget(caster, part.content, effect, action.config.effectType);
                    }
                }
                break;
            case ActionType.Rooting:
                foreach (HexagonTablePart part in partsEffect)
                {
                    if (CheckTarget(caster, effect.target, part))
                    {
                        RootingTarget(caster, part.content, effect, action.config.effectType);
                    }
                }
                break;
        }

        foreach (EffectCorotine corotine in rotines)
        {
            //if true, will not wait to finish the corotine
            if (corotine.isAsync)
            {
                caster.StartCoroutine(corotine.corotine);
            }
            else
            {
                yield return caster.StartCoroutine(corotine.corotine);
            }
        }

        // After all collected coroutines have run or started, passives that react to this effect
        // type start on the same parts.
        VerifyPassive(caster, effect.effect, partsEffect);
    }

    //################################################################################/
    //Utilities
    //################################################################################/
    public static IEnumerator SetTablePart(CharacterBehaviour caster, HexagonTablePart part, bool checkLocalSkill, bool updatePosition = false)
    {
        //LOCK
        if (caster.state != CharacterState.Dead && caster.tablePart != null && part != null && part.id == caster.tablePart.id)
        {
            // Moving to the part already held is skipped for a living character; PassTurn nulls
            // tablePart first to get past this check.
            yield break;
        }

        //register async behaviour
        caster.asyncBehaviour++;

        //DECLARE CURRENT PART
        if (caster.tablePart != null && caster.tablePart.content == caster)
        {
            // The old part is cleared only if it still points to this character, so a part another
            // character has taken keeps its content.
            caster.tablePart.content = null;
        }
        // With updatePosition the view refreshes are skipped, and the transform and facing are
        // snapped at the end instead.
        if (!updatePosition && caster.tablePart != null)
        {
            caster.tablePart.UpdateView();
        }

        //SET NEW PART
        caster.tablePart = part;
        caster.tablePart.content = caster;
        if (!updatePosition && caster.tablePart != null)
        {
            caster.tablePart.UpdateView();
        }

        // Landing on a part with a local spell fires it on this character and waits for it to
        // finish.
        if (checkLocalSkill && caster.tablePart.localSpell != null)
        {
            print("SEND LOCALIZATION: 0");
            yield return caster.StartCoroutine(caster.tablePart.localSpell.EffectBehaviour(new List<HexagonTablePart>() { caster.tablePart }));
        }

        //unregister async behaviour
        caster.asyncBehaviour--;

        // Facing is taken from the old transform position before it snaps onto the new part.
        if (updatePosition)
        {
            //update Character
            SetCharacterDirection(caster, GetDirectionForPoint(caster.transform.position, part.transform.position));
            caster.transform.position = part.transform.position;
        }
    }

    /// <summary>
    /// Polls once per frame; a value at or below zero, including a dead character's −10, counts as
    /// done.
    /// </summary>
    public static IEnumerator WaitingThisAsyncBehaviour(CharacterBehaviour caster)
    {
        while (true)
        {
            if (caster.asyncBehaviour <= 0)
            {
                //PLAYER BEHAVIOUR RESULT
                break;
            }
            //WAITING OTHER PLAYER
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Waits until no character in the battle queue has pending work, checking once per frame.
    /// </summary>
    public static IEnumerator WaitingAsyncBehaviour()
    {
        while (true)
        {
            bool endAsync = true;
            foreach (CharacterBehaviour charac in BattleManager.Instance.characterQueue)
            {
                if (charac.asyncBehaviour > 0)
                {
                    endAsync = false;
                    break;
                }
            }
            if (endAsync)
            {
                break;
            }
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// walked is cleared whenever walking and a skill may share a turn. A dead character returns
    /// before the state change and before the queue is toggled.
    /// </summary>
    public static IEnumerator PassTurn(CharacterBehaviour caster, bool forced = false, bool fake = false)
    {
        if (canWalkAndSkill)
        {
            caster.walked = false;
        }

        if (caster.state == CharacterState.Dead)
        {
            yield break;
        }

        if (forced)
        {
            // Nulls tablePart so that SetTablePart gets past its same-part check and re-seats the
            // character on its own part, which fires any local spell there.
            HexagonTablePart part = caster.tablePart;
            caster.tablePart = null;
            yield return caster.StartCoroutine(SetTablePart(caster, part, true));
        }

        if (caster.state != CharacterState.Dead)
        {
            SetState(caster, CharacterState.Waiting);
        }

        //SET NEXT CHARACTER
        BattleManager.Instance.ToggleCharacterPlay(fake ? 0 : 2);
    }

    /// <summary>
    /// Starts this character's turn sequence on its own coroutine host.
    /// </summary>
    public void SetTurnAction()
    {
        StartCoroutine(TurnBehaviour(this));
    }
    /// <summary>
    /// Runs a chosen action; a dead character ignores the call.
    /// </summary>
    public void SetAction(CharacterActions action, List<HexagonTablePart> partsEffect, bool passTurn, bool dontClean)
    {
        if (state == CharacterState.Dead)
        {
            return;
        }
        StartCoroutine(ActionBehaviour(this, action, partsEffect, passTurn, dontClean));
    }

    //################################################################################/
    //Actions
    //################################################################################/
    private static List<ActionPackage> ConstructActionPackage(CharacterBehaviour caster, CharacterActions action, List<HexagonTablePart> partsEffect)
    {
        // Splits the action's effect list into packages, each a set of effects sharing one target
        // list. Plain effects join the last package; SortTarget opens a new package on a reordered
        // list; ForeachTarget makes one package per target with the effects up to the next End.
        // For [Walk, SortTarget, ForeachTarget, Hit, End, Sound] the result is [Walk] on all
        // parts, one [Hit] per sorted target, then [Sound] on the sorted list. Without targets or
        // without an End, the effects after ForeachTarget are also added as plain effects.
        List<HexagonTablePart> partsTarget = new List<HexagonTablePart>(partsEffect);
        List<ActionPackage> packages = new List<ActionPackage>();
        packages.Add(new ActionPackage() { targets = new List<HexagonTablePart>(partsTarget), effects = new List<ActionEffect>() });

        for (int i = 0; i < action.effects.Count; i++)
        {
            switch (action.effects[i].effect)
            {
                case ActionType.SortTarget:
                    // indexs[1] "true" sorts the original parts rather than the list produced by
                    // an earlier SortTarget.
                    partsTarget = SortTargetList(caster, action.effects[i].indexs[1].ToLower() == "true" ? partsEffect : partsTarget, action.effects[i].indexs);
                    packages.Add(new ActionPackage() { targets = new List<HexagonTablePart>(partsTarget), effects = new List<ActionEffect>() });
                    break;
                case ActionType.ForeachTarget:
                    int indexFinisher = i;
                    for (int j = 0; j < partsTarget.Count; j++)
                    {
                        ActionPackage currentPackage = new ActionPackage()
                        {
                            targets = new List<HexagonTablePart>() { partsTarget[j] },
                            effects = new List<ActionEffect>()
                        };

                        //PUSH EFFECT FOR ALL TARGETS
                        for (int k = i + 1; k < action.effects.Count; k++)
                        {
                            if (action.effects[k].effect == ActionType.End)
                            {
                                indexFinisher = k;
                                break;
                            }
                            // Targets are filtered per effect here, so an effect that does not
                            // match a target is left out of that target's package; a target with
                            // no matching effects gets no package at all.
                            if (CheckTarget(caster, action.effects[k].target, partsTarget[j]))
                            {
                                currentPackage.effects.Add(action.effects[k]);
                            }
                        }

                        //ADD PACKAGE   
                        if (currentPackage.effects.Count > 0)
                        {
                            packages.Add(currentPackage);
                        }
                    }
                    i = indexFinisher;
                    packages.Add(new ActionPackage() { targets = new List<HexagonTablePart>(partsTarget), effects = new List<ActionEffect>() });
                    break;

                default:
                    ActionPackage package = packages[packages.Count - 1];
                    package.effects.Add(action.effects[i]);
                    packages[packages.Count - 1] = package;
                    break;
            }
        }


        // Drops empty packages, such as the first one when the list starts with SortTarget, or the
        // one opened after a ForeachTarget with nothing following.
        for (int i = packages.Count - 1; i >= 0; i--)
        {
            if (packages[i].effects.Count == 0)
            {
                packages.RemoveAt(i);
                continue;
            }
        }

        return packages;
    }

    /// <summary>
    /// Adds one to turnCount on every active action, passive action and basic action config of the
    /// character.
    /// </summary>
    public static void RegisterSkillsTurnCount(CharacterBehaviour target)
    {
        foreach (CharacterActions actions in target.actions)
        {
            actions.config.turnCount++;
        }

        foreach (PassiveEffect effect in target.effectPassive)
        {
            effect.action.config.turnCount++;
        }

        foreach (CharacterActions actions in target.basicActions)
        {
            actions.config.turnCount++;
        }

    }
    //################################################################################/
    //Effects Behaviours
    //################################################################################/
    private static IEnumerator RotateCharacter(CharacterBehaviour caster, float targetAngle)
    {
        // Eases the yaw toward targetAngle with LerpAngle each frame and snaps once within 5
        // degrees, so the loop ends instead of creeping closer forever. Several of these can run
        // at once, since Walk starts one per step, and each writes the rotation.
        float virtualRotationY = caster.transform.eulerAngles.y;
        virtualRotationY = MathUtil.NormalizedAngle(virtualRotationY);
        while (Mathf.Abs(Mathf.DeltaAngle(targetAngle, virtualRotationY)) > 0.1f)
        {
            virtualRotationY = Mathf.LerpAngle(virtualRotationY, targetAngle, caster.rotateSpeed * Time.deltaTime);

            if (Mathf.Abs(Mathf.DeltaAngle(targetAngle, virtualRotationY)) < 5f)
            {
                virtualRotationY = targetAngle;
            }

            caster.transform.rotation = Quaternion.Euler(0f, virtualRotationY, 0f);
            yield return new WaitForEndOfFrame();
        }
    }

    private static IEnumerator MovementeHeight(CharacterBehaviour caster, float normalHeight, float maxHeight, MovimentInfo info)
    {
        // Follows the progress that MovementCharacter writes into the shared MovimentInfo and sets
        // y along a quadratic Bezier, (1−t)²·h0 + 2t(1−t)·hmax + t²·h0, so t = 0.5 gives 0.5·h0 +
        // 0.5·hmax. It stops when progress drops below its last value (the step wrapped) or
        // reaches 1, then puts y back at the base height.
        float currentHeight = info.localization;
        while (info.localization < 1f)
        {
            if (info.localization >= currentHeight)
            {
                if (info.localization != currentHeight)
                {
                    float height = Mathf.Pow(1f - info.localization, 2) * normalHeight + 2 * info.localization * (1f - info.localization) * maxHeight + Mathf.Pow(info.localization, 2) * normalHeight;
                    caster.transform.position = new Vector3(caster.transform.position.x, height, caster.transform.position.z);
                    currentHeight = info.localization;
                }
                yield return new WaitForEndOfFrame();
            }
            else
            {
                break;
            }
        }

        caster.transform.position = caster.transform.position = new Vector3(caster.transform.position.x, normalHeight, caster.transform.position.z);
    }

    private static IEnumerator MovementCharacter(CharacterBehaviour caster, Vector3 startPoint, Vector3 endPoint, float speedAdjusted, MovimentInfo info)
    {
        // Advances info.localization by walkSpeed × speedAdjusted / distance per second, so a step
        // lasts distance / (walkSpeed × speedAdjusted) seconds; distance 2, walkSpeed 2 and speed
        // 1 give 1 second. Overshoot past 1 carries over as localization − 1 into the next step
        // that uses the same MovimentInfo. Only x and z are interpolated, and y is kept for
        // MovementeHeight.
        float distance = (startPoint - endPoint).magnitude;
        // If the carried-over progress already covers a whole step, the move completes at once
        // without a frame wait.
        if (info.localization >= 1f)
        {
            info.localization -= 1f;
            caster.transform.position = endPoint;
        }
        else
        {
            while (true)
            {
                info.localization += caster.walkSpeed * (speedAdjusted / distance) * Time.deltaTime;
                if (info.localization > 1)
                {
                    info.localization -= 1f;
                    caster.transform.position = endPoint;
                    break;
                }
                Vector3 newPosition = Vector3.Lerp(startPoint, endPoint, info.localization);
                newPosition.y = caster.transform.position.y;
                caster.transform.position = newPosition;
                yield return new WaitForEndOfFrame();
            }
        }
    }

    private static IEnumerator Walk(CharacterBehaviour caster, List<HexagonTablePart> points, float speedIndex, string walkTrigger)
    {
        // A path of one part holds only the start, so there is nothing to walk.
        if (points.Count <= 1)
        {
            yield break;
        }

        MovimentInfo info = new MovimentInfo()
        {
            localization = 0
        };

        Vector3 targetPosition = Vector3.zero;
        float targetRotation = 0f;

        caster.anim.SetAnimFloat("WalkDiff", speedIndex);
        caster.anim.CallAnimatorTrigger(walkTrigger);

        // points[0] is the current part and each later part is one segment; the character turns
        // toward each segment while moving along it, with leftover progress carried in info.
        for (int i = 1; i < points.Count; i++)
        {
            targetPosition = points[i].transform.position;
            targetRotation = GetAngleForDirection(GetDirectionForPoint(caster.transform.position, targetPosition));
            caster.StartCoroutine(RotateCharacter(caster, targetRotation));
            yield return caster.StartCoroutine(MovementCharacter(caster, caster.transform.position, targetPosition, speedIndex, info));
            // A local spell on a passed part fires mid-walk: the character is placed there only
            // while the spell runs so the spell can see it, then removed again, and dying there
            // ends the walk.
            if (points[i].localSpell != null && i < points.Count)
            {
                points[i].content = caster;
                caster.tablePart = points[i];
                yield return caster.StartCoroutine(points[i].localSpell.EffectBehaviour(new List<HexagonTablePart>() { points[i] }));
                points[i].content = null;
                caster.tablePart = null;
                if (caster.state == CharacterState.Dead)
                {
                    yield break;
                }
            }
        }
    }

    private static IEnumerator Jump(CharacterBehaviour caster, Vector3 targetPosition, float jumpTime, float height, string jumpTrigger)
    {
        float checkTime = Time.time;

        //Rotate Before
        float targetRotation = GetAngleForDirection(GetDirectionForPoint(caster.transform.position, targetPosition));
        // The character turns fully before the jump starts.
        yield return caster.StartCoroutine(RotateCharacter(caster, targetRotation));

        //MOVIMENT INFO
        caster.anim.CallAnimatorTrigger(jumpTrigger);
        MovimentInfo info = new MovimentInfo()
        {
            localization = 0
        };
        // MovementeHeight runs alongside and reads the same info, which makes the arc.
        caster.StartCoroutine(MovementeHeight(caster, caster.transform.position.y, caster.transform.position.y + height, info));
        // speedAdjusted is distance / (jumpTime × walkSpeed), which makes the move take jumpTime
        // seconds: distance 3, jumpTime 0.5 and walkSpeed 2 give 3, so progress grows by 2 × 3 / 3
        // = 2 per second and ends after 0.5 seconds.
        yield return caster.StartCoroutine(MovementCharacter(caster, caster.transform.position, targetPosition, (caster.tablePart.transform.position - targetPosition).magnitude / (jumpTime * caster.walkSpeed), info));
        print("Adjusted speed: " + ((caster.tablePart.transform.position - targetPosition).magnitude / (jumpTime * caster.walkSpeed)));
        print(string.Format("Done jump time: {0}, Diff Time: {1}", Time.time, Time.time - checkTime));
    }

    private static IEnumerator HolderAnim(CharacterBehaviour caster, Vector3 targetPosition, string trigger)
    {
        // Turns toward the target unless it is the character's own position; the turn runs in
        // parallel with the hold.
        if (targetPosition != caster.transform.position)
        {
            float targetRotation = GetAngleForDirection(GetDirectionForPoint(caster.transform.position, targetPosition));
            caster.StartCoroutine(RotateCharacter(caster, targetRotation));
        }

        // An empty trigger skips the hold. The trigger call's result decides whether to hold at
        // all; only then is asyncBehaviour raised, and the loop waits for AnimRegister(0), with
        // AnimRegister(1) expected to lower the count again.
        if (trigger != string.Empty)
        {
            caster.holderAnim = caster.anim.CallAnimatorTrigger(trigger);
            //STOP ASYNC BEHAVIOUR
            if (caster.holderAnim)
            {
                caster.asyncBehaviour++;
            }
            while (caster.holderAnim)
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }

    //################################################################################/
    //CharacterEffectsBehaviour
    //################################################################################/
    public static IEnumerator KnockbackBehaviour(CharacterBehaviour target, Vector3 epicenter, Vector3 origin, int force, string knockbakTrigger)
    {
        // Pushes the target up to force steps, each time onto the free neighbouring part farthest
        // from refCenter.
        target.asyncBehaviour++;
        // refCenter is the epicenter, unless the target stands on it; then the movement origin is
        // used so the push still has a direction.
        Vector3 refCenter = target.tablePart.transform.position == epicenter ? origin : epicenter;

        float distance = 0;
        MovimentInfo info = new MovimentInfo()
        {
            localization = 0
        };
        HexagonTablePart lastPart = target.tablePart;


        target.anim.CallAnimatorTrigger(knockbakTrigger);
        while (force > 0)
        {
            HexagonTablePart selectPart = null;
            float maxDistance = -1;

            foreach (HexagonTablePart part in lastPart.sideParts)
            {
                if (part.content != null)
                {
                    continue;
                }
                distance = (part.transform.position - refCenter).magnitude;
                if (distance > maxDistance)
                {
                    selectPart = part;
                    maxDistance = distance;
                }
            }

            // When no neighbour is free at some step, the target dies through Dead, even after
            // earlier steps were taken.
            if (selectPart == null)
            {
                lastPart = null;
                break;
            }

            HexagonTablePart startPart = lastPart;
            lastPart = selectPart;
            // Each knockback step moves at a fixed speed factor of 5 and shares info so leftover
            // progress carries between steps.
            yield return target.StartCoroutine(MovementCharacter(target, startPart.transform.position, lastPart.transform.position, 5, info));
            force--;
        }

        if (lastPart == null)
        {
            Dead(target);
        }
        else
        {
            // The landing part is committed with checkLocalSkill on, so a local spell there fires
            // on the pushed character.
            yield return target.StartCoroutine(SetTablePart(target, lastPart, true));
            target.anim.CallAnimatorTrigger("Idle");
        }
        target.asyncBehaviour--;
        yield break;
    }

    private static void KnockbackTarget(ActionEffect effect, CharacterBehaviour target, Vector3 epicenter, Vector3 originMoviment)
    {
        if (target == null)
        {
            return;
        }
        target.StartCoroutine(KnockbackBehaviour(target, epicenter, originMoviment, int.Parse(effect.indexs[0]), effect.indexs[1]));
    }

    //PULL
    public static IEnumerator PullBehaviour(CharacterBehaviour target, Vector3 epicenter, Vector3 origin, int force, string pullTrigger)
    {
        // A temporary End-type marker effect tagged with a random number is added to the target
        // for the length of the pull, and removed again by that tag at the end.
        int searchIndex = Random.Range(0, 10000);
        TurnEffect effect = new TurnEffect()
        {
            fx = FxManager.Instance.SendFx(95).GetComponent<FxStatusEffect>(),
            origin = target,
            turnCount = 0,
            type = ActionType.End,
            effectType = EffectType.Magical,
            indexs = new List<string>() { searchIndex.ToString() }
        };
        AddEffectForTurn(effect, target, target);


        target.asyncBehaviour++;
        Vector3 refCenter = target.tablePart.transform.position == epicenter ? origin : epicenter;

        float distance = 0;
        MovimentInfo info = new MovimentInfo()
        {
            localization = 0
        };
        HexagonTablePart lastPart = target.tablePart;


        // Each step moves to the free neighbour nearest refCenter, and stops when none is free or
        // when CanPull rejects the step.
        while (force > 0)
        {
            HexagonTablePart selectPart = null;
            float minDistance = 99999;

            foreach (HexagonTablePart part in lastPart.sideParts)
            {
                if (part.content != null)
                {
                    continue;
                }
                distance = (part.transform.position - refCenter).magnitude;
                if (distance < minDistance)
                {
                    selectPart = part;
                    minDistance = distance;
                }
            }

            if (selectPart == null)
            {
                break;
            }

            if (!CanPull(refCenter, lastPart.transform.position, selectPart.transform.position))
            {
                break;
            }

            HexagonTablePart startPart = lastPart;
            lastPart = selectPart;
            target.anim.CallAnimatorTrigger(pullTrigger);
            yield return target.StartCoroutine(MovementCharacter(target, startPart.transform.position, lastPart.transform.position, 3, info));
            force--;
        }

        // The target lands on the last part reached, firing any local spell there.
        if (lastPart != null)
        {
            yield return target.StartCoroutine(SetTablePart(target, lastPart, true));
            target.anim.CallAnimatorTrigger("Idle");
        }

        //Remove Effect Control
        for (int i = 0; i < target.effectForTurn.Count; i++)
        {
            // The marker is matched by both its End type and its tag, so other End entries are
            // left alone.
            if (target.effectForTurn[i].type == ActionType.End && target.effectForTurn[i].indexs[0] == searchIndex.ToString())
            {
                RemoveEffectForTurn(target, i, ref target.effectForTurn);
            }
        }


        target.asyncBehaviour--;
        yield break;
    }

    private static bool CanPull(Vector3 center, Vector3 partA, Vector3 partB)
    {
        // Compares ground-plane distances to the centre. If either part is farther than
        // automaticLenght the step is allowed; otherwise the new part must be closer by more than
        // maxDistanceSidePart. With 1.5 and 0.8 from the centre and a side distance of 0.5, the
        // gain of 0.7 allows the step.
        float distanceA = Vector2.Distance(new Vector2(center.x, center.z), new Vector2(partA.x, partA.z));
        float distanceB = Vector2.Distance(new Vector2(center.x, center.z), new Vector2(partB.x, partB.z));
        print(string.Format("Distance A: {1}{0}Distance B: {2}{0}Diff: {3}", System.Environment.NewLine, distanceA, distanceB, distanceA - distanceB));
        float limitDistance = HexagonTableManager.Instance.automaticLenght;
        if (distanceA > limitDistance || distanceB > limitDistance)
        {
            return true;
        }
        if (distanceA - distanceB <= HexagonTableManager.Instance.maxDistanceSidePart)
        {
            return false;
        }
        return true;

    }

    public static void PullTarget(ActionEffect effect, CharacterBehaviour target, Vector3 epicenter, Vector3 originMoviment)
    {
        if (target == null)
        {
            return;
        }
        target.StartCoroutine(PullBehaviour(target, epicenter, originMoviment, int.Parse(effect.indexs[0]), effect.indexs[1]));
    }

    //FX
    private static IEnumerator FxProjectile(CharacterBehaviour caster, HexagonTablePart partTarget, ActionEffect effect, int behaviour)
    {

        // Aims at the occupant's transform if the part has one, otherwise at the part itself.
        Vector3 targetPoint = partTarget.content == null ? partTarget.transform.position : partTarget.content.transform.position;

        FxProjectile projectile = FxManager.Instance.SendFx(int.Parse(effect.indexs[0])).GetComponent<FxProjectile>();
        projectile.SetEffect();
        projectile.transform.position = caster.socketSkill.position;
        Vector3 startPoint = new Vector3();
        Vector3 heightPoint = new Vector3();
        float distance = 0;
        float path = 0;
        float magicSpeed;

        Vector3 diff = targetPoint - caster.socketSkill.position;

        startPoint = caster.socketSkill.position;
        // heightPoint starts as the midpoint between the socket and the target.
        heightPoint = (diff) * 0.5f + caster.socketSkill.position;
        distance = (projectile.transform.position - targetPoint).magnitude;
        path = 0;
        magicSpeed = projectile.speed;

        switch (behaviour)
        {
            case 0:
                // With behaviour 0 and an automatic projectile, the target becomes a point 100
                // times the horizontal offset away, so it flies flat past the target, and it is
                // not destroyed at the end.
                if (projectile.automaticBehaviour)
                {
                    Vector3 fakePoint = new Vector3(diff.x * 100, 0, diff.z * 100);

                    targetPoint = fakePoint + caster.socketSkill.position;
                    distance = (projectile.transform.position - targetPoint).magnitude;
                }
                else
                {
                    // A non-automatic straight projectile stays level at the socket's height.
                    targetPoint.y = startPoint.y;
                }
                break;
            case 1:
                // behaviour 1 lifts the midpoint's y to distance × indexs[1], giving the control
                // point of the arc.
                heightPoint.y = distance * float.Parse(effect.indexs[1], CultureInfo.InvariantCulture);
                break;
            default:
                break;
        }


        projectile.transform.rotation = Quaternion.FromToRotation(Vector3.up, targetPoint - caster.socketSkill.position);

        Vector3 localPoint = new Vector3();
        while (true)
        {
            // Progress grows by speed / distance per second, so the flight takes distance / speed
            // seconds; 6 units at speed 12 take 0.5 seconds.
            path += magicSpeed * (1 / distance) * Time.deltaTime;
            if (path > 1)
            {
                path = 1;
                projectile.transform.position = targetPoint;
                break;
            }

            switch (behaviour)
            {
                case 0:
                    localPoint = Vector3.Lerp(startPoint, targetPoint, path);
                    break;
                case 1:
                    // Quadratic Bezier through the start point, the raised midpoint and the
                    // target.
                    localPoint = (Mathf.Pow((1 - path), 2) * startPoint) + 2 * (path) * (1 - path) * heightPoint + Mathf.Pow(path, 2) * targetPoint;
                    break;
                default:
                    break;
            }
            projectile.transform.position = localPoint;
            yield return new WaitForEndOfFrame();
        }

        // A non-automatic projectile is removed when it arrives.
        if (!projectile.automaticBehaviour)
        {
            projectile.DestroyEffect();
        }
    }

    private static IEnumerator FxStatic(CharacterBehaviour caster, Vector3 target, ActionEffect effect, bool casterRotate)
    {
        // indexs[0] picks the effect. indexs[1] "true" turns its pivot toward the caster, or
        // copies the caster's rotation when placed on the caster; otherwise, during a match, the
        // pivot is turned 180 degrees on the client side.
        FxContent fxContent = FxManager.Instance.SendFx(int.Parse(effect.indexs[0]));
        FxStatic eSpell = fxContent.GetComponent<FxStatic>();
        fxContent.gameObject.SetActive(true);
        fxContent.transform.position = target;

        if (effect.indexs[1].ToLower() == "true")
        {
            if (caster.transform.position == eSpell.transform.position)
            {
                eSpell.rotatePivot.rotation = caster.transform.rotation;
            }
            else
            {
                eSpell.rotatePivot.rotation = Quaternion.LookRotation(caster.transform.position - eSpell.transform.position, eSpell.transform.up);
            }
        }
        else if (MatchmakingController.Instance)
        {
            eSpell.rotatePivot.rotation = Quaternion.Euler(0, MatchmakingController.Instance.isClient ? 180 : 0, 0);
        }

        eSpell.SetEffect(caster);
        caster.magicAnimCount++;
        // Completes only when the effect reports its particles as finished.
        while (eSpell.enableParticle)
        {
            yield return new WaitForEndOfFrame();
        }
    }

    private static IEnumerator FxMultipleStatic(CharacterBehaviour caster, List<Vector3> targets, ActionEffect effect)
    {
        int castCount = 0;

        // Spawns up to indexs[1] effects of type indexs[0] on the given positions, then adds their
        // count to magicAnimCount and waits for MagicRegister calls to bring it to zero.
        int maxCount = int.Parse(effect.indexs[1]);
        int particleIndex = int.Parse(effect.indexs[0]);
        for (int i = 0; i < targets.Count && i < maxCount; i++)
        {
            FxContent fxContent = FxManager.Instance.SendFx(particleIndex);
            FxStatic eSpell = fxContent.GetComponent<FxStatic>();
            fxContent.gameObject.SetActive(true);
            fxContent.transform.position = targets[i];


            if (MatchmakingController.Instance)
            {
                eSpell.rotatePivot.rotation = Quaternion.Euler(0, MatchmakingController.Instance.isClient ? 180 : 0, 0);
            }

            eSpell.SetEffect(caster);
            castCount++;
        }

        caster.magicAnimCount += castCount;
        // magicAnimCount also holds FxStatic increments not yet matched by MagicRegister, so the
        // wait covers those as well.
        while (caster.magicAnimCount > 0)
        {
            yield return new WaitForEndOfFrame();
        }

    }

    private static IEnumerator FxCharacterFixed(CharacterBehaviour caster, ActionEffect effect)
    {
        // Turns on the fixed effect at index indexs[0]; an index outside the list does nothing.
        int fixedInstance = int.Parse(effect.indexs[0]);
        if (fixedInstance >= 0 && fixedInstance < caster.fixedEffects.Count)
        {
            caster.fixedEffects[fixedInstance].SetState(true);
        }
        yield break;
    }

    public static IEnumerator LocalSpellEffect(CharacterBehaviour caster, List<HexagonTablePart> parts, CharacterActions action, ActionEffect effect)
    {
        List<string> partsIds = new List<string>();
        int contentId = int.Parse(effect.indexs[0]);
        int emptyId = 20;
        // Copies the action and drops effects up to and including the first SpellLocal, so each
        // spell square carries only what follows. The list must contain a SpellLocal, because the
        // loop removes entries until it finds one.
        CharacterActions targetAction = new CharacterActions(action);

        while (true)
        {
            if (targetAction.effects[0].effect == ActionType.SpellLocal)
            {
                targetAction.effects.RemoveAt(0);
                break;
            }
            targetAction.effects.RemoveAt(0);
        }

        // indexs[2] "true" shows the content effect only on the first part, and the others get a
        // different effect; indexs[3] "true" turns each square toward the caster.
        bool singleFx = effect.indexs[2].ToLower() == "true";
        bool targetRotation = effect.indexs[3].ToLower() == "true";
        for (int i = 0; i < parts.Count; i++)
        {
            HexagonTablePart part = parts[i];
            FxBoardPart spell = FxManager.Instance.SendFx(i == 0 || !singleFx ? contentId : emptyId).GetComponent<FxBoardPart>();
            partsIds.Add(part.id.ToString());
            spell.origin = caster;
            spell.action = targetAction;
            part.SetSpellContent(spell);

            if (targetRotation)
            {
                spell.transform.rotation = Quaternion.LookRotation(caster.transform.position - spell.transform.position, spell.transform.up);
                spell.transform.localScale = new Vector3(1, 1, 1);
            }
            else if (MatchmakingController.Instance)
            {
                spell.transform.rotation = Quaternion.Euler(0, MatchmakingController.Instance.isClient ? 180 : 0, 0);
            }
            spell.SetActive(true);

            // A part that is already occupied triggers at once, running on the occupant's
            // coroutine host.
            if (parts[i].content != null)
            {
                parts[i].content.StartCoroutine(spell.EffectBehaviour(new List<HexagonTablePart>() { parts[i] }));
            }
        }

        // The part ids are kept so that CleanLocalSpell can find and clear the squares when this
        // entry expires after indexs[1] turns of the caster.
        TurnEffect turnControl = new TurnEffect() { fx = null, origin = caster, type = ActionType.SpellLocal, turnCount = int.Parse(effect.indexs[1]), indexs = partsIds };

        AddEffectForTurn(turnControl, caster, caster);
        yield return new WaitForSeconds(1);
    }

    public static void CleanLocalSpell(CharacterBehaviour caster, TurnEffect effect)
    {
        foreach (string index in effect.indexs)
        {
            // Only squares this caster still owns are cleared, so a newer spell by another
            // character on the same part stays.
            int partIndex = int.Parse(index);
            HexagonTablePart part = HexagonTableManager.Instance.GetPart(partIndex);
            if (part.localSpell != null && part.localSpell.origin == caster)
            {
                part.SetSpellContent(null);
                part.UpdateView();
            }
        }
    }

    private static IEnumerator WaveAttack(CharacterBehaviour caster, HexagonTablePart center, ActionEffect effect, int maxRange, EffectType effectType)
    {
        // Hits rings around the centre, moving outward, one ring per multiplier in indexs[1] split
        // by "&", and waits indexs[0] seconds between rings. Damage is attack × that ring's
        // multiplier, so "1&0.5" hits ring 0 at full and ring 1 at half. Multipliers beyond the
        // rings available are ignored.
        float delay = float.Parse(effect.indexs[0], CultureInfo.InvariantCulture);
        List<List<HexagonTablePart>> wave = HexagonTableManager.Instance.GetWaveForRange(center, maxRange, true, true, false);

        List<string> multiplyIndexs = new List<string>(effect.indexs[1].Split('&'));
        for (int i = 0; i < multiplyIndexs.Count; i++)
        {
            if (i >= wave.Count)
            {
                break;
            }

            List<HexagonTablePart> currentWave = wave[i];
            foreach (HexagonTablePart part in currentWave)
            {
                if (CheckTarget(caster, effect.target, part))
                {
                    float mult = float.Parse(multiplyIndexs[i].Replace(" ", string.Empty).Replace("&", string.Empty), CultureInfo.InvariantCulture);
                    TakeDamage(caster, part.content, (int)(caster.status.attack * mult), effectType, effect.indexs[1].ToLower() == "true", false);
                }
            }
            yield return new WaitForSeconds(delay);
        }
    }

    private static IEnumerator AttackDelay(CharacterBehaviour caster, List<HexagonTablePart> parts, ActionEffect effect, EffectType damageType)
    {
        // The list is copied so that sorting by distance does not reorder the caller's; targets
        // are hit nearest first, each after waiting indexs[2] seconds.
        parts = new List<HexagonTablePart>(parts);
        SortTablePartDistance(ref parts, caster.transform.position);
        float delay = float.Parse(effect.indexs[2], CultureInfo.InvariantCulture);
        foreach (HexagonTablePart part in parts)
        {
            yield return new WaitForSeconds(delay);
            if (CheckTarget(caster, effect.target, part))
            {
                BasicAttackTarget(caster, part.content, effect, damageType);
            }
        }
    }

    private static void BasicAttackTarget(CharacterBehaviour caster, CharacterBehaviour target, ActionEffect effect, EffectType effectType)
    {
        LogManager.PrintLog(string.Format("User[{0}] : {1} Attack {2} => {3} Total Damager", caster.userId, GameManager.Instance.data.GetCharacter(caster.characterId).name, GameManager.Instance.data.GetCharacter(target.characterId).name, (int)(caster.status.attack * float.Parse(effect.indexs[0], CultureInfo.InvariantCulture))));
        // Physical attacks scale status.attack and other types status.power by indexs[0], and
        // indexs[1] "true" skips defense. The log line shows the attack-based figure for either
        // type.
        TakeDamage(caster, target, (int)(effectType == EffectType.Physical ? caster.status.attack * float.Parse(effect.indexs[0], CultureInfo.InvariantCulture) : caster.status.power * float.Parse(effect.indexs[0], CultureInfo.InvariantCulture)), effectType, effect.indexs[1].ToLower() == "true", false);
    }

    private static void HealPercentLifeTarget(CharacterBehaviour caster, CharacterBehaviour target, ActionEffect effect)
    {
        // Heals a percentage of the target's base health: indexs[0] = 25 on 200 base health heals
        // 50.
        int valueToHeal = (int)(target.statusBasic.health * (float.Parse(effect.indexs[0], CultureInfo.InvariantCulture) / 100f));
        LogManager.PrintLog(string.Format("User[{0}] : {1} Heal {2} => {3} Total Heal", caster.userId, GameManager.Instance.data.GetCharacter(caster.characterId).name, GameManager.Instance.data.GetCharacter(target.characterId).name, valueToHeal));
        TakeHeal(caster, target, valueToHeal);
    }

    private static void HealPowerTarget(CharacterBehaviour caster, CharacterBehaviour target, ActionEffect effect)
    {
        // Heals the caster's power × indexs[0].
        LogManager.PrintLog(string.Format("User[{0}] : {1} Heal {2} => {3} Total Heal", caster.userId, GameManager.Instance.data.GetCharacter(caster.characterId).name, GameManager.Instance.data.GetCharacter(target.characterId).name, (int)(caster.status.power * float.Parse(effect.indexs[0], CultureInfo.InvariantCulture))));
        TakeHeal(caster, target, (int)(caster.status.power * float.Parse(effect.indexs[0], CultureInfo.InvariantCulture)));
    }

    //################################################################################/
    //CharacterStatus
    //################################################################################/

    public static void TakeDamage(CharacterBehaviour caster, CharacterBehaviour target, int valor, EffectType damageType, bool directDamage, bool condicionalDamage)
    {
        // The not-walked bonus is applied before any other check, and conditional damage such as
        // bleeding and reflection is exempt; 41 becomes ceil(61.5) = 62.
        if (canWalkAndSkill && !caster.walked && !condicionalDamage)
        {
            valor = Mathf.CeilToInt(valor * staticSkillMultiply);
        }

        // A hit between characters of the same user deals nothing, so area attacks spare allies.
        if (caster.userId == target.userId)
        {
            //Ally attack
            return;
        }

        // Invulnerability blocks the whole hit and shows BLOCKED.
        if (CheckTargetInvulnerable(target, damageType))
        {
            return;
        }

        //BREAK SNEAK
        for (int i = target.effectForTurn.Count - 1; i >= 0; i--)
        {
            // Every hit that passes those checks reveals a sneaking target, even one that defense
            // brings down to zero.
            switch (target.effectForTurn[i].type)
            {
                case ActionType.Sneak:
                    target.StartCoroutine(SneakBehaviour(target, false));
                    break;
            }
        }

        // Defense is taken off flat, so 62 against 20 defense gives 42; a result at or below zero
        // is still shown but changes nothing.
        if (!directDamage)
        {
            valor -= damageType == EffectType.Physical ? target.status.defensePhysical : target.status.defenseMagical;
        }
        LogManager.PrintLog(string.Format("User[{0}] : {1} Take Damage: {2} Total Damage", target.userId, GameManager.Instance.data.GetCharacter(target.characterId).name, valor));
        GuiGameplayManager.Instance.SendValueEffect(target.tablePart, valor, damageType, 0);
        Debug.Log("TakeDamage: =>" + caster.name + " -- " + target.name);
        if (valor > 0)
        {
            target.SetHealth = target.status.health - valor;

            // Only non-conditional hits are reflected, and reflected damage is conditional, so it
            // never bounces back again.
            if (!condicionalDamage)
            {
                foreach (TurnEffect turn in target.effectForTurn)
                {
                    if (turn.type == ActionType.ReflectTarget)
                    {
                        caster.StartCoroutine(ReflectBehaviour(target, caster, turn, valor));
                    }
                }
            }

            if (target.status.health <= 0)
            {
                Dead(target);
            }
            else
            {
                //Call Damage Animation
                if ((target.asyncBehaviour <= 0) || !condicionalDamage)
                {
                    target.anim.CallAnimatorTrigger("Damage");
                }
            }
        }

    }
    public static void TakeHeal(CharacterBehaviour caster, CharacterBehaviour target, int valor)
    {
        // Uses the same not-walked bonus as TakeDamage, then cuts the value so health stops at its
        // base: a heal of 30 at 90 of 100 becomes 10. The number is shown even when the cut brings
        // it to zero.
        if (canWalkAndSkill && !caster.walked) valor = Mathf.CeilToInt(valor * staticSkillMultiply);
        int healthTest = target.status.health + valor;
        if (healthTest > target.statusBasic.health)
        {
            valor -= healthTest - target.statusBasic.health;
        }
        if (valor > 0)
        {
            target.anim.CallAnimatorTrigger("Heal");
        }
        GuiGameplayManager.Instance.SendValueEffect(target.tablePart, valor, EffectType.Magical, 1);
        LogManager.PrintLog(string.Format("User[{0}] : {1} Take Heal: {2} Total Heal", target.userId, GameManager.Instance.data.GetCharacter(target.characterId).name, valor));
        target.SetHealth = target.status.health + valor;
    }

    /// <summary>
    /// Write-only: clamps below at zero and refreshes both health displays. It does not cap above
    /// the base value; TakeHeal does that.
    /// </summary>
    public int SetHealth
    {
        set
        {
            status.health = value;
            if (status.health < 0)
            {
                status.health = 0;
            }
            if (gui != null)
            {
                gui.SetGuiHealth(status.health, statusBasic.health);
            }
            if (lifeGui != null)
            {
                lifeGui.SetValue(status.health, statusBasic.health);
            }
        }
    }
    public static void Dead(CharacterBehaviour target)
    {
        // Frees the board part at once so others can move in, then stops every coroutine on the
        // character, including an action it was running, before starting the death sequence.
        target.SetHealth = 0;
        target.tablePart.content = null;
        target.tablePart.UpdateView();
        target.tablePart = null;
        SetState(target, CharacterState.Dead);
        target.StopAllCoroutines();
        target.StartCoroutine(DiedBehaviour(target));
    }

    private static IEnumerator DiedBehaviour(CharacterBehaviour target)
    {
        // Holds asyncBehaviour raised through the 3-second death, so the queue-wide waits include
        // it.
        target.asyncBehaviour++;
        target.anim.CallAnimatorTrigger("Die");
        ActionEffect dieFx = new ActionEffect()
        {
            target = ActionTarget.Null,
            effect = ActionType.SpellStatic,
            isAsync = true,
            indexs = new List<string>() { "100", "false" }
        };

        target.StartCoroutine(FxStatic(target, target.transform.position, dieFx, false));
        yield return new WaitForSeconds(3f);

        // Ends the lasting effects this character keeps on its list as expiry would: local squares
        // cleared, protections and reflections ended, stat changes reverted. Effects aimed at
        // other characters are undone on them, since those are found by id, and each entry's
        // visual is switched off.
        foreach (TurnEffect effect in target.effectForTurn)
        {
            if (effect == null)
            {
                continue;
            }

            switch (effect.type)
            {
                case ActionType.SpellLocal:
                    CleanLocalSpell(target, effect);
                    break;
                case ActionType.Protection:
                    target.StartCoroutine(ProtectionOverBehaviour(effect));
                    break;
                case ActionType.ReflectDamage:
                    target.StartCoroutine(ReflectionOverBehaviour(effect));
                    break;
                case ActionType.ChangeAttack:
                case ActionType.ChangePower:
                case ActionType.ChangeDefensePhysical:
                case ActionType.ChangeDefenseMagical:
                    yield return target.StartCoroutine(ChangeStatusBehaviour(effect, false));
                    break;
                case ActionType.Rooting:
                    target.StartCoroutine(RootingBehaviour(effect, false));
                    break;
            }
            effect.SetFxState(false);
        }

        target.effectForTurn.Clear();

        // When the character dies on its own turn, the queue moves on.
        if (BattleManager.Instance.GetCurrentCharacter() == target)
        {
            BattleManager.Instance.ToggleCharacterPlay(3);
        }
        target.gameObject.SetActive(false);
        BattleManager.Instance.CheckEndGame();

        if (target.tablePart != null)
        {
            target.tablePart.content = null;
            target.tablePart = null;

        }
        // −10 keeps the counter at or below zero even after a few later increments, so every
        // waiting loop treats the character as idle.
        target.asyncBehaviour = -10;
    }

    public static void SetState(CharacterBehaviour target, CharacterState state)
    {
        target.state = state;
        if ((target.gui != null))
        {
            target.gui.SetStateContent(state);
        }
    }

    public static IEnumerator BleedingTurnEffect(CharacterBehaviour target, TurnEffect effect)
    {
        // Deals the amount stored in indexs[0] when the bleed was applied, as direct and
        // conditional damage, so there is no defense, no not-walked bonus and no reflection.
        GuiGameplayManager.Instance.SendValueEffect(target.tablePart, "BLEEDING", effect.effectType, 0);
        yield return new WaitForSeconds(GUIGameplayValueEffect.appearTime);
        TakeDamage(effect.origin, target, int.Parse(effect.indexs[0]), effect.effectType, true, true);
        yield return new WaitForSeconds(1f);
    }

    public static IEnumerator StunTurnEffect(CharacterBehaviour target, TurnEffect effect)
    {
        GuiGameplayManager.Instance.SendValueEffect(target.tablePart, "STUNNED", effect.effectType, 0);
        // Setting Stunned here is what makes TurnBehaviour pass the turn instead of opening
        // actions.
        SetState(target, CharacterState.Stunned);
        yield return new WaitForSeconds(1f);
    }

    public static IEnumerator SneakTurnEffect(CharacterBehaviour target, TurnEffect effect)
    {
        yield break;
    }

    public static IEnumerator RootingTurnEffect(CharacterBehaviour target, TurnEffect effect)
    {
        // Only shows the ROOTED notice and waits; the speed penalty itself is applied and removed
        // by RootingBehaviour.
        GuiGameplayManager.Instance.SendValueEffect(target.tablePart, "ROOTED", effect.effectType, 0);
        yield return new WaitForSeconds(GUIGameplayValueEffect.appearTime);
        yield return new WaitForSeconds(1f);
    }

    public static IEnumerator ChangeStatusBehaviour(TurnEffect effect, bool activeState)
    {
        // Finds the target from the userId and characterId in indexs[0] and indexs[1], applies
        // indexs[2] as a delta (negated when ending) and shows indexs[3], with its sign flipped on
        // end, so "+10 P.Atk" ends as "-10 P.Atk". A dead target is skipped.
        CharacterBehaviour target = BattleManager.Instance.GetCharacter(effect.indexs[0], int.Parse(effect.indexs[1]));

        if (target.state == CharacterState.Dead)
        {
            //LOST EFFECT
            yield break;
        }

        int changeValue = int.Parse(effect.indexs[2]) * (activeState ? 1 : -1);
        switch (effect.type)
        {
            case ActionType.ChangeAttack:
                target.status.attack += changeValue;
                break;
            case ActionType.ChangePower:
                target.status.power += changeValue;
                break;
            case ActionType.ChangeDefensePhysical:
                target.status.defensePhysical += changeValue;
                break;
            case ActionType.ChangeDefenseMagical:
                target.status.defenseMagical += changeValue;
                break;
        }
        string description = effect.indexs[3];
        if (!activeState)
        {
            // Only one sign is flipped: a text containing "-" has every "-" turned to "+",
            // otherwise every "+" turns to "-".
            if (description.Contains("-"))
            {
                description = description.Replace("-", "+");
            }
            else
            {
                description = description.Replace("+", "-");
            }
        }
        if (GuiGameplayManager.Instance)
        {
            GuiGameplayManager.Instance.SendValueEffect(target.tablePart, description, effect.effectType, 4);
            yield return new WaitForSeconds(1.2f);
        }
        yield break;
    }

    public static IEnumerator RootingBehaviour(TurnEffect effect, bool activeState)
    {
        CharacterBehaviour target = BattleManager.Instance.GetCharacter(effect.indexs[0], int.Parse(effect.indexs[1]));
        if (target.state == CharacterState.Dead)
        {
            //LOST EFFECT
            yield break;
        }

        // Speed drops by 1000 while rooted and is given back on end; because basicActions[0] range
        // follows speed, movement range falls by the same amount.
        target.status.speed -= 1000 * (activeState ? 1 : -1);
        yield break;
    }

    public static IEnumerator SneakBehaviour(CharacterBehaviour target, bool state)
    {
        // Hiding switches contentType to Sneak, hides the model and attaches a sneak visual,
        // replacing any earlier one.
        if (state)
        {
            target.contentType = TableContentType.Sneak;
            target.anim.gameObject.SetActive(false);
            GameObject sneakFx = Instantiate(GameManager.Instance.content.contents[9]);

            if (target.sneakContent != null)
            {
                Destroy(target.sneakContent);
                target.sneakContent = null;
            }
            sneakFx.transform.position = target.transform.position;
            sneakFx.transform.parent = target.transform;
            target.sneakContent = sneakFx;
        }
        else
        {
            // Revealing also removes every Sneak entry from the list, so callers need not do it
            // themselves.
            target.contentType = TableContentType.Character;
            target.anim.gameObject.SetActive(true);

            //Break Sneak
            for (int i = target.effectForTurn.Count - 1; i >= 0; i--)
            {
                switch (target.effectForTurn[i].type)
                {
                    case ActionType.Sneak:
                        RemoveEffectForTurn(target, i, ref target.effectForTurn);
                        break;
                }
            }

            if (target.sneakContent != null)
            {
                Destroy(target.sneakContent);
                target.sneakContent = null;
            }

        }
        // All changes happen before this first yield, so callers that only start the coroutine see
        // them at once.
        yield return null;
    }

    public static IEnumerator ProtectionOverBehaviour(TurnEffect effect)
    {
        // Ends a protection by finding the protected character from the stored ids and lowering
        // its invulnerableCount; a dead target is skipped.
        CharacterBehaviour target = BattleManager.Instance.GetCharacter(effect.indexs[0], int.Parse(effect.indexs[1]));
        if (target.state == CharacterState.Dead)
        {
            //LOST EFFECT
            yield break;
        }

        target.invulnerableCount--;
        yield break;
    }

    public static IEnumerator ReflectionOverBehaviour(TurnEffect effect)
    {

        // When the caster's ReflectDamage entry ends, the first ReflectTarget entry on the
        // protected character is removed.
        CharacterBehaviour target = BattleManager.Instance.GetCharacter(effect.indexs[0], int.Parse(effect.indexs[1]));
        if (target.state == CharacterState.Dead)
        {
            //LOST EFFECT
            yield break;
        }

        for (int i = 0; i < target.effectForTurn.Count; i++)
        {
            if (target.effectForTurn[i].type == ActionType.ReflectTarget)
            {
                RemoveEffectForTurn(target, i, ref target.effectForTurn);
                break;
            }
        }
        yield break;
    }

    /// <summary>
    /// Here caster is the character that reflects and target the attacker, following how TakeDamage
    /// calls it. Negative damage reflects nothing.
    /// </summary>
    public static IEnumerator ReflectBehaviour(CharacterBehaviour caster, CharacterBehaviour target, TurnEffect effect, int value)
    {
        //LOCK REFLECT FOR REFLECT
        if (value < 0)
        {
            yield break;
        }

        // The reflected amount is floor(ratio × damage), so 0.3 × 42 = 12.6 gives 12, dealt as
        // direct and conditional damage so that defense, the bonus and further reflection do not
        // apply.
        int realReflect = Mathf.FloorToInt(float.Parse(effect.indexs[2], CultureInfo.InvariantCulture) * value);

        if (realReflect < 0)
        {
            yield break;
        }
        caster.StartCoroutine(FxStatic(caster, target.tablePart.transform.position, new ActionEffect()
        {
            effect = ActionType.SpellStatic,
            indexs = new List<string>() { "39", "false" },
            target = ActionTarget.Enemy,
        }, false));
        TakeDamage(caster, target, realReflect, effect.effectType, true, true);
    }

    //################################################################################/
    //TARGET ACTION
    //################################################################################/
    private static void BleedingTarger(CharacterBehaviour caster, CharacterBehaviour target, ActionEffect effect, EffectType effectType)
    {
        if (CheckTargetInvulnerable(target, effectType))
        {
            return;
        }
        // The damage per turn is fixed now as attack × indexs[1], so 50 × 0.2 gives 10; indexs[0]
        // is the number of turns. The entry lives on the target and counts down on its turns.
        TurnEffect turnEffect = new TurnEffect()
        {
            fx = FxManager.Instance.SendFx(99).GetComponent<FxStatusEffect>(),
            origin = caster,
            turnCount = int.Parse(effect.indexs[0]),
            type = ActionType.Bleeding,
            effectType = effectType,
            indexs = new List<string>() { ((int)(caster.status.attack * float.Parse(effect.indexs[1], CultureInfo.InvariantCulture))).ToString() }
        };
        AddEffectForTurn(turnEffect, target, target);
    }

    private static void StunTarget(CharacterBehaviour caster, CharacterBehaviour target, ActionEffect effect, EffectType effectType)
    {
        if (CheckTargetInvulnerable(target, effectType))
        {
            return;
        }

        // Blocked by invulnerability like a bleed; the stun lasts indexs[0] of the target's turns.
        TurnEffect turnEffect = new TurnEffect()
        {
            fx = FxManager.Instance.SendFx(98).GetComponent<FxStatusEffect>(),
            origin = caster,
            turnCount = int.Parse(effect.indexs[0]),
            type = ActionType.Stun,
            effectType = effectType,
            indexs = new List<string>()
        };
        AddEffectForTurn(turnEffect, target, target);
    }

    private static void SneakTarget(CharacterBehaviour caster, CharacterBehaviour target, ActionEffect effect, bool state, EffectType effectType)
    {
        // When hiding, an existing Sneak on the caster turns this call into a reveal of the target
        // instead.
        if (state)
        {
            foreach (TurnEffect turn in caster.effectForTurn)
            {
                if (turn.type == ActionType.Sneak)
                {
                    state = false;
                }
            }
        }

        if (state)
        {
            TurnEffect turnEffect = new TurnEffect()
            {
                turnCount = 999999,
                type = ActionType.Sneak,
                effectType = effectType,
                indexs = new List<string>() { effect.indexs[0] }
            };
            // Added directly rather than through AddEffectForTurn: it has no visual, and the large
            // turnCount keeps it until damage, a break effect or a cleanse removes it.
            target.effectForTurn.Add(turnEffect);
            caster.StartCoroutine(SneakBehaviour(target, true));
        }
        else
        {
            for (int i = 0; i < target.effectForTurn.Count; i++)
            {
                switch (target.effectForTurn[i].type)
                {
                    case ActionType.Sneak:
                        caster.StartCoroutine(SneakBehaviour(target, false));
                        break;
                }
            }
        }
    }

    private static void InvulnerableTarget(CharacterBehaviour caster, CharacterBehaviour target, ActionEffect effect, EffectType effectType)
    {
        // Unlike Protection, the entry lives on the target itself, so the Invulnerable expiry in
        // TurnBehaviour lowers the count on the same character.
        TurnEffect turnEffect = new TurnEffect()
        {
            origin = caster,
            turnCount = int.Parse(effect.indexs[0]),
            type = ActionType.Invulnerable,
            effectType = effectType,
            indexs = new List<string>()
        };
        target.effectForTurn.Add(turnEffect);
        target.invulnerableCount++;
    }

    private static void ProtectionTarget(CharacterBehaviour caster, CharacterBehaviour target, ActionEffect effect, EffectType effectType)
    {
        TurnEffect turnEffect = new TurnEffect()
        {
            fx = FxManager.Instance.SendFx(97).GetComponent<FxStatusEffect>(),
            origin = caster,
            turnCount = int.Parse(effect.indexs[0]),
            type = ActionType.Protection,
            effectType = effectType,
            indexs = new List<string>() { target.userId, target.characterId.ToString() }
        };
        // The entry is kept on the caster's list, so it counts down on the caster's turns while
        // the target stays protected.
        AddEffectForTurn(turnEffect, caster, target);
        target.invulnerableCount++;
    }

    private static IEnumerator ChangeStatusTarget(CharacterBehaviour caster, CharacterBehaviour target, ActionEffect effect, EffectType effectType)
    {
        // indexs[1] "true" means indexs[2] is a fraction of the base stat: 0.2 on a base attack of
        // 50 gives +10 and "+20.0% P.Atk"; otherwise indexs[2] is a flat amount. indexs[0] is the
        // number of turns.
        bool isPercentValue = effect.indexs[1].ToLower() == "true";
        float indexValue = float.Parse(effect.indexs[2], CultureInfo.InvariantCulture);

        int changeValue = 0;
        string changeDescription = string.Empty;

        if (isPercentValue)
        {
            int firstValue = 0;
            switch (effect.effect)
            {
                case ActionType.ChangeAttack:
                    firstValue = target.statusBasic.attack;
                    break;
                case ActionType.ChangePower:
                    firstValue = target.statusBasic.power;
                    break;
                case ActionType.ChangeDefensePhysical:
                    firstValue = target.statusBasic.defensePhysical;
                    break;
                case ActionType.ChangeDefenseMagical:
                    firstValue = target.statusBasic.defenseMagical;
                    break;
            }

            // Flooring rounds negatives away from zero: −0.15 × 50 = −7.5 becomes −8.
            changeValue = Mathf.FloorToInt(firstValue * indexValue);
            changeDescription += string.Format("{0}{1}% ", (indexValue >= 0 ? "+" : string.Empty), (indexValue * 100).ToString("n1"));
        }
        else
        {
            changeValue = (int)indexValue;
            changeDescription += string.Format("{0}{1} ", (changeValue >= 0 ? "+" : string.Empty), changeValue);
        }


        switch (effect.effect)
        {
            case ActionType.ChangeAttack:
                changeDescription += "P.Atk";
                break;
            case ActionType.ChangePower:
                changeDescription += "M.Atk";
                break;
            case ActionType.ChangeDefensePhysical:
                changeDescription += "P.Def";
                break;
            case ActionType.ChangeDefenseMagical:
                changeDescription += "M.Def";
                break;
            default:
                yield break;
        }

        TurnEffect changeEffect = new TurnEffect()
        {
            fx = null,
            origin = caster,
            turnCount = int.Parse(effect.indexs[0]),
            type = effect.effect,
            effectType = effectType,
            indexs = new List<string>() { target.userId, target.characterId.ToString(), changeValue.ToString(), changeDescription }
        };
        // The entry sits on the caster and counts down on the caster's turns, while
        // ChangeStatusBehaviour reaches the target through the stored ids.
        AddEffectForTurn(changeEffect, caster, target);
        yield return caster.StartCoroutine(ChangeStatusBehaviour(changeEffect, true));
    }

    private static void ReflectDamageTarget(CharacterBehaviour caster, CharacterBehaviour target, ActionEffect effect, EffectType effectType)
    {
        // Two linked entries: ReflectDamage on the caster carries the duration, and ReflectTarget
        // on the target makes TakeDamage reflect with ratio indexs[1]. When the first expires,
        // ReflectionOverBehaviour removes the second, which would otherwise last 10000 turns.
        TurnEffect turnEffect = new TurnEffect()
        {
            fx = null,
            origin = caster,
            turnCount = int.Parse(effect.indexs[0]),
            type = ActionType.ReflectDamage,
            effectType = effectType,
            indexs = new List<string>() { target.userId, target.characterId.ToString(), effect.indexs[1] }
        };
        TurnEffect reflectTarget = new TurnEffect()
        {
            fx = FxManager.Instance.SendFx(96).GetComponent<FxStatusEffect>(),
            origin = caster,
            turnCount = 10000,
            type = ActionType.ReflectTarget,
            effectType = effectType,
            indexs = new List<string>() { target.userId, target.characterId.ToString(), effect.indexs[1] }
        };

        AddEffectForTurn(turnEffect, caster, caster);
        AddEffectForTurn(reflectTarget, target, target);
    }

    private static void RootingTarget(CharacterBehaviour caster, CharacterBehaviour target, ActionEffect effect, EffectType effectType)
    {
        TurnEffect turnEffect = new TurnEffect()
        {
            fx = FxManager.Instance.SendFx(94).GetComponent<FxStatusEffect>(),
            origin = caster,
            turnCount = int.Parse(effect.indexs[0]) + 1,
            type = ActionType.Rooting,
            effectType = effectType,
            indexs = new List<string>() { target.userId, target.characterId.ToString() }
        };

        AddEffectForTurn(turnEffect, target, target);
        // The speed penalty is applied now and undone on expiry or cleanse.
        target.StartCoroutine(RootingBehaviour(turnEffect, true));
    }

    private static IEnumerator CleanStatusEffectTarget(CharacterBehaviour caster, CharacterBehaviour target)
    {
        // Cleanses backwards so removals keep the indexes valid. Kept: local spells, protections,
        // reflect durations, positive stat changes, and ReflectTarget when caster and target share
        // a user. Removed with an undo: invulnerability, rooting and stat changes of zero or
        // below. Other types such as stun and bleed are simply dropped, and sneak is revealed once
        // at the end.
        bool ignoreRemove = false;
        bool sneakRemoved = false;
        for (int i = target.effectForTurn.Count - 1; i >= 0; i--)
        {
            ignoreRemove = false;
            switch (target.effectForTurn[i].type)
            {
                case ActionType.Invulnerable:
                    target.invulnerableCount--;
                    break;
                case ActionType.Rooting:
                    target.StartCoroutine(RootingBehaviour(target.effectForTurn[i], false));
                    break;
                case ActionType.Sneak:
                    sneakRemoved = true;
                    break;
                case ActionType.SpellLocal:
                case ActionType.Protection:
                case ActionType.ReflectDamage:
                    ignoreRemove = true;
                    break;
                case ActionType.ChangeAttack:
                case ActionType.ChangePower:
                case ActionType.ChangeDefensePhysical:
                case ActionType.ChangeDefenseMagical:
                    if (int.Parse(target.effectForTurn[i].indexs[2]) > 0)
                    {
                        ignoreRemove = true;
                    }
                    else
                    {
                        yield return target.StartCoroutine(ChangeStatusBehaviour(target.effectForTurn[i], false));
                    }
                    break;
                case ActionType.ReflectTarget:
                    if (target.userId == caster.userId)
                    {
                        ignoreRemove = true;
                    }
                    break;
            }
            if (ignoreRemove)
            {
                continue;
            }
            RemoveEffectForTurn(target, i, ref target.effectForTurn);
        }
        if (sneakRemoved)
        {
            target.StartCoroutine(SneakBehaviour(target, false));
        }
    }

    //################################################################################/
    //Utilities
    //################################################################################/

    public static bool HasTurnEffect(CharacterBehaviour target, ActionType type)
    {
        foreach (TurnEffect turn in target.effectForTurn)
        {
            if (turn.type == type)
            {
                return true;
            }
        }
        return false;
    }
    public static List<TurnEffect> GetTurnEffect(CharacterBehaviour target, ActionType type)
    {
        List<TurnEffect> turns = new List<TurnEffect>();

        foreach (TurnEffect turn in target.effectForTurn)
        {
            if (type == turn.type)
            {
                turns.Add(turn);
            }
        }

        return turns;
    }

    private static void AddEffectForTurn(TurnEffect effect, CharacterBehaviour caster, CharacterBehaviour target)
    {
        // The visual is attached at the target's origin, but the entry goes to the list of the
        // second argument, which decides whose turns count it down.
        effect.SetFxLocal(new Vector3(0, 0, 0), target.transform);
        effect.SetFxState(true);
        caster.effectForTurn.Add(effect);
        GuiGameplayManager.Instance.UpdateCharacterQueue(false);
    }

    private static void RemoveEffectForTurn(CharacterBehaviour target, int index, ref List<TurnEffect> effects)
    {
        // Turns off the entry's visual before removing it and refreshes the queue display.
        effects[index].SetFxState(false);
        effects.RemoveAt(index);
        GuiGameplayManager.Instance.UpdateCharacterQueue(false);
    }

    private static void VerifyPassive(CharacterBehaviour target, ActionType action, List<HexagonTablePart> parts)
    {
        foreach (PassiveEffect effect in target.effectPassive)
        {
            // Passive actions run as actions that neither pass the turn nor clean the board;
            // several matches start in parallel.
            if (effect.calls.Contains(action))
            {
                print("SET ACTION PASSIVE");
                target.StartCoroutine(ActionBehaviour(target, effect.action, parts, false, true));
            }
        }
    }

    private static IEnumerator SoundBehaviour(ActionEffect effect)
    {
        // Waits indexs[2] seconds, then plays the sound with indexs[1] and indexs[0] as arguments.
        yield return new WaitForSeconds(float.Parse(effect.indexs[2], CultureInfo.InvariantCulture));
        SoundController.CallSound(int.Parse(effect.indexs[1]), int.Parse(effect.indexs[0]));
    }

    private static IEnumerator CameraShake(ActionEffect effect)
    {
        yield return new WaitForSeconds(float.Parse(effect.indexs[1], CultureInfo.InvariantCulture));
        // "1" selects the hard shake and any other value the soft one; indexs[1] is the delay.
        string shakeIntensive = effect.indexs[0] == "1" ? "ShakeCamHard" : "ShakeCamSoft";
        HexagonTableManager.Instance.gameCameraAnimator.SetTrigger(shakeIntensive);
    }

    private static IEnumerator CameraShakeTarget(CharacterBehaviour caster, ActionEffect effect, List<HexagonTablePart> parts)
    {
        string shakeIntensive = effect.indexs[0] == "1" ? "ShakeCamHard" : "ShakeCamSoft";
        float delayTime = float.Parse(effect.indexs[1], CultureInfo.InvariantCulture);

        // One shake per matching part, each after the delay, so matching parts give a chain of
        // shakes.
        foreach (HexagonTablePart part in parts)
        {
            yield return new WaitForSeconds(delayTime);
            if (CheckTarget(caster, effect.target, part))
            {
                HexagonTableManager.Instance.gameCameraAnimator.SetTrigger(shakeIntensive);
            }
        }
    }

    private static IEnumerator YieldRotine(YieldInstruction instruction)
    {
        // Wraps a yield instruction so that plain waits can sit in the same coroutine list as
        // other effects.
        yield return instruction;
    }

    private static Vector3 AdjustedBoardVector(Vector3 origin)
    {
        // Scales each axis by the board's diffSize.
        Vector3 adjust = HexagonTableManager.Instance.diffSize;
        return new Vector3(origin.x * adjust.x, origin.y * adjust.y, origin.z * adjust.z);
    }

    private static void SortTablePartDistance(ref List<HexagonTablePart> list, Vector3 referencePoint)
    {
        // Ascending distance from referencePoint; equal distances compare as 0.
        list.Sort((a, b) =>
        {
            float distanceA = (a.transform.position - referencePoint).magnitude;
            float distanceB = (b.transform.position - referencePoint).magnitude;

            if (distanceB > distanceA)
            {
                return -1;
            }
            if (distanceB < distanceA)
            {
                return 1;
            }
            return 0;
        });
    }

    //################################################################################/
    //Another Utilities
    //################################################################################/
    public void AnimRegister(int register)
    {
        // 0 releases the wait in HolderAnim, and 1 lowers the async count HolderAnim raised; any
        // other value does nothing.
        switch (register)
        {
            case 0:
                holderAnim = false;
                break;
            case 1:
                asyncBehaviour--;
                break;
        }
    }

    public void MagicRegister(int register)
    {
        // The argument is ignored; each call lowers the count by one.
        magicAnimCount--;
    }

    public static void SetCharacterDirection(CharacterBehaviour caster, Vector2 dir)
    {
        float angle = GetAngleForDirection(dir);
        caster.transform.rotation = Quaternion.Euler(0, angle, 0);
    }

    private static float GetAngleForDirection(Vector2 dir)
    {
        dir = dir.normalized;
        // Yaw in degrees from a ground-plane direction, atan2(−y, x) + 90: (0, 1) gives −90 + 90 =
        // 0 and (1, 0) gives 90.
        float z = Mathf.Atan2(-dir.y, dir.x) * Mathf.Rad2Deg;
        z += 90;
        return z;
    }

    private static Vector2 GetDirectionForPoint(Vector3 target, Vector3 point)
    {
        // Returns target minus point on x and z. With the character's position passed first, as
        // the callers here do, the vector points from the destination back to the character.
        return new Vector2(target.x - point.x, target.z - point.z);
    }

    private static bool CheckTarget(CharacterBehaviour caster, ActionTarget target, HexagonTablePart part)
    {
        // Null and All match any part, even an empty one. Empty matches only vacant parts; every
        // other filter needs an occupant, and Enemy, This, Ally and OtherAlly also reject dead
        // ones. This needs the same user and character id, and OtherAlly the same user with a
        // different id.
        if (target == ActionTarget.Null)
        {
            return true;
        }
        if (target == ActionTarget.All)
        {
            return true;
        }
        if (target != ActionTarget.Empty && part.content == null)
        {
            return false;
        }
        switch (target)
        {
            case ActionTarget.Empty:
                if (part.content == null) return true;
                break;
            case ActionTarget.AllCharacter:
                if (part.content != null) return true;
                break;
            case ActionTarget.Enemy:
                if (part.content.state == CharacterState.Dead) return false;
                if (part.content.userId == caster.userId) return false;
                return true;
            case ActionTarget.This:
                if (part.content.state == CharacterState.Dead) return false;
                if (part.content.userId == caster.userId &&
                    part.content.characterId == caster.characterId) return true;
                break;
            case ActionTarget.Ally:
                if (part.content.state == CharacterState.Dead) return false;
                if (part.content.userId == caster.userId) return true;
                break;
            case ActionTarget.OtherAlly:
                if (part.content.state == CharacterState.Dead) return false;
                if (part.content.userId == caster.userId &&
                    part.content.characterId != caster.characterId) return true;
                break;
        }
        return false;
    }

    private static bool CheckTargetInvulnerable(CharacterBehaviour target, EffectType type)
    {
        // Reports BLOCKED on the target's part when it holds any invulnerability count.
        if (target.HasInvulnerable)
        {
            GuiGameplayManager.Instance.SendValueEffect(target.tablePart, "BLOCKED", type, 0);
            return true;
        }
        return false;
    }

    private static List<HexagonTablePart> SortTargetList(CharacterBehaviour caster, List<HexagonTablePart> list, List<string> indexs)
    {
        // indexs[0] picks the ordering. A list of zero or one part comes back as a copy, except
        // with type 7, which draws with repetition.
        int type = int.Parse(indexs[0]);
        if (list.Count <= 1 && type != 7)
        {
            return new List<HexagonTablePart>(list);
        }

        List<HexagonTablePart> reference = new List<HexagonTablePart>();
        List<HexagonTablePart> searchList = null;
        switch (type)
        {
            // 0 - PRIMARY RANDOM (BASE LIST)
            // 1 - PRIMARY (BASE LIST)
            // 2 - SECUNDARY (TEST GROUP)
            // 3 - NEAREST
            // 4 - FARTHEST
            // 5 - SEQUENCE

            // RANDOM TARGET
            case 0:
                // Type 0 shuffles by drawing parts one at a time without repetition.
                searchList = new List<HexagonTablePart>(list);
                while (searchList.Count > 0)
                {
                    BattleManager.UpdateRandom();
                    int pick = Random.Range(0, searchList.Count);
                    reference.Add(searchList[pick]);
                    searchList.RemoveAt(pick);
                }
                break;
            // LEFT PART TARGET
            case 1:
                // Type 1 keeps only the first part, and type 2 below keeps all but the first.
                reference = new List<HexagonTablePart>() { list[0] };
                break;
            // TARGET NEXT TO LEFT (PARTS INDEX 1)
            case 2:
                reference = new List<HexagonTablePart>(list);
                reference.RemoveAt(0);
                break;

            // NEAREST
            // FARTHEST
            case 3:
            case 4:
                reference = new List<HexagonTablePart>(list);
                // Type 3 sorts by ascending and type 4 by descending distance from the caster.
                reference.Sort((a, b) =>
                {
                    float diffA = Vector3.Distance(a.transform.position, caster.transform.position);
                    float diffB = Vector3.Distance(b.transform.position, caster.transform.position);
                    if (type == 3)
                    {
                        if (diffB > diffA)
                        {
                            return -1;
                        }
                        if (diffB < diffA)
                        {
                            return 1;
                        }
                    }
                    if (type == 4)
                    {
                        return diffB.CompareTo(diffA);
                    }
                    return 0;
                });
                break;
            // SEQUENCE
            case 5:
                // Type 5 tries every ordering when MathUtil.GetPermut of the count is below 50 and
                // keeps the one with the least total turning, starting from the direction opposite
                // the character's forward vector; larger lists keep their order.
                if (MathUtil.GetPermut(list.Count) < 50)
                {
                    List<List<HexagonTablePart>> permutations = MathUtil.GetCombination(list, true);
                    List<float> angles = new List<float>();
                    float lessAngle = 9999999;
                    float startAngle = GetAngleForDirection(-caster.transform.forward);

                    foreach (List<HexagonTablePart> targetList in permutations)
                    {
                        angles = new List<float>();
                        foreach (HexagonTablePart target in targetList)
                        {
                            angles.Add(GetAngleForDirection(GetDirectionForPoint(caster.transform.position, target.transform.position)));
                        }

                        float currentAngle = 0;
                        // Signed DeltaAngle values are summed, so turns left and right can cancel
                        // out, and the lowest sum wins.
                        currentAngle += Mathf.DeltaAngle(startAngle, angles[0]);
                        for (int i = 0; (i < (angles.Count - 1)); i++)
                        {
                            if (angles[i] != angles[i + 1])
                            {
                                currentAngle += Mathf.DeltaAngle(angles[i], angles[i + 1]);
                            }
                        }

                        if (currentAngle < lessAngle)
                        {
                            reference = new List<HexagonTablePart>(targetList);
                            lessAngle = currentAngle;
                        }
                    }
                }
                else
                {
                    reference = new List<HexagonTablePart>(list);
                }
                break;
            case 6:
                // Type 6 reverses the list by inserting each part at the front.
                reference = new List<HexagonTablePart>();
                foreach (HexagonTablePart part in list)
                {
                    reference.Insert(0, part);
                }
                break;
            case 7:
                reference = new List<HexagonTablePart>();
                // Type 7 draws indexs[2] parts at random, and the same part can be picked more
                // than once.
                int indexRandon = int.Parse(indexs[2]);
                BattleManager.UpdateRandom();
                for (int instance = 0; instance < indexRandon; instance++)
                {
                    reference.Add(list[Random.Range(0, list.Count)]);
                }
                break;
            default:
                // Any other type returns the list unchanged as a copy.
                reference = new List<HexagonTablePart>(list);
                break;
        }

        return reference;
    }

    private static int GetPermut(int v)
    {
        // Multiplies v by each smaller number down to 2, so 4 gives 4 × 3 × 2 = 24; 0 and 1 return
        // themselves, and int overflow begins at 13.
        int target = v;
        v--;
        while (v > 1)
        {
            target *= v;
            v--;
        }

        return target;
    }
}
