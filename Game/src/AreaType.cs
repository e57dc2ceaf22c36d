/*
 * How a skill searches the board for its area (HexagonTableManager).
 */
public enum AreaType
{
    Circle,
    CircleLenght,
    Line,
    Star,
    StarLine,
}
