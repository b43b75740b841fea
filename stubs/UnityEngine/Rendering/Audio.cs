// Stand-in for the Unity engine (audio): AudioSource keeps its clip, settings and play state; AudioClip keeps its length; AudioListener keeps the global volume and pause; no sound is made.
namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

    public class AudioClip : Object
    {
        private float seconds;
        private int sampleCount;
        private int rate = 44100;
        private int channelCount = 1;

        internal AudioClip() { }

        public float length => seconds;
        public int samples => sampleCount;
        public int frequency => rate;
        public int channels => channelCount;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public bool LoadAudioData() { return true; }
        public bool UnloadAudioData() { return true; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.sampleCount = lengthSamples;
            clip.channelCount = channels;
            clip.rate = frequency;
            clip.seconds = frequency > 0 ? (float)lengthSamples / frequency : 0f;
            return clip;
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public class AudioSource : Behaviour
    {
        private bool playing;
        private bool paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool bypassEffects { get; set; }
        public float time { get; set; }
        public int timeSamples { get; set; }

        // Playing until stopped: nothing here counts the clip's time down.
        public bool isPlaying => playing && !paused;

        public void Play() { Play(0UL); }
        public void Play(ulong delay)
        {
            if (!paused)
                time = 0f;
            playing = true;
            paused = false;
        }
        public void PlayDelayed(float delay) { Play(); }
        public void PlayScheduled(double time) { Play(); }
        public void Stop()
        {
            playing = false;
            paused = false;
            time = 0f;
        }
        public void Pause() { if (playing) paused = true; }
        public void UnPause() { paused = false; }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }
}
