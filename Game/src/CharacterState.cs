public enum CharacterState
{
    Behaviour,
    Stunned,
    Waiting,
    Dead,
    // A unit waiting for its turn: BattleManager hands the turn only to Normal units, and units wait in Waiting.
    Normal = Waiting
}
