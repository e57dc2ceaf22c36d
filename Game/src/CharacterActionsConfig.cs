/*
 * Serializable settings of one battle action: its area, damage kind, charge and use counts.
 * turnCount counts turns since the last use; the action is ready once it reaches chargeTurn.
 * maxUsed -1 means no use limit. skillEffectType 1 marks a helpful action.
 */
using UnityEngine;

[System.Serializable]
public class CharacterActionsConfig
{
    public int startTurn;
    public int chargeTurn;
    public int turnCount;
    public int maxUsed = -1;
    public int usedCount;

    public AreaType searchMode;
    public int range;
    public int lenght;
    public bool hasCenter;
    public bool canJumpPart;
    public EffectType effectType;
    public int skillEffectType;
}
