/*
 * Serializable settings holding an origin part, a destination part, an origin position and two
 * flags.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class ActionBehaviourConfig
{
    public HexagonTablePart originPart = null;
    public HexagonTablePart toPart = null;
    public Vector3 origin = new Vector3();
    public bool resetAnim = false;
    public bool breakAction = false;
}
