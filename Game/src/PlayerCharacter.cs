/*
 * Serializable owned-hero record: game data id, spare cards, level and skill lists.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PlayerCharacter
{
    public int characterId;
    public int cardsCount;
    public int level;

    public List<PlayerSkillInfo> skillDate;
    public List<int> enablesSkills;
}
