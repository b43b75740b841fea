// Stand-in for the Unity engine (animation): Animator is a parameter store that records the state last played; Animation keeps its clips and states; nothing is animated.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace UnityEngine
{
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public bool empty => length <= 0f;

        public AnimationClip() { }
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public string stringParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
        public float time { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public virtual AnimationClip[] animationClips => new AnimationClip[0];
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private ImmutableDictionary<string, AnimationClip> overrides = ImmutableDictionary<string, AnimationClip>.Empty;

        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public int overridesCount => overrides.Count;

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

        public AnimationClip this[AnimationClip clip]
        {
            get { return clip == null ? null : this[clip.name]; }
            set { if (clip != null) this[clip.name] = value; }
        }

        public override AnimationClip[] animationClips
        {
            get
            {
                List<AnimationClip> clips = new List<AnimationClip>();
                foreach (AnimationClip c in overrides.Values)
                    if (c != null)
                        clips.Add(c);
                return clips.ToArray();
            }
        }
    }

    public struct AnimatorStateInfo
    {
        internal int nameHash;
        internal int pathHash;
        internal float normalized;
        internal float stateLength;
        internal float stateSpeed;

        public int shortNameHash => nameHash;
        public int fullPathHash => pathHash;
        public int tagHash => 0;
        public float normalizedTime => normalized;
        public float length => stateLength;
        public float speed => stateSpeed;
        public float speedMultiplier => 1f;
        public bool loop => false;

        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return nameHash != 0 && (h == nameHash || h == pathHash);
        }

        public bool IsTag(string tag) { return false; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class Animator : Behaviour
    {
        private ImmutableDictionary<int, object> parameters = ImmutableDictionary<int, object>.Empty;
        private ImmutableDictionary<int, string> layerStates = ImmutableDictionary<int, string>.Empty;
        private ImmutableDictionary<int, int> layerHashes = ImmutableDictionary<int, int>.Empty;
        private RuntimeAnimatorController controller;

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public Avatar avatar { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        public int layerCount => 1;
        public bool isInitialized => controller != null;
        public bool hasBoundPlayables => controller != null;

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
        public void SetTrigger(int id) { parameters = parameters.SetItem(id, true); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { parameters = parameters.SetItem(id, false); }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { parameters = parameters.SetItem(id, value); }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { return Param<bool>(id); }
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { parameters = parameters.SetItem(id, value); }
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { return Param<float>(id); }
        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { parameters = parameters.SetItem(id, value); }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { return Param<int>(id); }

        private void Record(int layer, string stateName, int hash)
        {
            int l = layer < 0 ? 0 : layer;
            layerStates = layerStates.SetItem(l, stateName);
            layerHashes = layerHashes.SetItem(l, hash);
        }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { Record(layer, stateName, StringToHash(stateName)); }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer, float normalizedTime) { Record(layer, null, stateNameHash); }
        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity) { Play(stateName, layer); }
        public void CrossFade(string stateName, float normalizedTransitionDuration) { Play(stateName); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { Play(stateName, layer); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { Play(stateName, layer); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0f) { Play(stateHashName, layer); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1) { Play(stateName, layer); }

        // A played state reads as finished (normalized time 1); no state has been played reads as no state.
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info = new AnimatorStateInfo { stateLength = 1f, stateSpeed = speed };
            if (layerHashes.TryGetValue(layerIndex, out int hash))
            {
                info.nameHash = hash;
                layerStates.TryGetValue(layerIndex, out string stateName);
                info.pathHash = stateName != null ? StringToHash(GetLayerName(layerIndex) + "." + stateName) : hash;
                info.normalized = 1f;
            }
            return info;
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }
        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }
        public int GetCurrentAnimatorClipInfoCount(int layerIndex) { return 0; }
        public bool IsInTransition(int layerIndex) { return false; }
        public string GetLayerName(int layerIndex) { return layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex; }
        public int GetLayerIndex(string layerName) { return layerName == "Base Layer" ? 0 : -1; }
        public float GetLayerWeight(int layerIndex) { return layerIndex == 0 ? 1f : 0f; }
        public void SetLayerWeight(int layerIndex, float weight) { }
        public bool HasState(int layerIndex, int stateID) { return layerHashes.TryGetValue(layerIndex, out int h) && h == stateID; }

        public void Rebind()
        {
            parameters = ImmutableDictionary<int, object>.Empty;
            layerStates = ImmutableDictionary<int, string>.Empty;
            layerHashes = ImmutableDictionary<int, int>.Empty;
        }

        public void StartPlayback() { }
        public void StopPlayback() { }
        public void Update(float deltaTime) { }
    }

    public class Avatar : Object
    {
        public bool isValid => true;
        public bool isHuman => false;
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
        public bool enabled { get; set; }
        public float weight { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public WrapMode wrapMode { get; set; }
        public int layer { get; set; }
        public float length => clip != null ? clip.length : 0f;
        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }
        public float normalizedSpeed
        {
            get { return length > 0f ? speed / length : 0f; }
            set { speed = value * length; }
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        private List<AnimationState> states = new List<AnimationState>();

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool animatePhysics { get; set; }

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

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in states)
                    if (s.enabled)
                        return true;
                return false;
            }
        }

        public int GetClipCount() { return states.Count; }

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            states.Add(new AnimationState(clip, newName));
        }

        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame) { AddClip(clip, newName); }

        public void RemoveClip(string clipName)
        {
            AnimationState s = this[clipName];
            if (s != null)
                states.Remove(s);
        }

        public void RemoveClip(AnimationClip clip)
        {
            states.RemoveAll(s => s.clip == clip);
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
            AnimationState s = null;
            foreach (AnimationState st in states)
                if (st.clip == clip)
                    s = st;
            if (s == null)
            {
                AddClip(clip, clip.name);
                s = this[clip.name];
            }
            return Start(s);
        }

        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

        public bool Play(string animation, PlayMode mode)
        {
            AnimationState s = this[animation];
            return s != null && Start(s);
        }

        private bool Start(AnimationState s)
        {
            foreach (AnimationState other in states)
                if (other != s)
                    other.enabled = false;
            s.enabled = true;
            s.weight = 1f;
            return true;
        }

        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) { Play(animation, mode); }
        public AnimationState PlayQueued(string animation) { Play(animation); return this[animation]; }

        public void Stop()
        {
            foreach (AnimationState s in states)
            {
                s.enabled = false;
                s.time = 0f;
            }
        }

        public void Stop(string name)
        {
            AnimationState s = this[name];
            if (s != null)
            {
                s.enabled = false;
                s.time = 0f;
            }
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            return s != null && s.enabled;
        }

        public void Rewind() { foreach (AnimationState s in states) s.time = 0f; }
        public void Rewind(string name) { AnimationState s = this[name]; if (s != null) s.time = 0f; }
        public void Sample() { }

        public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }
    }
}
