/*
 * Serializable hero stats. A struct, so that status = statusBasic copies: combat changes status
 * while statusBasic stays the base.
 */
using UnityEngine;

[System.Serializable]
public struct CharacterStatus
{
    public int power;
    public int agility;
    public int health;
    public int speed;
    public int attack;
    public int defensePhysical;
    public int defenseMagical;
    public int salary;
}
