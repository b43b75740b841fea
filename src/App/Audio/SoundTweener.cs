/*
 * A Tweener that plays one sound-effect clip when started and, unless built as instant, lasts the
 * clip's length so a sequence waits for it. Its constructors take a clip, an AudioClipInfo, or an
 * sfx name looked up in StaticGameData.AudioManager.
 */
using UnityEngine;
using Util.Tweens;

namespace App.Audio
{
    public class SoundTweener : Tweener
    {
        private AudioClip audioClip;
        private float volumeScale;

        // instant sound does not do duration automatically
        public SoundTweener(AudioClip audioClip, bool instant = false, float volumeScale = 1f)
        {
            this.audioClip = audioClip;
            this.volumeScale = volumeScale;
            if (instant)
            {
                this.SetDuration( 0 );
            }
            else
            {
                // Example: a 1.5 s clip gives the tween a duration of 1.5.
                this.SetDuration(audioClip.length);
            }
        }

        public SoundTweener(App.Audio.AudioManagerLogic.AudioClipInfo audioClipInfo, bool instant = false)
        {
            this.audioClip = audioClipInfo.audioClip;
            this.volumeScale = audioClipInfo.volumeScale;
            if (instant)
            {
                this.SetDuration(0);
            }
            else
            {
                this.SetDuration(audioClip.length);
            }
        }

        public SoundTweener(string audioClipName, bool instant = false)
        {
            // GetSfx returns null for an unknown name, and the next line then throws
            // NullReferenceException.
            App.Audio.AudioManagerLogic.AudioClipInfo audioClipInfo = StaticGameData.AudioManager.GetSfx(audioClipName);
            this.audioClip = audioClipInfo.audioClip;
            this.volumeScale = audioClipInfo.volumeScale;

            if (instant)
            {
                this.SetDuration(0);
            }
            else
            {
                this.SetDuration(audioClip.length);
            }
        }

        public override void Start()
        {
            base.Start();
            // Plays through AudioManagerLogic.PlaySfx(AudioClip, float), which skips a null clip.
            StaticGameData.AudioManager.PlaySfx(audioClip, volumeScale);
        }
    }
}
