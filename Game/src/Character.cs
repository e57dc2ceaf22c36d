/*
 * Serializable hero from the CHARACTERS table: its linked skills and ten upgrade steps, where
 * upgrades[level - 1] holds the stats of a hero at that level and upgrades[level] the cost of the
 * next one.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Character
{
    public int id;
    public string name;
    public string lore;
    public ClassType profile;

    public List<CharacterSkill> skills = new List<CharacterSkill>();
    public List<CharacterUpgrade> upgrades = new List<CharacterUpgrade>();
}
