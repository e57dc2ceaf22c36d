/*
 * The music tracks; each names its music source in the SoundManager.
 */
public enum NavigationMusicType
{
    Home,
    Matchmaking,
    BattleAmbience,
    Battle
}
