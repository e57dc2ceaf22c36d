/*
 * Ids of the battle's UNet messages. Client and server register their handlers under these ids and
 * send with them.
 */
using UnityEngine.Networking;

// Game message ids, above UNet's own (MsgType.Highest).
public static class NETWORKING_MESSAGES
{
    /// <summary>
    /// Each id is one past the one before, and both sides must use the same values for messages to
    /// reach the right handler.
    /// </summary>
    public const short PLAYER_READY = MsgType.Highest + 1;
    public const short START_GAME = MsgType.Highest + 2;
    public const short PLAYER_ACTION = MsgType.Highest + 3;
    public const short SET_CHARACTER_PLAY = MsgType.Highest + 4;
    public const short GET_READY_PHASE = MsgType.Highest + 5;
    public const short GAME_OVER = MsgType.Highest + 6;
    public const short PLAYER_RECEIVED = MsgType.Highest + 7;
    public const short INTHEGAME_NOTIFICATION = MsgType.Highest + 8;
    public const short TIMEOUT_GAME_OVER = MsgType.Highest + 9;
}
