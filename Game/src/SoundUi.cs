/*
 * Ids of the interface sounds (the buttons and the board use 101 to 105).
 */
public static class SoundUi
{
    public const int END_TIMER = 106;
    public const int GAME_WIN = 107;
    public const int GAME_OVER = 108;
}
