namespace stuncsharp
{
    /// <summary>State of the punching with a remote player.</summary>
    public enum PunchConnectionState
    {
        STARTED = 0,
        SUCCESS = 1,
        FAIL = 2,
    }
}
