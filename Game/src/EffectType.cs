/*
 * Damage kind of a skill. Physical must stay 0: GameDataUtils tests (int)effectType == 0.
 */
public enum EffectType
{
    Physical = 0,
    Magical = 1,
    Damage = 2,
}
