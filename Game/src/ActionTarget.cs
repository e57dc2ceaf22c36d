/*
 * Which board cells an action effect applies to, seen from the caster.
 */
public enum ActionTarget
{
    Null,
    All,
    Empty,
    AllCharacter,
    Enemy,
    This,
    Ally,
    OtherAlly,
}
