/*
 * One SKILLS row as JsonUtility reads it; JsonReader documents each cell's form.
 */
using UnityEngine;

[System.Serializable]
public class JsonSkillData
{
    public string ID;
    public string TYPE;
    public string NAME;
    public string LIMITED_TO;
    public string START_TURN;
    public string CHARGE_TURN;
    public string MAX_USED;
    public string SEARCH_MODE;
    public string RANGE;
    public string LENGHT;
    public string EFFECT_TYPE;
    public string BEHAVIOUR;
    public string BREAK_BEHAVIOURS;
    public string DESCRIPTION;
}
