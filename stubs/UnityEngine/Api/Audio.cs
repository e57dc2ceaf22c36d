// Stand-in for Unity's UnityEngine.AudioSource and AudioClip (headless engine; see README "Stand-ins").
// No sound is made; the source records its settings and what it was asked to play.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        // Host API: the clip's length in seconds (0: unknown, plays until stopped).
        public float length;
        public AudioClip() { }
        public AudioClip(string clipName, float seconds = 0f) { name = clipName; length = seconds; }
    }

    public class AudioSource : Behaviour
    {
        float vol = 1f;
        bool playing, paused;
        float startTime, pausedAt;

        public AudioClip clip;
        public bool loop;
        public bool mute;
        public float volume { get => vol; set => vol = Mathf.Clamp01(value); }

        // Host API: how many times Play or PlayOneShot ran.
        public int playCount;

        // Playing from Play until Stop, or until a non-looping clip of known length has run out.
        public bool isPlaying => playing && !paused && (loop || clip == null || clip.length <= 0f || Time.time - startTime < clip.length);

        public void Play()
        {
            if (clip == null) return;
            playing = true; paused = false; startTime = Time.time;
            playCount++;
        }

        public void PlayOneShot(AudioClip oneShot)
        {
            if (oneShot == null) return;
            playCount++;
        }

        public void Stop() { playing = false; paused = false; }
        public void Pause() { if (playing && !paused) { paused = true; pausedAt = Time.time; } }
        public void UnPause() { if (paused) { paused = false; startTime += Time.time - pausedAt; } }
    }
}
