/*
 * Serializable link from a hero to one of its skills by skill id.
 */
using UnityEngine;

[System.Serializable]
public class CharacterSkill
{
    public int skillId;
}
