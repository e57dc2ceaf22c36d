/*
 * Plays one unit's turn on a coroutine run by the current BattleManager. SetBehaviour records the
 * unit and starts the loop unless a decision is already running. After a thinking time the loop
 * tries a charged skill, then a basic attack on a neighbour, then a walk toward the nearest enemy,
 * and passes the turn when none of these applies. When a walk and a skill may share a turn, it
 * waits for the walk to end and decides again. Every choice goes out through Send as a network
 * action message.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Plays a unit's turn for the AI opponent and for auto battle. The choice is sent as a board click would send it.
public static class AiBehaviour
{
    private static BattleManager deciding; //The battle in which an AI turn is being decided

    //An AI turn is being decided; a battle left while deciding leaves no stale flag
    public static bool lastAIBehaviour
    {
        get { return deciding != null && deciding == BattleManager.Instance; }
        set { deciding = value ? BattleManager.Instance : null; }
    }

    public static float aiSimulateTime = 1f; //Thinking time of the AI opponent
    public static float aiAutoBattleTime = 0.5f; //Thinking time for the local player's units in auto battle

    private static CharacterBehaviour unit; //The unit the AI plays

    public static void SetBehaviour(CharacterBehaviour character)
    {
        // With no battle there is nothing to run the coroutine on, and the unit is not recorded.
        if (BattleManager.Instance == null)
        {
            return;
        }
        unit = character;
        if (lastAIBehaviour)
        {
            return; //The running decision takes the new unit
        }
        lastAIBehaviour = true;
        BattleManager.Instance.StartCoroutine(Behaviour());
    }

    private static IEnumerator Behaviour()
    {
        while (true)
        {
            CharacterBehaviour character = unit;
            // A unit of the local user thinks for aiAutoBattleTime and any other unit for
            // aiSimulateTime, which are 0.5 s and 1 s by default.
            yield return new WaitForSeconds(character.userId == GameManager.user.id ? aiAutoBattleTime : aiSimulateTime);

            // The unit was replaced during the wait, so the loop goes round again and waits the
            // full time for the new unit.
            if (character != unit)
            {
                continue;
            }
            if (!IsPlaying(character))
            {
                break;
            }

            HexagonTablePart start = character.tablePart;
            // A skill or an attack ends the decision, and both are sent with passTurn true.
            if (SendSkill(character) || SendAttack(character))
            {
                break;
            }
            HexagonTablePart walkTo = GetWalkPart(character);
            if (walkTo == null)
            {
                SendPassTurn(character);
                break;
            }
            SendWalk(character, walkTo);
            // Without canWalkAndSkill the walk was sent with passTurn true, so the turn is over.
            if (!CharacterBehaviour.canWalkAndSkill)
            {
                break;
            }

            //The walk keeps the turn: wait for the unit to end its walk and choose again
            float timeOut = Time.time + 10f;
            // Waits until the unit has left its start cell, stands on a cell and has no running
            // async behaviour, and gives up when the turn ends or after 10 seconds. The next round
            // finds walked set, so it can only use a skill, attack or pass.
            while ((character.tablePart == start || character.tablePart == null || character.asyncBehaviour > 0) && IsPlaying(character) && Time.time < timeOut)
            {
                yield return null;
            }
        }
        lastAIBehaviour = false;
    }

    private static bool IsPlaying(CharacterBehaviour character)
    {
        BattleManager battle = BattleManager.Instance;
        if (battle == null || battle.battleState != BattleState.OnBattle || character == null || character.state != CharacterState.Behaviour)
        {
            return false;
        }
        // The local user's own units are played only in auto battle or spectate mode.
        if (character.userId == GameManager.user.id && !GameManager.Instance.autoBattle && !GameManager.Instance.spectateMode)
        {
            return false;
        }
        return battle.GetCurrentCharacter() == character;
    }

    //A charged skill with a target in its area, on the cell whose effect area reaches the most targets
    private static bool SendSkill(CharacterBehaviour character)
    {
        HexagonTableManager table = HexagonTableManager.Instance;
        foreach (CharacterActions action in character.actions)
        {
            CharacterActionsConfig config = action.config;
            // An action is skipped when its use limit is reached (maxUsed -1 never limits) or when
            // turnCount has not yet reached chargeTurn.
            if ((config.maxUsed >= 0 && config.usedCount >= config.maxUsed) || config.turnCount < config.chargeTurn)
            {
                continue;
            }

            List<HexagonTablePart> area;
            if (config.searchMode == AreaType.Star || config.searchMode == AreaType.StarLine)
            {
                area = table.GetStarParts(character.tablePart, config.range, config.canJumpPart, config.hasCenter, false);
            }
            else
            {
                area = table.GetPartsForRange(character.tablePart, config.range, config.canJumpPart, config.hasCenter, true);
            }

            // Only a strictly higher score replaces best, and bestScore starts at 0. A cell
            // therefore needs at least one wanted unit in its effect area, and ties keep the first
            // cell: with scores 2, 3, 3 the second cell wins.
            List<HexagonTablePart> best = null;
            int bestScore = 0;
            foreach (HexagonTablePart part in table.FilterListForTargets(area, action, character))
            {
                if (part.content == null || !IsWanted(character, part.content, config.skillEffectType))
                {
                    continue;
                }
                List<HexagonTablePart> effectParts = table.GetLenghtSkill(character, action, part);
                int score = 0;
                foreach (HexagonTablePart p in effectParts)
                {
                    if (p != null && p.content != null && IsWanted(character, p.content, config.skillEffectType))
                    {
                        score++;
                    }
                }
                if (score > bestScore)
                {
                    best = effectParts;
                    bestScore = score;
                }
            }

            // The first action in list order that finds a cell is used, not the best across all
            // actions. Its charge restarts and the use is counted.
            if (best != null)
            {
                config.turnCount = 0;
                config.usedCount++;
                Send(new CharacterActionMessage(character, best, action, true, false, 2));
                return true;
            }
        }
        return false;
    }

    //Harmful skills want enemies, friendly ones allies
    private static bool IsWanted(CharacterBehaviour character, CharacterBehaviour target, int skillEffectType)
    {
        if (target.state == CharacterState.Dead)
        {
            return false;
        }
        // skillEffectType 1 wants any living unit of the caster's user, the caster included. Any
        // other value wants enemies, and IsEnemy excludes sneaking units.
        return skillEffectType == 1 ? target.userId == character.userId : IsEnemy(character, target);
    }

    private static bool IsEnemy(CharacterBehaviour character, CharacterBehaviour target)
    {
        return target != null && target.userId != character.userId && target.state != CharacterState.Dead && target.contentType != TableContentType.Sneak;
    }

    //A basic attack on a neighbouring enemy (walk and attack without moving)
    private static bool SendAttack(CharacterBehaviour character)
    {
        HexagonTablePart target = null;
        foreach (HexagonTablePart part in character.tablePart.sideParts)
        {
            // Empty side cells fail IsEnemy. Among enemies the lowest health wins, and ties keep
            // the first one found.
            if (IsEnemy(character, part.content) && (target == null || part.content.status.health < target.content.status.health))
            {
                target = part;
            }
        }
        if (target == null)
        {
            return false;
        }
        Send(new CharacterActionMessage(character, new List<HexagonTablePart>() { character.tablePart, target }, character.basicActions[2], true, false, 1));
        return true;
    }

    //The walkable cell closest to the nearest enemy, if it gets closer than now
    private static HexagonTablePart GetWalkPart(CharacterBehaviour character)
    {
        // Allows one walk per turn, because SendWalk sets walked only when a walk and a skill may
        // share the turn.
        if (character.walked)
        {
            return null;
        }
        CharacterActionsConfig walk = character.basicActions[0].config;
        List<HexagonTablePart> area = HexagonTableManager.Instance.GetPartsForRange(character.tablePart, walk.range, walk.canJumpPart, walk.hasCenter, true);
        area.Remove(character.tablePart);

        HexagonTablePart best = null;
        // Starting from the current distance means only a strictly closer empty cell is chosen:
        // from 5, cells at 4 and then 3 pick the 3. With no enemy left every distance is
        // float.MaxValue, and the null result leads to a pass.
        float bestDistance = EnemyDistance(character, character.tablePart);
        foreach (HexagonTablePart part in area)
        {
            float distance = EnemyDistance(character, part);
            if (part.content == null && distance < bestDistance)
            {
                best = part;
                bestDistance = distance;
            }
        }
        return best;
    }

    private static float EnemyDistance(CharacterBehaviour character, HexagonTablePart part)
    {
        float min = float.MaxValue;
        foreach (CharacterBehaviour other in BattleManager.Instance.characterQueue)
        {
            if (IsEnemy(character, other) && other.tablePart != null)
            {
                min = Mathf.Min(min, Vector3.Distance(part.transform.position, other.tablePart.transform.position));
            }
        }
        return min;
    }

    private static void SendWalk(CharacterBehaviour character, HexagonTablePart part)
    {
        // walked is set before sending, so GetWalkPart returns null in the next round of the loop.
        if (CharacterBehaviour.canWalkAndSkill)
        {
            character.walked = true;
        }
        Send(new CharacterActionMessage(character, new List<HexagonTablePart>() { part }, character.basicActions[0], !CharacterBehaviour.canWalkAndSkill, false, 0));
    }

    //The pass-turn skill (basicActions[3]) on the unit's own cell
    private static void SendPassTurn(CharacterBehaviour character)
    {
        if (character.basicActions.Count < 4)
        {
            LogManager.PrintLog("AI: NO PASS TURN ACTION", false);
            return;
        }
        CharacterActions pass = character.basicActions[3];
        List<HexagonTablePart> parts = HexagonTableManager.Instance.GetLenghtSkill(character, pass, character.tablePart);
        // An empty effect area falls back to the unit's own cell, so the message names at least
        // one cell.
        if (parts.Count == 0)
        {
            parts.Add(character.tablePart);
        }
        pass.config.turnCount = 0;
        pass.config.usedCount++;
        Send(new CharacterActionMessage(character, parts, pass, true, false, 2));
    }

    private static void Send(CharacterActionMessage message)
    {
        GuiGameplayManager.Instance.CleanActions();
        HexagonTableManager.Instance.CleanTableBehaviour();
        NetworkingClientMessageController.Instance.SendNetworkingPlayerAction(message);
    }
}
