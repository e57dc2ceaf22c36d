/*
 * Hero class, named by the CLASS_TYPE column of the CHARACTERS table.
 */
public enum ClassType
{
    Warrior,
    Archer,
    Mage,
    Healer,
    Rogue,
}
