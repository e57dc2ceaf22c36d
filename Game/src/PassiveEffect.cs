/*
 * Serializable passive skill of a hero in battle: the action runs after any of its own effects of
 * a type listed in calls (Null: at the start of its turn).
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PassiveEffect
{
    public List<ActionType> calls = new List<ActionType>();
    public CharacterActions action = new CharacterActions();
}
