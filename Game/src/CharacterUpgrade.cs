/*
 * Serializable upgrade step of a hero: the stats at that step and the gold and cards paid to reach
 * it.
 */
using UnityEngine;

[System.Serializable]
public class CharacterUpgrade
{
    public CharacterStatus status;
    public int goldCost;
    public int cardCost;

    /// <summary>
    /// Step 0 to 9 between the min and max stats. Each stat steps linearly, rounded down:
    /// min + (max - min) * step / 9, so step 0 is min and step 9 is max. Reaching a step costs
    /// that step's salary times the step in gold and two cards per step, so step 0 is free.
    /// </summary>
    public static CharacterUpgrade GetUpgradePermutation(CharacterStatus min, CharacterStatus max, int step)
    {
        CharacterStatus s = new CharacterStatus()
        {
            power = Step(min.power, max.power, step),
            agility = Step(min.agility, max.agility, step),
            health = Step(min.health, max.health, step),
            speed = Step(min.speed, max.speed, step),
            attack = Step(min.attack, max.attack, step),
            defensePhysical = Step(min.defensePhysical, max.defensePhysical, step),
            defenseMagical = Step(min.defenseMagical, max.defenseMagical, step),
            salary = Step(min.salary, max.salary, step),
        };

        return new CharacterUpgrade()
        {
            status = s,
            goldCost = s.salary * step,
            cardCost = 2 * step,
        };
    }

    static int Step(int min, int max, int step)
    {
        return min + (max - min) * step / 9;
    }
}
