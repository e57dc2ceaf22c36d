/// <summary>
/// The stages of a battle: before its start, in play, and over.
/// </summary>
public enum BattleState
{
    WaitingStart,
    OnBattle,
    GameOver
}
