/*
 * Rarity of a chest card. Saved as its number.
 */
public enum CardRarity
{
    Random = 0,
}
