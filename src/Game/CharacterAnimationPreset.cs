/*
 * Swaps a character's body and eye animation clips into its animators through override
 * controllers, and pauses or resumes those animators from the public playing flag. Awake caches
 * the root Animator and every Animator in the hierarchy. The second entry of that array, when
 * there is one, gets the eye clips and mirrors every speed, trigger and restart applied to the
 * root. Init maps each enum key to a clip name by adding a prefix, and it also applies any
 * auxiliary clips registered before it runs. Update sets speed to 0 or 1 every frame and restarts
 * the current state when playing switches back on.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace Game
{
    public class CharacterAnimationPreset : MonoBehaviour
    {
        /// <summary>
        /// Init turns each key into the clip name bodyPrefix + key name, e.g. "Anger_" + Left_Loop
        /// gives "Anger_Left_Loop", which it overrides with the mapped clip.
        /// </summary>
        public CharacterAnimationPreset.AnimationClipsDictionary animationClips;
        /// <summary>
        /// Keyed by the full clip name with no prefix; entries take effect only on the next Init,
        /// so those added after an Init run in Awake wait for a later call.
        /// </summary>
        private Dictionary<string, AnimationClip> auxiliaryClips;

        public string bodyPrefix = "Anger_";
        public CharacterAnimationPreset.AnimationEyeClipsDictionary animationEyesClips;
        public string eyesPrefix = "JoyEyes_";

        public Triggerable toTrigger;

        /// <summary>
        /// Holds playing from the previous frame so Update can detect the switch from paused to
        /// playing.
        /// </summary>
        private bool lastStatePlaying;
        public bool playing = true;
        public bool initOnAwake = true;
        public bool reverseOutgoingForTutorial = false;

        private Animator eyesAnimator;

        /// <summary>
        /// Filled by GetComponentsInChildren, which includes this object's own Animator; index 1 is
        /// the second animator and is used only after a Length &gt; 1 check.
        /// </summary>
        private Animator[] animators;

        private Animator animator;

        private void Awake()
        {
            this.animators = base.GetComponentsInChildren<Animator>();
            this.animator = base.GetComponent<Animator>();
            this.auxiliaryClips = new Dictionary<string, AnimationClip>();
            if (this.initOnAwake)
            {
                this.Init();
            }
        }

        private void Start()
        {
            this.lastStatePlaying = this.playing;
        }

        private void Update()
        {
            this.animator.speed = (float)((!this.playing) ? 0 : 1);
            if (this.animators.Length > 1)
            {
                this.animators[1].speed = (float)((!this.playing) ? 0 : 1);
            }
            // Only on the frame playing turns from false to true.
            if (!this.lastStatePlaying && this.playing)
            {
                int shortNameHash = this.animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
                // Layer -1 with normalized time 0 replays the current state from its start instead
                // of continuing from the frame where it froze.
                this.animator.Play(shortNameHash, -1, 0f);
                if (this.animators.Length > 1)
                {
                    int shortNameHash2 = this.animators[1].GetCurrentAnimatorStateInfo(0).shortNameHash;
                    this.animators[1].Play(shortNameHash2, -1, 0f);
                }
            }
            this.lastStatePlaying = this.playing;
        }

        public void SetAnimTrigger(string name)
        {
            // The same trigger goes to both animators so body and eyes change state together.
            base.GetComponent<Animator>().SetTrigger(name);
            if (this.animators.Length > 1)
            {
                this.animators[1].SetTrigger(name);
            }
        }

        public void Trigger()
        {
            this.toTrigger.Trigger();
        }

        public void ReplaceAnimator(Animator controller, Animator eyesController)
        {
            // Assigning the plain controller discards any override controller Init installed, so
            // the clip swaps are lost until Init runs again.
            base.GetComponentInChildren<Animator>().runtimeAnimatorController = controller.runtimeAnimatorController;
            this.animator.SetBool("Reverse", reverseOutgoingForTutorial);
            if (this.animators.Length > 1)
            {
                Animator component = base.GetComponentsInChildren<Animator>()[1];
                // Without an eyes controller, the second animator receives the body controller.
                if (eyesController != null)
                {
                    component.runtimeAnimatorController = eyesController.runtimeAnimatorController;
                }
                else
                {
                    component.runtimeAnimatorController = controller.runtimeAnimatorController;
                }
                component.SetBool("Reverse", reverseOutgoingForTutorial);
            }
        }

        public void AddClipToAuxiliary(string key, AnimationClip clip)
        {
            // The indexer replaces the clip for an existing key instead of throwing.
            this.auxiliaryClips[key] = clip;
        }

        public void TriggerSoundEvent()
        {
            FMODUnity.StudioEventEmitter component = base.GetComponent<FMODUnity.StudioEventEmitter>();
            // Does nothing when no emitter is on this object.
            if (component != null)
            {
                component.Play();
            }
        }

        public void Init()
        {
            // The base is whatever controller the animator holds now, so a second Init call wraps
            // the override controller from the first.
            AnimatorOverrideController animatorOverrideController = new AnimatorOverrideController();
            animatorOverrideController.runtimeAnimatorController = this.animator.runtimeAnimatorController;
            foreach (CharacterAnimationPreset.AnimationKey current in this.animationClips.Keys)
            {
                AnimationClip clip = this.animationClips[current];
                animatorOverrideController[this.bodyPrefix + current.ToString()] = clip;
            }
            foreach (string current2 in this.auxiliaryClips.Keys)
            {
                AnimationClip clip2 = this.auxiliaryClips[current2];
                animatorOverrideController[current2.ToString()] = clip2;
            }
            this.animator.runtimeAnimatorController = animatorOverrideController;
            AnimatorOverrideController animatorOverrideController2 = new AnimatorOverrideController();
            if (this.animators.Length > 1)
            {
                Animator component = base.GetComponentsInChildren<Animator>()[1];
                animatorOverrideController2.runtimeAnimatorController = component.runtimeAnimatorController;
                foreach (CharacterAnimationPreset.AnimationEyesKey current3 in this.animationEyesClips.Keys)
                {
                    AnimationClip clip3 = this.animationEyesClips[current3];
                    AnimationClip animationClip = animatorOverrideController2[this.eyesPrefix + current3.ToString()];
                    animatorOverrideController2[this.eyesPrefix + current3.ToString()] = clip3;
                }
                component.runtimeAnimatorController = animatorOverrideController2;
            }
        }

        [Serializable]
        public class AnimationClipsDictionary : SerializableDictionaryBase<CharacterAnimationPreset.AnimationKey, AnimationClip>
        {
        }

        [Serializable]
        public class AnimationEyeClipsDictionary : SerializableDictionaryBase<CharacterAnimationPreset.AnimationEyesKey, AnimationClip>
        {
        }

        /// <summary>
        /// Unlike AnimationKey, this has no Loop entries, so eye loops are never overridden.
        /// </summary>
        [Serializable]
        public enum AnimationEyesKey
        {
            Idle,
            Left_Start,
            Left_End,
            Right_Start,
            Right_End,
            Special,
            Tickle,
            Tuto_Incoming,
            Tuto_Outgoing
        }

        /// <summary>
        /// Entry names become clip-name suffixes, so renaming one changes which clip Init
        /// overrides.
        /// </summary>
        [Serializable]
        public enum AnimationKey
        {
            Idle,
            Left_Start,
            Left_Loop,
            Left_End,
            Right_Start,
            Right_Loop,
            Right_End,
            Special,
            Tickle,
            Tuto_Incoming,
            Tuto_Outgoing
        }
    }
}
