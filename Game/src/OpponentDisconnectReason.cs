/// <summary>
/// Passed to OnOpponentDisconnected, whose shown handler treats every reason alike.
/// </summary>
public enum OpponentDisconnectReason
{
    Disconnected,
    Timedout,
    UnknownError,
    Desync
}
