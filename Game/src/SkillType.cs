/*
 * Skill kind: Active skills become action buttons, any other kind a passive effect.
 */
public enum SkillType
{
    Active,
    Passive,
}
