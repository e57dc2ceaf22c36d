/*
 * Serializable team choice: the character ids placed in the player's slots.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PlayerPreferences
{
    public List<int> selectCharacters;
}
