/*
 * The game-data settings asset, loaded as Resources.Load<GameData>("GameData"): rank settings and
 * the start chest come from that asset, the heroes and skills from the balancing tables that
 * JsonReader reads into it. SetCharacterSkillsLink gives each hero the skills whose LIMITED_TO
 * cell (characterTarget) lists its id.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameData : ScriptableObject
{
    public RankData rank = new RankData();
    public List<Character> characters = new List<Character>();
    public List<Skills> skills = new List<Skills>();
    public Chest startChest = new Chest();

    /// <summary>
    /// Links skills to heroes: characterTarget is a comma list of hero ids ("1" or "1, 4"), and
    /// each listed hero gets the skill, in skill-table order. An empty cell links no hero, as for
    /// the shared basic actions such as skill 27.
    /// </summary>
    public void SetCharacterSkillsLink()
    {
        foreach (Character c in characters)
        {
            c.skills = new List<CharacterSkill>();
        }

        foreach (Skills s in skills)
        {
            if (string.IsNullOrEmpty(s.characterTarget))
            {
                continue;
            }

            foreach (string target in s.characterTarget.Split(','))
            {
                int id;
                if (!int.TryParse(target.Replace(" ", string.Empty), out id))
                {
                    continue;
                }

                foreach (Character c in characters)
                {
                    if (c.id == id)
                    {
                        c.skills.Add(new CharacterSkill() { skillId = s.id });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the hero with this id, or a blank hero with id -1 when there is none.
    /// </summary>
    public Character GetCharacter(int id)
    {
        foreach (Character c in characters)
        {
            if (c.id == id)
            {
                return c;
            }
        }

        return new Character()
        {
            id = -1,
            name = string.Empty,
            lore = string.Empty,
            skills = new List<CharacterSkill>(),
            upgrades = new List<CharacterUpgrade>(),
        };
    }

    /// <summary>
    /// Returns the skill with this id, or null.
    /// </summary>
    public Skills GetSkill(int id)
    {
        foreach (Skills s in skills)
        {
            if (s.id == id)
            {
                return s;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first skill with this name, or null.
    /// </summary>
    public Skills GetSkill(string name)
    {
        foreach (Skills s in skills)
        {
            if (s.name == name)
            {
                return s;
            }
        }

        return null;
    }
}
