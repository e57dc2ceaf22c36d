/*
 * Tests SoundManager's saved settings and playback against the test engine, with PlayerPrefs in a
 * fresh temp directory for each test. Build assembles the sound object while it is inactive, fills
 * its source lists and one button reference, then activates it and steps a frame. Quit destroys
 * it, steps, and resets the statics to their start values, so the next Build can only recover what
 * was saved in prefs. The tests cover saved mute and volumes, the ad mute, sounds looked up by id,
 * and music per screen.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SoundManagerTests : IDisposable
    {
        readonly string prefsDir = Path.Combine(Path.GetTempPath(), "prefs-sound-" + Guid.NewGuid().ToString("N"));
        AudioSource music, battle, effect, button;

        public SoundManagerTests()
        {
            EngineHost.Reset();
            Directory.CreateDirectory(prefsDir);
            // Set before any Build, so every pref is read from and written to this test's
            // directory.
            Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_DIR", prefsDir);
            NewProcessStatics();
        }

        public void Dispose()
        {
            EngineHost.Reset();
            Directory.Delete(prefsDir, true);
        }

        // The static settings as a new start of the game has them before the prefs are read.
        static void NewProcessStatics()
        {
            SoundManager.musicMuted = SoundManager.effectsMuted = false;
            SoundManager.fxVolume = SoundManager.musicVolume = SoundManager.masterVolume = 1f;
        }

        static AudioSource Source(GameObject root, string name)
        {
            var go = new GameObject(name);
            go.transform.parent = root.transform;
            var s = go.AddComponent<AudioSource>();
            s.clip = new AudioClip(name);
            return s;
        }

        // The sound object as its scene holds it: sources and references set before Awake.
        SoundManager Build()
        {
            var root = new GameObject("Sound");
            // Inactive, so the lists and the reference are filled before Awake runs on
            // SetActive(true).
            root.SetActive(false);
            var m = root.AddComponent<SoundManager>();
            m.musicsSource.Add(music = Source(root, "Home"));
            m.musicsSource.Add(battle = Source(root, "Battle"));
            m.effectsSource.Add(effect = Source(root, "Hit"));
            m.buttonsSource.Add(button = Source(root, "Click"));
            m.reference.Add(new SoundReference { id = 101, source = "Click", type = SoundType.BUTTONS });
            root.SetActive(true);
            EngineHost.Step(0.02f);
            return m;
        }

        static void Quit(SoundManager m)
        {
            UnityEngine.Object.Destroy(m.gameObject);
            EngineHost.Step(0.02f);
            // Without this reset, the next Build would find the previous values still in memory
            // instead of reading them from prefs.
            NewProcessStatics();
        }

        [Fact]
        public void MuteAndVolumesAreRestoredAtNextStart()
        {
            SoundManager first = Build();
            // Mutes the music only; after the restart the music is muted and the effects are not.
            first.MuteSound(false);
            first.ChangeAudioSourceVolume(SoundType.EFFECTS, 0.4f);
            // The EFFECTS volume of 0.4 also reaches the button source.
            Assert.Equal(0.4f, button.volume, 3);
            first.ChangeMasterVolume(0.5f);

            // A source added while playing follows the volumes and the effects' mute.
            AudioSource spell = Source(first.gameObject, "Spell");
            first.AddDinamicSource(spell);
            // Effects volume 0.4 times master volume 0.5 gives 0.2.
            Assert.Equal(0.2f, spell.volume, 3);
            first.MuteSound(true);
            Assert.True(spell.mute);
            first.UnmuteSound(true);
            Assert.False(spell.mute);
            Quit(first);

            Build();

            Assert.True(SoundManager.musicMuted);
            Assert.True(music.mute);
            Assert.False(effect.mute);
            // Restored from prefs: effects 0.4 × 0.5 = 0.2, and music 1 × 0.5 = 0.5.
            Assert.Equal(0.2f, effect.volume, 3);
            Assert.Equal(0.5f, music.volume, 3);
        }

        [Fact]
        public void AdsMuteGivesBackOnlyWhatThePlayerLeftOn()
        {
            SoundManager first = Build();
            first.MuteSound(false);

            // Setting the static AdsMute mutes every source.
            SoundManager.AdsMute = true;
            Assert.True(effect.mute && button.mute && music.mute);
            // What is saved during the ad is the player's own choice.
            Assert.Equal(0, PlayerPrefs.GetInt("effectsMuted"));
            Assert.Equal(1, PlayerPrefs.GetInt("musicMuted"));
            SoundManager.AdsMute = false;
            // Lifting the ad mute unmutes effects and buttons, while the music stays muted as the
            // player left it.
            Assert.False(effect.mute || button.mute);
            Assert.True(music.mute);
            Quit(first);

            Build();
            Assert.True(music.mute);
            Assert.False(effect.mute);
        }

        [Fact]
        public void SoundsPlayByIdAndEachScreenHasItsMusic()
        {
            Build();

            SoundController.CallSound(SoundController.soundUi, 101);
            // Id 999 has no reference and plays nothing, so only 101 is counted.
            SoundController.CallSound(SoundController.soundUi, 999);
            Assert.Equal(1, button.playCount);

            FlowControl.SetNavigation(MainNavigation.HOME);
            // A second navigation to HOME does not restart the music, so playCount stays 1.
            FlowControl.SetNavigation(MainNavigation.HOME);
            Assert.Equal(1, music.playCount);
            Assert.True(music.isPlaying);

            // Switching to Battle music stops Home and plays Battle on loop.
            FlowControl.SetNavigationMusic(NavigationMusicType.Battle);
            Assert.False(music.isPlaying);
            Assert.True(battle.isPlaying && battle.loop);
        }
    }
}
