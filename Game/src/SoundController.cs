/*
 * Plays sounds by id through the SoundManager. SetController, called when a SoundManager starts,
 * indexes that manager's references by id.
 */
using System.Collections.Generic;

public static class SoundController
{
    /// <summary>
    /// The behaviour of the interface sounds: played once.
    /// </summary>
    public const int soundUi = 0;

    static Dictionary<int, SoundReference> references = new Dictionary<int, SoundReference>();

    public static void SetController()
    {
        references.Clear();
        foreach (SoundReference r in SoundManager.Instance.reference)
        {
            references[r.id] = r;
        }
    }

    /// <summary>
    /// Behaviour 0 plays the sound once, 1 plays it looped, 2 stops it. Without a SoundManager
    /// nothing plays.
    /// </summary>
    public static void CallSound(int behaviour, int soundId)
    {
        SoundManager manager = SoundManager.Instance;
        if (manager == null)
            return;

        SoundReference r;
        if (!references.TryGetValue(soundId, out r))
        {
            LogManager.PrintLog(string.Format("Sound {0} has no reference", soundId), false);
            return;
        }

        if (behaviour == 2)
            manager.StopSoundFromSourceByName(r.source, r.type);
        else
            manager.PlaySoundFromSourceByName(r.source, r.type, behaviour == 1);
    }
}
