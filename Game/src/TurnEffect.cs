/*
 * Serializable record of a turn-based effect: its source character, action and effect types, turn
 * count, string parameters and optional fx.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TurnEffect
{
    public FxStatusEffect fx = null;
    public CharacterBehaviour origin;
    public ActionType type;
    public EffectType effectType;
    public int turnCount;
    public List<string> indexs;

    public void SetFxState(bool state)
    {
        if (fx == null)
            return;

        fx.SetState(state);
    }

    public void SetFxLocal(Vector3 position, Transform pivot)
    {
        if (fx == null)
            return;

        // Reparenting happens first, so localPosition is measured from the new pivot.
        fx.transform.parent = pivot;
        fx.transform.localPosition = position;
    }
}
