/*
 * Serializable rank settings from the GAME_BALANCING row: start rank and the Elo gain, loss and
 * divisors that RankResult uses.
 */
using UnityEngine;

[System.Serializable]
public class RankData
{
    public int startRank;
    public int eloGain;
    public int eloLoss;
    public int BaseDivisor;
    public int RatioDivisor;
}
