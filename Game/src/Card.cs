/*
 * Serializable card: gold, diamonds or a hero, whose id is content.
 */
using UnityEngine;

[System.Serializable]
public class Card
{
    public CardRarity rarity;
    public CardType type;
    public int content;
}
