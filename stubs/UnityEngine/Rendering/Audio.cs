// Stand-in for the Unity engine (audio): AudioSource keeps its clip, settings and play state; a clip has no length (nothing is loaded); AudioListener is the type the code names; no sound is made.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        internal AudioClip() { }

        public float length { get; }
    }

    public class AudioListener : Behaviour
    {
    }

    public class AudioSource : Behaviour
    {
        private bool playing;
        private bool paused;

        public AudioClip clip;
        public float volume { get; set; } = 1f;
        public bool loop;
        public bool mute;

        // Playing until stopped: nothing here counts the clip's time down.
        public bool isPlaying => playing && !paused;

        public void Play() { Play(0UL); }
        public void Play(ulong delay)
        {
            playing = true;
            paused = false;
        }
        public void Stop()
        {
            playing = false;
            paused = false;
        }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}
