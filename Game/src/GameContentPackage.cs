/*
 * The view content of the game (GameManager.content): a package per hero and per skill, found by
 * id, and the prefabs the battle spawns by index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GameContentPackage
{
    public List<CharacterViewPackage> characters = new List<CharacterViewPackage>();
    public List<SkillViewPackage> skills = new List<SkillViewPackage>();
    /// <summary>
    /// Shared prefabs; CharacterBehaviour spawns element 9 over a sneaking unit.
    /// </summary>
    public List<GameObject> contents = new List<GameObject>();

    /// <summary>
    /// Null when no package has the id.
    /// </summary>
    public CharacterViewPackage GetCharacterPackage(int id)
    {
        return characters.Find(p => p.id == id);
    }

    /// <summary>
    /// The basic actions use id 0, the skills their skill id. Null when no package has the id.
    /// </summary>
    public SkillViewPackage GetSkillPackage(int id)
    {
        return skills.Find(p => p.id == id);
    }
}
