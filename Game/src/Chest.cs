/*
 * Serializable reward chest: its cards, opened by ChestManager.OpenChest.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Chest
{
    public List<ChestCard> cards = new List<ChestCard>();
    public int openingTime;
}
