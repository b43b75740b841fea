/*
 * A Tweener that replays one clip through StaticGameData.AudioManager every delay seconds until
 * the tween duration elapses, then calls onFinish. The name constructor looks the clip up with
 * GetSfx.
 */
using UnityEngine;
using Util.Tweens;

namespace App.Audio
{
    /// <summary>
    /// Tweener that plays sound effects with a set repeat delay
    /// </summary>
    public class SoundRepeater : Tweener
    {
        private AudioClip audioClip;
        private float delay;
        private float volumeScale;
        private float accumulator;

        public SoundRepeater(AudioClip audioClip, float delay, float volumeScale = 1f)
        {
            this.audioClip = audioClip;
            this.delay = delay;
            this.volumeScale = volumeScale;
        }

        public SoundRepeater(App.Audio.AudioManagerLogic.AudioClipInfo audioClipInfo, float delay) 
        {
            this.audioClip = audioClipInfo.audioClip;
            this.delay = delay;
            this.volumeScale = audioClipInfo.volumeScale;
        }

        public SoundRepeater(string audioClipName, float delay)
            : this(StaticGameData.AudioManager.GetSfx(audioClipName), delay)
        {
        }

        public override void Reset()
        {
            base.Reset();

            // Clearing the accumulator restarts the repeat spacing along with the timer.
            this.accumulator = 0f;
        }

        public override void Update()
        {
            if (!this.started)
            {
                Start();
            }

            if (!done)
            {
                this.timer += Time.deltaTime;
                this.accumulator += Time.deltaTime;

                // The loop catches up on long frames. Example: with delay 0.2 and a 0.5 s frame it
                // plays twice and carries 0.1 forward. The delay > 0 test keeps a zero delay from
                // looping forever.
                while (this.delay > 0f && this.accumulator >= this.delay)
                {
                    StaticGameData.AudioManager.PlaySfx(audioClip, volumeScale);
                    this.accumulator -= this.delay;
                }

                // A zero delay finishes on the first update without playing anything.
                if (this.timer >= this.duration || this.delay == 0f)
                {
                    this.done = true;

                    if (this.onFinish != null)
                        this.onFinish();
                }
            }
        }
    }
}
