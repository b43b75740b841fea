/*
 * Loads named sound-effect and music clips from a JSON list in Resources, then plays them through
 * two AudioSources. Effects can be one-shot, throttled per named slot until the previous clip
 * ends, or looped on AudioSources added per slot at runtime. Music can also fade out. Initialize
 * must run before any lookup, because the clip tables are empty until then; it also restores the
 * sfx and bgm on/off flags from PlayerPrefs. Update advances the music fade and ages the looping
 * slots each frame, removing any that were stopped or have run past their duration.
 */
using Util;
using Util.Tweens;
using Facebook.MiniJSON;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using UnityEngine.Audio;


namespace App.Audio
{
    public class AudioManagerLogic : MonoBehaviour
    {
        public AudioListener audioListener;
        public AudioSource sfxAudioSource;
        public AudioSource bgmAudioSource;

        public class AudioClipInfo
        {
            public AudioClip audioClip;
            public float volumeScale = 1;

            public AudioClipInfo(AudioClip audioClip, float volumeScale)
            {
                this.audioClip = audioClip;
                this.volumeScale = volumeScale;
            }
        }

        /// <summary>
        /// Keyed by each entry's "name" from the JSON; Add throws if two entries share a name.
        /// </summary>
        private Dictionary<string, AudioClipInfo> sfxClips = new Dictionary<string, AudioClipInfo>();
        private Dictionary<string, AudioClipInfo> bgmClips = new Dictionary<string, AudioClipInfo>();

        /// <summary>
        /// Maps a slot name to the Time.time at which that slot becomes free again.
        /// </summary>
        private Dictionary<string, float> sfxSlots = new Dictionary<string, float>();

        /// <summary>
        /// Base music volume, multiplied by the clip's volumeScale in PlayBgm.
        /// </summary>
        private const float bgmVolume = 0.5f;
        private const float sfxVolume = 1f;

        private Tweener bgmFadeTweener;

        /// <summary>
        /// Set whenever PlayBgm finds the clip, even when music is disabled and the clip is not
        /// started.
        /// </summary>
        public string lastPlayedBGM = string.Empty;

        public class LoopingSoundSource
        {
            public AudioSource audioSource;
            public float timeElapsed;
            /// <summary>
            /// Zero or a negative value means the loop runs until StopLoopedSfx.
            /// </summary>
            public float loopDuration = -1;
            /// <summary>
            /// Set by StopLoopedSfx; the actual stop and removal wait for the next UpdateLoopedSfx.
            /// </summary>
            public bool markedForDeletion;

            public LoopingSoundSource(AudioSource audioSource)
            {
                this.audioSource = audioSource;
            }
        }

        private Dictionary<string, LoopingSoundSource> loopingSfxSlots = new Dictionary<string, LoopingSoundSource>();

        // For resource checking and debugging
        private HashSet<string> usedSoundFiles = new HashSet<string>();

        private bool sfxEnabled = true;
        private bool bgmEnabled = true;

        public void Initialize()
        {
            // Clear for computing sounds actually in use
            usedSoundFiles.Clear();

            // there's no way in unity to load all resources generically in a folder without an extra package
            // SO, we have a data list of all sounds to play, that is read here

            TextAsset soundData = ResourcesUtility.Load<TextAsset>("Sounds/sound_defines");
            
            // Load sfx names
            if (soundData != null)
            {
                // The expected shape is an object with "sfx" and "bgm" arrays of {name, file,
                // volumeScale}; the indexer throws if either key is absent.
                Dictionary<string, object> dict = Json.Deserialize(soundData.text) as Dictionary<string, object>;
                List<object> sfxList = dict["sfx"] as List<object>;

                foreach (object sfxEntry in sfxList)
                {
                    ParseSfx(sfxEntry as Dictionary<string, object>);
                }

                // Load bgm names
                List<object> bgmList = dict["bgm"] as List<object>;

                foreach (object bgmEntry in bgmList)
                {
                    ParseBgm(bgmEntry as Dictionary<string, object>);
                }                
            }

            // Assigning through the properties writes each value back to PlayerPrefs, and for sfx
            // it also sets the mute on sfxAudioSource; with no saved key both flags stay true.
            if (PlayerPrefs.HasKey("SfxEnabled"))
            {
                SfxEnabled = PlayerPrefs.GetInt("SfxEnabled") != 0;
            }

            if (PlayerPrefs.HasKey("BgmEnabled"))
            {
                BgmEnabled = PlayerPrefs.GetInt("BgmEnabled") != 0;
            }
        }

        private void ParseSfx(Dictionary<string, object> entry)
        {
            string soundName = entry["name"] as string;
            string soundFile = entry["file"] as string;
            // MiniJSON yields numbers with a fraction as double and whole numbers as long, so
            // the value is converted rather than unboxed.
            float volumeScale = (float)Convert.ToDouble(entry["volumeScale"]);

            usedSoundFiles.Add(soundFile);

            // Clips are loaded from "Sounds/" plus the file name given in the entry.
            sfxClips.Add(soundName, new AudioClipInfo(ResourcesUtility.Load<AudioClip>("Sounds/" + soundFile), volumeScale));
        }

        private void ParseBgm(Dictionary<string, object> entry)
        {
            string soundName = entry["name"] as string;
            string soundFile = entry["file"] as string;
            float volumeScale = (float)Convert.ToDouble(entry["volumeScale"]);

            usedSoundFiles.Add(soundFile);

            bgmClips.Add(soundName, new AudioClipInfo(ResourcesUtility.Load<AudioClip>("Sounds/" + soundFile), volumeScale));
        }

        public AudioClipInfo GetSfx(string name)
        {
            AudioClipInfo clipInfo;
            if (sfxClips.TryGetValue(name, out clipInfo))
            {
                return clipInfo;
            }
            return null;
        }

        public void PlaySfx(AudioClipInfo clipInfo)
        {
            // Dereferences clipInfo, so a null from GetSfx must be checked before calling.
            PlaySfx(clipInfo.audioClip, clipInfo.volumeScale);
        }

        public void PlaySfx(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null)
            {
                sfxAudioSource.PlayOneShot( clip, volumeScale );
            }
        }

        public void PlaySfx(string soundName)
        {
            AudioClipInfo info = GetSfx(soundName);

            if (info != null)
            {
                // Plays at the stored volumeScale; the overload below uses the caller's value in
                // place of it rather than multiplying.
                this.sfxAudioSource.PlayOneShot(info.audioClip, info.volumeScale);
            }
            else
            {
                Debug.LogError("Could not find sound \"" + soundName + "\"");
            }
        }

        public void PlaySfx(string soundName, float volumeScale)
        {
            AudioClipInfo info = GetSfx(soundName);

            if (info != null)
            {
                this.sfxAudioSource.PlayOneShot(info.audioClip, volumeScale);
            }
            else
            {
                Debug.LogError("Could not find sound \"" + soundName + "\"");
            }
        }

        public void PlaySfxInSlot(string slotName, AudioClipInfo clip)
        {
            PlaySfxInSlot(slotName, clip.audioClip, clip.volumeScale);
        }

        public void PlaySfxInSlot(string slotName, AudioClip clip, float volumeScale)
        {
            bool canPlay = true;
            float releaseTime = 0;
            
            // A slot is busy while its release time is at or after now. Example: a 0.4 s clip
            // played at Time.time 10 sets release to 10.4; a call at 10.3 is dropped, and a call
            // at 10.5 plays and moves release to 10.5 plus the clip length.
            if (sfxSlots.TryGetValue(slotName, out releaseTime))
            {
                if (releaseTime >= Time.time)
                {
                    canPlay = false;
                }
            }

            if (canPlay)
            {
                // A dropped call does not extend the slot, since the release time is written only
                // here.
                this.PlaySfx( clip, volumeScale );
                
                // New slot, new timer.
                sfxSlots[slotName] = Time.time + clip.length;
            }
        }

        public void PlaySfxInSlot(string slotName, string soundName)
        {
            // An unknown name is ignored without logging, unlike PlaySfx(string).
            AudioClipInfo info = GetSfx(soundName);
            if (info != null)
            {
                this.PlaySfxInSlot(slotName, info);
            }
        }

        public void PlaySfxInSlot(string slotName, string soundName, float volumeScale)
        {
            AudioClipInfo info = GetSfx(soundName);
            if (info != null)
            {
                this.PlaySfxInSlot(slotName, info.audioClip, volumeScale);
            }
        }

        public void PlayLoopedSfx(string slotName, AudioClip clip, float loopDuration = -1, float volumeScale = 1)
        {
            LoopingSoundSource soundSource;

            // Reusing the slot keeps one AudioSource per slot name; a new slot adds an AudioSource
            // component to this GameObject, which is destroyed only when UpdateLoopedSfx removes
            // the slot.
            if (loopingSfxSlots.ContainsKey(slotName))
            {
                soundSource = loopingSfxSlots[slotName];
            }
            else
            {
                soundSource = new LoopingSoundSource(gameObject.AddComponent<AudioSource>());
                loopingSfxSlots.Add(slotName, soundSource);
            }

            // Reusing a slot restarts its timer, so a new duration is measured from this call.
            soundSource.loopDuration = loopDuration;
            soundSource.timeElapsed = 0;
            soundSource.markedForDeletion = false;

            soundSource.audioSource.clip = clip;
            soundSource.audioSource.loop = true;
            // volumeScale becomes the source's volume directly.
            soundSource.audioSource.volume = volumeScale;
            soundSource.audioSource.Play();
        }
        
        public void UpdateLoopedSfx()
        {
            // Removals are collected and applied after the loop, because removing from a
            // Dictionary while enumerating it throws.
            HashSet<string> garbage = new HashSet<string>();

            foreach (KeyValuePair<string, LoopingSoundSource> entry in loopingSfxSlots)
            {
                LoopingSoundSource soundSource = entry.Value;
                soundSource.timeElapsed += Time.deltaTime;

                // Example: with loopDuration 2 and 0.5 s frames, the slot is stopped on the fourth
                // update.
                if( soundSource.markedForDeletion || soundSource.loopDuration > 0 && soundSource.loopDuration <= soundSource.timeElapsed)
                {
                    soundSource.audioSource.Stop();
                    // Destroy removes only the added AudioSource component, not the GameObject.
                    GameObject.Destroy(soundSource.audioSource);
                    soundSource.audioSource = null;
                    garbage.Add(entry.Key);
                }
            }

            foreach (string slotName in garbage)
            {
                loopingSfxSlots.Remove(slotName);
            }
        }

        public void StopLoopedSfx(string slotName)
        {
            if (loopingSfxSlots.ContainsKey(slotName))
            {
                // The sound keeps playing until the next UpdateLoopedSfx sees this flag.
                loopingSfxSlots[slotName].markedForDeletion = true;
            }
            else
            {
                UnityEngine.Debug.LogError("Could not find looping sfx slot called " + slotName);
            }
        }

        public AudioClipInfo GetBgm(string name)
        {
            AudioClipInfo clipInfo;
            if (bgmClips.TryGetValue(name, out clipInfo))
            {
                return clipInfo;
            }
            return null;
        }

        public void PlayBgm(string musicName, bool looped = true)
        {           
            AudioClipInfo clipInfo = GetBgm(musicName);

            if (clipInfo != null)
            {
                bgmAudioSource.clip = clipInfo.audioClip;
                bgmAudioSource.loop = looped;
                
                // Example: a clip volumeScale of 0.8 gives 0.5 * 0.8 = 0.4.
                bgmAudioSource.volume = bgmVolume * clipInfo.volumeScale;

                // Dropping the tweener stops a StopBgm fade that is still running, so its finish
                // callback never stops the new track; the volume was reset just above.
                if (bgmFadeTweener != null)
                {
                    bgmFadeTweener = null;
                }

                // When music is disabled, the clip is still assigned and recorded but not started.
                if( bgmEnabled )
                {
                    bgmAudioSource.Play();
                }
                lastPlayedBGM = musicName;
            }
            else
            {
                Debug.LogError("Could not find sound \"" + musicName + "\"");
            }
        }

        public bool SfxEnabled
        {
            set
            {
                sfxEnabled = value;
                PlayerPrefs.SetInt("SfxEnabled", value ? 1 : 0);
                PlayerPrefs.Save();

                // Muting the source silences one-shots that are already playing as well as later
                // ones.
                sfxAudioSource.mute = !value;
            }
            get
            {
                return sfxEnabled;
            }
        }

        public bool BgmEnabled
        {
            set
            {
                bgmEnabled = value;
                PlayerPrefs.SetInt("BgmEnabled", value ? 1 : 0);
                // Only stores the flag; music already playing is left as is, and the flag is next
                // checked in PlayBgm.
                PlayerPrefs.Save();
            }
            get
            {
                return bgmEnabled;
            }
        }

        // Use this for initialization
        private void Start()
        {
        }

        // Update is called once per frame
        private void Update()
        {
            if (bgmFadeTweener != null)
            {
                bgmFadeTweener.Update();
                if (bgmFadeTweener.IsDone)
                {
                    bgmFadeTweener = null;
                }
            }

            UpdateLoopedSfx();
        }

        public void CheckForUnusedSounds()
        {
        }

        public void StopBgm(float delay = 0.5f)
        {
            if (bgmAudioSource.isPlaying)
            {                                               
                // Fades from the current volume to 0 over delay seconds, then stops the source;
                // the tween advances only in Update. Nothing happens if no music is playing.
                bgmFadeTweener = new FloatTweener( bgmAudioSource.volume, 0f, (float value) => { bgmAudioSource.volume = value; } ).SetDuration( delay ).SetOnFinish( () => {
                    bgmAudioSource.Stop( );                                    
                } );
            }
        }

        public List<string> GetBgmStartingWith(string prefix)
        {
            List<string> ret = new List<string>();
            // Keys are returned in the dictionary's enumeration order.
            foreach (var pair in from pv in bgmClips where pv.Key.StartsWith(prefix) select pv)
            {
                ret.Add(pair.Key);
            }
            return ret;
        }

        public List<string> GetSfxStartingWith(string prefix)
        {
            List<string> ret = new List<string>();
            foreach (var pair in from pv in sfxClips where pv.Key.StartsWith(prefix) select pv)
            {
                ret.Add(pair.Key);
            }
            return ret;
        }

        public bool HaveBGM(string bgmName)
        {
            return bgmClips.ContainsKey( bgmName );
        }
    }
}
