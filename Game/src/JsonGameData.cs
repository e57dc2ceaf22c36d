/*
 * One GAME_BALANCING row as JsonUtility reads it; every value is text, parsed by JsonReader.
 */
using UnityEngine;

/// <summary>
/// JsonUtility fills these by exact key name, so each field must match its column key as written. A
/// key with no field is dropped, and a missing key leaves that field null.
/// </summary>
[System.Serializable]
public class JsonGameData
{
    public string BATTLE_MaxTurnTime;
    public string BATTLE_AlertTurnTime;
    public string BATTLE_CanWalkAndSpell;
    public string BATTLE_DontWalkBonusSpellPorcent;

    public string RANK_StartRank;
    public string RANK_EloGain;
    public string RANK_EloLoss;
    public string RANK_BaseDivisor;
    public string RANK_RatioDivisor;

    public string NETWORKING_PingDelay;
    public string NETWORKING_MaxPingTime;
    public string NETWORKING_MatchmakinTimeOut;

    public string GUI_FxHealthChangeValueAppearTime;
    public string GUI_FxHealthChangeValueViewTime;

    public string AI_SimulateTime;
    public string AI_AutoBattleTime;
}
