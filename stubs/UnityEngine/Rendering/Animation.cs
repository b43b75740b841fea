// Stand-in for the Unity engine (animation): Animator is a parameter store that records the state last played; Animation keeps its clips and states; nothing is animated.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0 }

    public class AnimationClip : Object
    {
        public float length { get; set; }

        public AnimationClip() { }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private ImmutableDictionary<string, AnimationClip> overrides = ImmutableDictionary<string, AnimationClip>.Empty;

        public AnimatorOverrideController() { }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // A name not overridden reads as the wrapped controller's own override (if any), else null.
        public AnimationClip this[string name]
        {
            get
            {
                if (overrides.TryGetValue(name, out AnimationClip clip))
                    return clip;
                AnimatorOverrideController inner = runtimeAnimatorController as AnimatorOverrideController;
                return inner != null ? inner[name] : null;
            }
            set { overrides = overrides.SetItem(name, value); }
        }
    }

    public struct AnimatorStateInfo
    {
        internal int nameHash;
        internal int pathHash;

        public int shortNameHash => nameHash;

        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return nameHash != 0 && (h == nameHash || h == pathHash);
        }

        /// <summary>
        /// Always false in this stub; Unity compares the tag with the one set on the current state.
        /// </summary>
        public bool IsTag(string tag) { return false; }
    }

    public struct AnimatorClipInfo
    {
    }

    public class Animator : Behaviour
    {
        private ImmutableDictionary<int, object> parameters = ImmutableDictionary<int, object>.Empty;
        private ImmutableDictionary<int, string> layerStates = ImmutableDictionary<int, string>.Empty;
        private ImmutableDictionary<int, int> layerHashes = ImmutableDictionary<int, int>.Empty;
        private RuntimeAnimatorController controller;

        public float speed = 1f;
        public bool applyRootMotion;

        // A new controller starts from its default state, so the recorded states are dropped.
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return controller; }
            set
            {
                controller = value;
                layerStates = ImmutableDictionary<int, string>.Empty;
                layerHashes = ImmutableDictionary<int, int>.Empty;
            }
        }

        // CRC-32 of the name, so the same name always gives the same id.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        private T Param<T>(int id)
        {
            return parameters.TryGetValue(id, out object v) && v is T t ? t : default(T);
        }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        /// <summary>
        /// Triggers stay set here until ResetTrigger or Rebind, as no state machine runs; in Unity
        /// a transition that uses a trigger clears it.
        /// </summary>
        public void SetTrigger(int id) { parameters = parameters.SetItem(id, true); }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { parameters = parameters.SetItem(id, value); }
        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { parameters = parameters.SetItem(id, value); }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { return Param<int>(id); }
        public bool GetBool(string name) { return Param<bool>(StringToHash(name)); }
        public void ResetTrigger(string name) { parameters = parameters.SetItem(StringToHash(name), false); }

        private void Record(int layer, string stateName, int hash)
        {
            int l = layer < 0 ? 0 : layer;
            layerStates = layerStates.SetItem(l, stateName);
            layerHashes = layerHashes.SetItem(l, hash);
        }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        /// <summary>
        /// The name is recorded without a check against the controller; Unity warns and keeps the
        /// state when the name is not found.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) { Record(layer, stateName, StringToHash(stateName)); }
        public void Play(int stateNameHash, int layer, float normalizedTime) { Record(layer, null, stateNameHash); }

        // The state played last on the layer; no state has been played reads as no state.
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            if (layerHashes.TryGetValue(layerIndex, out int hash))
            {
                info.nameHash = hash;
                layerStates.TryGetValue(layerIndex, out string stateName);
                info.pathHash = stateName != null ? StringToHash(GetLayerName(layerIndex) + "." + stateName) : hash;
            }
            return info;
        }

        /// <summary>
        /// No transitions are modelled, so next state and clip info are always empty and
        /// IsInTransition always false, where Unity reports them from the running state machine.
        /// </summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }
        public bool IsInTransition(int layerIndex) { return false; }
        /// <summary>
        /// Layer names are fixed here rather than read from the controller as in Unity, so path
        /// hashes match only for these names.
        /// </summary>
        public string GetLayerName(int layerIndex) { return layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex; }

        public void Rebind()
        {
            parameters = ImmutableDictionary<int, object>.Empty;
            layerStates = ImmutableDictionary<int, string>.Empty;
            layerHashes = ImmutableDictionary<int, int>.Empty;
        }
        public void StopPlayback() { }
    }

    public sealed class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
        }

        public AnimationClip clip { get; }
        public string name { get; set; }
        public float speed = 1f;
        public float time;
        public float length => clip != null ? clip.length : 0f;
    }

    public class Animation : Behaviour, IEnumerable
    {
        private List<AnimationState> states = new List<AnimationState>();

        public AnimationClip clip { get; set; }

        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState s in states)
                    if (s.name == name)
                        return s;
                return null;
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            states.Add(new AnimationState(clip, newName));
        }

        public void RemoveClip(string clipName)
        {
            AnimationState s = this[clipName];
            if (s != null)
                states.Remove(s);
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState s = this[name];
            return s != null ? s.clip : null;
        }

        // The default clip is found among the states, or added under its own name, as the engine does.
        public bool Play() { return Play(PlayMode.StopSameLayer); }

        public bool Play(PlayMode mode)
        {
            if (clip == null)
                return false;
            foreach (AnimationState st in states)
                if (st.clip == clip)
                    return true;
            AddClip(clip, clip.name);
            return true;
        }

        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

        public bool Play(string animation, PlayMode mode)
        {
            // Only reports whether the named state exists; nothing starts playing and time stays
            // as it was, unlike Unity.
            return this[animation] != null;
        }

        public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }
    }
}
