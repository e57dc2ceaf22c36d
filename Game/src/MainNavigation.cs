/// <summary>
/// The main navigation states; the hub sets HOME when it starts.
/// </summary>
public enum MainNavigation
{
    HOME,
    WAITING_FOR_MATCH,
    IN_GAME
}
