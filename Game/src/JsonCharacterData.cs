/*
 * One CHARACTERS row as JsonUtility reads it; stat cells have the form min [max].
 */
using UnityEngine;

[System.Serializable]
public class JsonCharacterData
{
    public string ID;
    public string CLASS_TYPE;
    public string CHARACTER;
    public string LORE;
    public string POWER;
    public string AGILITY;
    public string HEALTH;
    public string SPEED;
    public string ATTACK;
    public string DEFENSE_P;
    public string DEFENSE_M;
    public string SALARY;
}
