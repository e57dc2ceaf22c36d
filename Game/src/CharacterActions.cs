/*
 * Serializable action description with its icon, name, pass-turn flag, config, effects and
 * turn-breaking action types. The copy constructor gives the copy its own lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CharacterActions
{
    public int iconId = 0;
    public string name = string.Empty;
    public bool passTurn = false;
    public CharacterActionsConfig config = new CharacterActionsConfig ();
    public List<ActionEffect> effects = new List<ActionEffect> ();
    public List<ActionType> breakTurnEffect = new List<ActionType> ();

    public CharacterActions () { }

    public CharacterActions (CharacterActions action)
    {
        iconId = action.iconId;
        name = action.name;
        passTurn = action.passTurn;
        config = action.config;
        // Both lists are rebuilt as new List instances, so adding or removing entries on the copy
        // leaves the source's lists unchanged; config is assigned as-is.
        effects = new List<ActionEffect> (action.effects);
        breakTurnEffect = new List<ActionType> (action.breakTurnEffect);
    }
}
