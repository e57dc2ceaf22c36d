namespace UnityEngine.Networking.Match
{
    /// <summary>Comparison operators used for matchmaking filters.</summary>
    public enum Comparison
    {
        EQUAL = 0,
        GREATER_THAN = 1,
        LESS_THAN = 2,
    }
}
