/*
 * Central audio controller: a scene singleton holding AudioSource lists per SoundType, with
 * volumes and mute flags kept in statics and persisted in PlayerPrefs. Awake replaces any earlier
 * instance and loads the saved values onto the inspector lists; OnDestroy and every mute change
 * write them back. Play and stop calls either find sources in a type's list by GameObject name or
 * act on a caller's source after giving it that type's volume. A source's volume is its type
 * volume times masterVolume, dinamicSources count as effects, and AdsMute mutes everything for a
 * while and restores only channels the user had not muted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public enum SoundType
{
    /// <summary>
    /// NONE has no source list and a type volume of 1.
    /// </summary>
    NONE,
    MUSIC,
    BUTTONS,
    EFFECTS
}

public class SoundManager : MonoBehaviour
{
    #region SINGLETON::
    public static SoundManager Instance
    {
        get
        {
            return instance;
        }
    }

    private static SoundManager instance;
    #endregion
    #region VARS::
    public static float fxVolume = 1.0f;
    public static float musicVolume = 1.0f;
    public static float masterVolume = 1.0f;

    /// <summary>
    /// Mirrors the mute state MuteSound and UnmuteSound put on the sources.
    /// </summary>
    public static bool musicMuted;
    public static bool effectsMuted;

    #region VIEWS::
    [Header("Sources")]
    public List<AudioSource> buttonsSource;
    public List<AudioSource> effectsSource;
    public List<AudioSource> musicsSource;
    #endregion
    #region ADS::
    [Header("Ads Sound")]
    static bool backupMusicMute;
    [Header("Ads Sound")]
    static bool backupEffectMute;
    [Header("Ads Sound")]
    static bool adsMute;

    public static bool AdsMute
    {
        get
        {
            return adsMute;
        }
        set
        {
            // Acts only on a change, so setting true twice cannot overwrite the backups with the
            // ad-muted flags.
            if (adsMute != value)
            {
                print("Ads Sound: " + value);
                adsMute = value;
                if (value)
                {
                    //Salva valores anteriores
                    backupMusicMute = musicMuted;
                    backupEffectMute = effectsMuted;

                    //Muta tudo
                    Instance.MuteSound(false);
                    Instance.MuteSound(true);
                }
                else
                {
                    //Retorna se for o caso
                    if (!backupMusicMute)
                    {
                        Instance.UnmuteSound(false);
                    }
                    if (!backupEffectMute)
                    {
                        Instance.UnmuteSound(true);
                    }
                }
            }
        }
    }
    #endregion
    #region REFERENCES::
    [Header("References")]
    public List<SoundReference> reference = new List<SoundReference>();
    public List<AudioSource> dinamicSources = new List<AudioSource>();
    #endregion
    #endregion
    #region FUNCTIONS::
    #region CORE::
    private void Awake()
    {
        // A newer instance destroys the older one's GameObject and takes over.
        if (instance != null)
        {
            Destroy(Instance.gameObject);
        }
        instance = this;

        LoadingSoundPrefs();
    }

    private void Start()
    {
        SoundController.SetController();
    }

    private void OnDestroy()
    {
        SaveSoundPrefs();
    }
    #endregion
    #region MANAGER::
    #region PLAY/PAUSE::
    public void PlaySoundFromSourceByName(string name, SoundType type, bool loop = false)
    {
        foreach (AudioSource source in LoadSourceFromType(type))
        {
            // Every source with a matching name plays, not just the first; PlayOneShot lets
            // repeated one-shots overlap.
            if (source.gameObject.name.Equals(name))
            {
                source.loop = loop;
                if (!loop)
                {
                    source.PlayOneShot(source.clip);
                }
                else
                {
                    source.Play();
                }
            }
        }
    }

    public void PlayRandomSoundFromSourceByName(string[] names, SoundType type, int probability = 0, bool loop = false)
    {
        // probability adds silent slots: with 3 names and probability 2, Range returns 0 to 4, and
        // 3 or 4 plays nothing, so 2 draws in 5 are silent.
        int id = UnityEngine.Random.Range(0, names.Length + probability);
        if (id >= names.Length)
        {
            return;
        }

        foreach (AudioSource source in LoadSourceFromType(type))
        {
            if (source.gameObject.name.Equals(names[id]))
            {
                source.loop = loop;
                if (!loop)
                {
                    source.PlayOneShot(source.clip);
                }
                else
                {
                    source.Play();
                }
            }
        }
    }

    public void StopSoundFromSourceByName(string name, SoundType type)
    {
        foreach (AudioSource source in LoadSourceFromType(type))
        {
            if (source.gameObject.name.Equals(name))
            {
                source.Stop();
            }
        }
    }

    public void PauseSoundFromSourceByName(string name, SoundType type)
    {
        foreach (AudioSource source in LoadSourceFromType(type))
        {
            if (source.gameObject.name.Equals(name))
            {
                source.Pause();
            }
        }
    }

    public void UnPauseSoundFromSourceByName(string name, SoundType type)
    {
        foreach (AudioSource source in LoadSourceFromType(type))
        {
            if (source.gameObject.name.Equals(name))
            {
                source.UnPause();
            }
        }
    }

    public void PlaySoundFromSource(AudioSource audioSource, SoundType type, bool loop = false)
    {
        // External sources are not in the lists UpdateAllAudioSourceVolume walks, so they get
        // their volume on each call.
        UpdateExternalSourceVolume(audioSource, type);

        audioSource.loop = loop;
        if (loop)
        {
            audioSource.Play();
        }
        else
        {
            audioSource.PlayOneShot(audioSource.clip);
        }
    }

    public void StopSoundFromSouce(AudioSource audioSource, SoundType type)
    {
        UpdateExternalSourceVolume(audioSource, type);
        audioSource.Stop();
    }

    public void PauseSoundFromSource(AudioSource audioSource, SoundType type)
    {
        UpdateExternalSourceVolume(audioSource, type);
        audioSource.Pause();
    }

    public void UnPauseSoundFromSource(AudioSource audioSource, SoundType type)
    {
        UpdateExternalSourceVolume(audioSource, type);
        audioSource.UnPause();
    }
    #endregion
    #region MUTES::
    public void SetMuteSoundState(bool effect, bool state)
    {
        if (state)
        {
            MuteSound(effect);
        }
        else
        {
            UnmuteSound(effect);
        }
    }

    public void MuteSound(bool effects)
    {
        if (effects)
        {
            effectsMuted = true;

            // Muting effects covers effects, buttons and dynamic sources together.
            var array = ListUtil.Plus(new List<List<AudioSource>> { effectsSource, buttonsSource, dinamicSources });
            foreach (AudioSource source in array)
            {
                source.mute = true;
            }
        }
        else
        {
            musicMuted = true;

            foreach (AudioSource source in musicsSource)
            {
                source.mute = true;
            }
        }

        // Every mute change is persisted immediately.
        SaveSoundPrefs();
    }

    public void UnmuteSound(bool effects)
    {
        if (effects)
        {
            effectsMuted = false;

            var array = ListUtil.Plus(new List<List<AudioSource>> { effectsSource, buttonsSource, dinamicSources });
            foreach (AudioSource source in array)
            {
                source.mute = false;
            }
        }
        else
        {
            musicMuted = false;

            foreach (AudioSource source in musicsSource)
            {
                source.mute = false;
            }
        }

        SaveSoundPrefs();
    }
    #endregion
    #region VOLUMES::
    public void ChangeMasterVolume(float value)
    {
        value = Mathf.Clamp01(value);
        masterVolume = value;
        UpdateAllAudioSourceVolume();
    }

    public void ChangeAudioSourceVolume(SoundType type, float value)
    {
        value = Mathf.Clamp01(value);

        switch (type)
        {
            // Any type but MUSIC, including BUTTONS and NONE, sets fxVolume, which EFFECTS and
            // BUTTONS share.
            default:
                fxVolume = value;
                break;
            case SoundType.MUSIC:
                musicVolume = value;
                break;
        }
        UpdateAllAudioSourceVolume();
    }

    void UpdateAllAudioSourceVolume()
    {
        Array enumValues = Enum.GetValues(typeof(SoundType));
        // NONE maps to an empty list, so it changes nothing.
        foreach (SoundType type in enumValues)
        {
            var loadedValue = LoadVolumeFromType(type);
            foreach (AudioSource audioSource in LoadSourceFromType(type))
            {
                // e.g. fxVolume 0.5 with masterVolume 0.8 gives 0.4.
                audioSource.volume = loadedValue * masterVolume;
            }
        }
    }

    public void UpdateExternalSourceVolume(AudioSource source, SoundType type)
    {
        float loadedValue = LoadVolumeFromType(type);
        source.volume = loadedValue * masterVolume;
    }
    #endregion
    #region DINAMIC_SOURCE::
    public void AddDinamicSource(AudioSource a)
    {
        // Duplicate registrations are ignored; a new source gets the current effect volume and
        // mute state at once.
        if (dinamicSources.Contains(a))
        {
            return;
        }
        dinamicSources.Add(a);
        a.volume = fxVolume * masterVolume;
        a.mute = effectsMuted;
    }
    #endregion
    #endregion
    #region UTIL::
    public List<AudioSource> LoadSourceFromType(SoundType type)
    {
        switch (type)
        {
            case SoundType.EFFECTS:
                // EFFECTS includes every registered dynamic source.
                return ListUtil.Plus(new List<List<AudioSource>> { effectsSource, dinamicSources });
            case SoundType.MUSIC:
                return musicsSource;
            case SoundType.BUTTONS:
                return buttonsSource;
        }
        return new List<AudioSource>();
    }

    public float LoadVolumeFromType(SoundType type)
    {
        switch (type)
        {
            case SoundType.EFFECTS:
            case SoundType.BUTTONS:
                return fxVolume;
            case SoundType.MUSIC:
                return musicVolume;
        }
        // NONE falls back to 1, so only masterVolume applies.
        return 1.0f;
    }
    #endregion
    #region PREFS::
    private void LoadingSoundPrefs()
    {
        fxVolume = PlayerPrefs.GetFloat("fxSound", 1.0f);
        musicVolume = PlayerPrefs.GetFloat("musicSound", 1.0f);
        masterVolume = PlayerPrefs.GetFloat("masterSound", 1.0f);

        UpdateAllAudioSourceVolume();

        musicMuted = PlayerPrefs.GetInt("musicMuted", 0) == 1;
        effectsMuted = PlayerPrefs.GetInt("effectsMuted", 0) == 1;

        // Each call also saves the prefs it has just read.
        SetMuteSoundState(false, musicMuted);
        SetMuteSoundState(true, effectsMuted);

        if (musicsSource == null)
        {
            musicsSource = new List<AudioSource>();
        }
        if (effectsSource == null)
        {
            effectsSource = new List<AudioSource>();
        }
        if (buttonsSource == null)
        {
            buttonsSource = new List<AudioSource>();
        }
        PlayerPrefs.Save();
    }

    void SaveSoundPrefs()
    {
        PlayerPrefs.SetFloat("fxSound", fxVolume);
        PlayerPrefs.SetFloat("musicSound", musicVolume);
        PlayerPrefs.SetFloat("masterSound", masterVolume);

        // During ad muting the backups are saved, so the temporary mute is never persisted as the
        // user's choice.
        PlayerPrefs.SetInt("musicMuted", (adsMute ? backupMusicMute : musicMuted) ? 1 : 0);
        PlayerPrefs.SetInt("effectsMuted", (adsMute ? backupEffectMute : effectsMuted) ? 1 : 0);

        PlayerPrefs.Save();
    }
    #endregion
    #endregion
}
