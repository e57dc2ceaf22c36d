/*
 * Pairs a list of table-part targets with a list of action effects.
 */
using System.Collections.Generic;

public class ActionPackage
{
    public List<HexagonTablePart> targets;
    public List<ActionEffect> effects;
}
