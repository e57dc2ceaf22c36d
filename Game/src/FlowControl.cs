/*
 * Follows the main navigation and plays the music of each screen through the SoundManager. A music
 * source is the music child named after its NavigationMusicType; one track plays at a time.
 */
public static class FlowControl
{
    static SoundManager musicManager;
    static string music = string.Empty;

    public static void SetNavigation(MainNavigation navigation)
    {
        switch (navigation)
        {
            case MainNavigation.HOME:
                SetNavigationMusic(NavigationMusicType.Home);
                break;
            case MainNavigation.WAITING_FOR_MATCH:
                SetNavigationMusic(NavigationMusicType.Matchmaking);
                break;
        }
    }

    /// <summary>
    /// The track already playing keeps playing; a new SoundManager starts from silence.
    /// </summary>
    public static void SetNavigationMusic(NavigationMusicType type)
    {
        SoundManager sound = SoundManager.Instance;
        if (sound == null)
            return;

        if (sound != musicManager)
        {
            musicManager = sound;
            music = string.Empty;
        }
        if (music == type.ToString())
            return;

        if (music != string.Empty)
            sound.StopSoundFromSourceByName(music, SoundType.MUSIC);

        music = type.ToString();
        sound.PlaySoundFromSourceByName(music, SoundType.MUSIC, true);
    }
}
