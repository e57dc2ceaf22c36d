/*
 * Damage kind of a skill.
 */
public enum EffectType
{
    Physical = 0,
    Magical = 1,
    Damage = 2,
}
