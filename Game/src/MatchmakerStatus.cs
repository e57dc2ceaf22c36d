/*
 * Disable comes first: it is the status of a new GuiPersistentManager.
 */
public enum MatchmakerStatus
{
    Disable,
    SearchEnemy,
    WaitingEnemy,
    ConnectToEnemy,
    CreatingGame,
    TimedOut
}
