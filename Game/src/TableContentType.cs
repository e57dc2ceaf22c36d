/// <summary>
/// Names three kinds of table content: Character, Sneak and Obstacle.
/// </summary>
public enum TableContentType
{
    Character,
    Sneak,
    Obstacle
}
