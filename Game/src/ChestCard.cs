/*
 * Serializable card stack of a chest. qtd 0 or less means a quantity rolled in [qtdMin, qtdMax]
 * when opened. A struct, so the roll stays on the opener's copy and never reaches the chest.
 */
using UnityEngine;

[System.Serializable]
public struct ChestCard
{
    public int qtd;
    public int qtdMin;
    public int qtdMax;
    public Card card;
}
