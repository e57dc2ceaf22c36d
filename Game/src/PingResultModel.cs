/*
 * The answer of the "checkConnection" cloud script: the ping time in seconds and the match state
 * ("1" the other player is gone, "2" this player is gone).
 */
using System;

[Serializable]
public class PingResultModel
{
    public string ping;
    public string value;
}
