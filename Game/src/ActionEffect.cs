/*
 * Serializable effect of an action: what it does, on which cells, and its values as text, read
 * per effect type by CharacterBehaviour.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ActionEffect
{
    public bool isAsync;
    public ActionTarget target;
    public ActionType effect;
    public List<string> indexs = new List<string>();
}
