/*
 * Serializable skill from the SKILLS table, as JsonReader parses it.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Skills
{
    /// <summary>
    /// Also keys the skill's icon: GameScenes.BuildBoot adds a SkillViewPackage with this id and a
    /// sprite named Skill plus the id.
    /// </summary>
    public int id;
    public string name;
    public SkillType type;
    public string characterTarget;

    public int startTurn;
    public int chargeTurn;
    public int maxUsedCount;

    public AreaType searchMode;
    public bool canJumpPart;
    public bool hasCenter;
    public int range;
    public int lenght;
    public EffectType effectType;

    /// <summary>
    /// Starts empty, so a skill without effects gives an empty list; GameScenes.BuildFx reads the
    /// first index of each effect here.
    /// </summary>
    public List<ActionEffect> effects = new List<ActionEffect>();
    public List<ActionType> breakTurnEffect = new List<ActionType>();
    public string description;
}
