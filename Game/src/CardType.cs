/*
 * What a chest card gives. Saved as its number.
 */
public enum CardType
{
    Gold = 0,
    Diamond = 1,
    Character = 2,
}
