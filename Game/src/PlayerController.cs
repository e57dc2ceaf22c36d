/*
 * Builds a player's battle characters from their saved selection and game data, then places them
 * on the board. SetPlayerController instantiates one CharacterBehaviour per selected character id
 * and fills its stats from the upgrade for its level. It turns each enabled skill into an action
 * through GetActionFromSkill: active skills become usable actions, and the rest become passive
 * effects keyed by the action types that call them. GetBasicActions adds Walk, AttackBasic,
 * WalkAttack and skill 27 to each character. SetCharactersPosition runs last, after the list is
 * complete, and pairs characters with startTablesParts by index.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Set by SetPlayerController; SetCharactersPosition compares its id with player one's to
    /// choose which way the characters face.
    /// </summary>
    public Player user = null;

    public List<CharacterBehaviour> characters = new List<CharacterBehaviour> ();
    /// <summary>
    /// Character i is placed on part i, so the order of this list sets the starting layout.
    /// </summary>
    public List<HexagonTablePart> startTablesParts = new List<HexagonTablePart> ();

    public void SetPlayerController (Player p)
    {
        user = p;
        // Starts a fresh list, so characters are appended in the order of
        // p.preferences.selectCharacters.
        characters = new List<CharacterBehaviour> ();

        foreach (int id in p.preferences.selectCharacters)
        {
            Character c = GameManager.Instance.data.GetCharacter (id);
            CharacterViewPackage pck = GameManager.Instance.content.GetCharacterPackage (c.id);

            PlayerCharacter playerCharacter = p.GetCharacter (id);

            // The model is instantiated as a child of this controller's transform.
            CharacterBehaviour behaviour = Instantiate (pck.model, transform);
            behaviour.anim.RegisterAction = new AnimRegister (behaviour.AnimRegister);
            // Level is 1-based: level 1 reads upgrades[0] and level 3 reads upgrades[2]; a level
            // of 0, or one above the upgrade count, throws.
            behaviour.statusBasic = c.upgrades[playerCharacter.level - 1].status;
            behaviour.status = behaviour.statusBasic;
            behaviour.level = playerCharacter.level;
            behaviour.characterId = id;
            behaviour.userId = user.id;

            behaviour.asyncBehaviour = 0;
            // Each new character starts in the Waiting state with asyncBehaviour cleared.
            CharacterBehaviour.SetState (behaviour, CharacterState.Waiting);

            foreach (int skillId in playerCharacter.enablesSkills)
            {
                Skills skill = GameManager.Instance.data.GetSkill (skillId);
                CharacterActions ac = GetActionFromSkill (skill);

                // Only Active skills become selectable actions; every other skill type is handled
                // as passive.
                if (skill.type == SkillType.Active)
                {
                    behaviour.actions.Add (ac);
                }
                else
                {
                    PassiveEffect effect = new PassiveEffect ();
                    effect.calls = new List<ActionType> ();
                    effect.action = new CharacterActions ();

                    // Walks backwards so RemoveAt(i) only shifts entries already visited.
                    // ac.effects is the copy made by GetActionFromSkill, so removing entries
                    // leaves the skill data untouched.
                    for (int i = ac.effects.Count - 1; i >= 0; i--)
                    {
                        if (ac.effects[i].effect != ActionType.PassiveRegister)
                            continue;

                        // The first index holds '&'-separated ActionType names: "Walk &
                        // AttackBasic" splits into "Walk " and " AttackBasic", which become Walk
                        // and AttackBasic once spaces are removed. Enum.Parse is case-sensitive
                        // and throws on a name that is not an ActionType member.
                        foreach (string input in ac.effects[i].indexs[0].Split ('&'))
                        {
                            string field = input.Replace (" ", string.Empty).Replace ("&", string.Empty);
                            effect.calls.Add ((ActionType) System.Enum.Parse (typeof (ActionType), field));
                        }

                        // The registration entry is dropped, so the passive action keeps only the
                        // effects that run when it is called.
                        ac.effects.RemoveAt (i);
                    }

                    effect.action = ac;
                    behaviour.effectPassive.Add (effect);
                }
            }

            // This must come after statusBasic is set, because the Walk action takes its range
            // from statusBasic.speed.
            foreach (CharacterActions basic in GetBasicActions (behaviour))
            {
                behaviour.basicActions.Add (basic);
            }

            characters.Add (behaviour);
        }

        // Placement happens once, after all selected characters exist.
        SetCharactersPosition ();
    }

    /// <summary>
    /// Builds the four actions every character gets, in this order: Walk, AttackBasic, WalkAttack,
    /// then the action converted from skill 27. character.characterId and statusBasic must already
    /// be set, because they select the view package and the walk range. Each of the three literal
    /// actions lists Sneak in breakTurnEffect.
    /// </summary>
    public static List<CharacterActions> GetBasicActions (CharacterBehaviour character)
    {
        CharacterViewPackage pck = GameManager.Instance.content.GetCharacterPackage (character.characterId);
        List<CharacterActions> basics = new List<CharacterActions> ();

        // Walk: circle search with hasCenter set and range equal to the character's base speed;
        // its single Walk effect targets Empty.
        basics.Add (new CharacterActions
        {
            iconId = 0,
                name = "Walk",
                config = new CharacterActionsConfig
                {
                    hasCenter = true,
                    searchMode = AreaType.Circle,
                    lenght = 0,
                    range = character.statusBasic.speed,
                    canJumpPart = false,
                    effectType = EffectType.Physical
                },
                effects = new List<ActionEffect>
                {
                    new ActionEffect
                    {
                        effect = ActionType.Walk,
                        target = ActionTarget.Empty,
                        indexs = new List<string>
                        {
                            "2",
                            "Walk",
                            "0"
                        }
                    }
                },
                breakTurnEffect = new List<ActionType>
                {
                    ActionType.Sneak
                }
        });

        // AttackBasic: range-1 circle without centre. It holds the Attack-Meele animation on the
        // character, spawns the view package's basic-attack fx on the enemy, then applies
        // AttackBasic.
        basics.Add (new CharacterActions
        {
            iconId = 0,
                name = "AttackBasic",
                config = new CharacterActionsConfig
                {
                    hasCenter = false,
                    searchMode = AreaType.Circle,
                    lenght = 0,
                    range = 1,
                    canJumpPart = true,
                    effectType = EffectType.Physical
                },
                effects = new List<ActionEffect>
                {
                    new ActionEffect
                    {
                        effect = ActionType.HoldAnim,
                        target = ActionTarget.This,
                        indexs = new List<string>
                        {
                            "Attack-Meele"
                        }
                    },
                    new ActionEffect
                    {
                        effect = ActionType.SpellStaticToTarget,
                        target = ActionTarget.Enemy,
                        indexs = new List<string>
                        {
                            pck.fxBasicAttackId.ToString (),
                            character.basicAttackRotateFx.ToString(),
                            "1"
                        }
                    },
                    new ActionEffect
                    {
                        effect = ActionType.AttackBasic,
                        target = ActionTarget.Enemy,
                        indexs = new List<string>
                        {
                            "1.0",
                            "false",
                        }
                    }
                },
                breakTurnEffect = new List<ActionType>
                {
                    ActionType.Sneak
                }
        });

        // WalkAttack uses the same range-1 area and fx as AttackBasic. It starts with a Walk
        // effect and uses the ToTarget variants of the hold animation and attack.
        basics.Add (new CharacterActions
        {
            iconId = 0,
                name = "WalkAttack",
                config = new CharacterActionsConfig
                {
                    hasCenter = false,
                    searchMode = AreaType.Circle,
                    lenght = 0,
                    range = 1,
                    canJumpPart = true,
                    effectType = EffectType.Physical
                },
                effects = new List<ActionEffect>
                {
                    new ActionEffect
                    {
                        effect = ActionType.Walk,
                        target = ActionTarget.Empty,
                        indexs = new List<string>
                        {
                            "2",
                            "Walk",
                            "0"
                        }
                    },
                    new ActionEffect
                    {
                        effect = ActionType.HoldAnimToTarget,
                        target = ActionTarget.This,
                        indexs = new List<string>
                        {
                            "Attack-Meele",
                            "1"
                        }
                    },
                    new ActionEffect
                    {
                        effect = ActionType.SpellStaticToTarget,
                        target = ActionTarget.Enemy,
                        indexs = new List<string>
                        {
                            pck.fxBasicAttackId.ToString (),
                            character.basicAttackRotateFx.ToString(),
                            "1"
                        }
                    },
                    new ActionEffect
                    {
                        effect = ActionType.AttackToTarget,
                        target = ActionTarget.Enemy,
                        indexs = new List<string>
                        {
                            "1.0",
                            "false",
                            "1"
                        }
                    }
                },
                breakTurnEffect = new List<ActionType>
                {
                    ActionType.Sneak
                }
        });

        // Skill 27 is read from game data and converted like any other skill.
        basics.Add (GetActionFromSkill (GameManager.Instance.data.GetSkill (27)));

        return basics;
    }

    /// <summary>
    /// Converts skill data into a new CharacterActions. Config fields are copied, usedCount starts
    /// at 0, and turnCount is chargeTurn minus startTurn, so chargeTurn 3 with startTurn 1 gives 2.
    /// The effect lists are new List copies, so callers may add or remove entries without changing
    /// the skill.
    /// </summary>
    public static CharacterActions GetActionFromSkill (Skills s)
    {
        CharacterActions newAction = new CharacterActions
        {
            iconId = s.id,
            name = s.name,
            config = new CharacterActionsConfig
            {
                startTurn = s.startTurn,
                chargeTurn = s.chargeTurn,
                maxUsed = s.maxUsedCount,
                searchMode = s.searchMode,
                range = s.range,
                lenght = s.lenght,
                hasCenter = s.hasCenter,
                canJumpPart = s.canJumpPart,
                effectType = s.effectType,
                turnCount = s.chargeTurn - s.startTurn,
                usedCount = 0
            },
            effects = new List<ActionEffect> (s.effects),
            breakTurnEffect = new List<ActionType> (s.breakTurnEffect)
        };

        // skillEffectType ends as 1 if any effect matches the cases below, and 0 otherwise; the
        // loop stops once it reaches 1.
        int effectType = 0;

        foreach (ActionEffect ac in s.effects)
        {
            if (effectType == 1)
                break;

            switch (ac.effect)
            {
                // These six types set 1 regardless of their parameters.
                case ActionType.Sneak:
                case ActionType.Invulnerable:
                case ActionType.Protection:
                case ActionType.ReflectDamage:
                case ActionType.HealPercent:
                case ActionType.HealPower:
                    effectType = 1;
                    break;

                case ActionType.ChangeAttack:
                case ActionType.ChangePower:
                case ActionType.ChangeDefensePhysical:
                case ActionType.ChangeDefenseMagical:
                    {
                        // Stat changes set 1 only when indexs[2] is above zero: "0.5" gives 1,
                        // while "0" or "-0.5" leaves 0. The invariant culture makes '.' the
                        // decimal separator in any locale; fewer than three indexs, or a
                        // non-numeric value, throws.
                        if (float.Parse (ac.indexs[2], CultureInfo.InvariantCulture) > 0)
                            effectType = 1;
                    }
                    break;

                default:
                    break;
            }
        }
        newAction.config.skillEffectType = effectType;
        return newAction;
    }

    public void SetCharactersPosition ()
    {
        // Characters are turned 180 degrees around Y when this controller's user is playerOne, and
        // 0 otherwise.
        float rotation = user.id == BattleManager.Instance.playerOne.user.id ? 180 : 0;

        // Stops at the shorter of the two lists, so characters beyond the available start parts
        // are not placed.
        for (int i = 0; i < characters.Count && i < startTablesParts.Count; i++)
        {
            // SetTablePart runs as a coroutine on this controller, so placement may continue after
            // this method returns.
            StartCoroutine (CharacterBehaviour.SetTablePart (characters[i], startTablesParts[i], false, true));
            characters[i].transform.rotation = Quaternion.Euler (0, rotation, 0);
        }
    }
}
