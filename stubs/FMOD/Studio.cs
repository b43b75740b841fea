// Stand-in for FMOD Studio 1.x C# API (FMOD, FMOD.Studio): event instances with no sound device; they keep their state (playback, parameters, timeline, callbacks).
using System;
using System.Collections.Generic;

namespace FMOD
{
    public enum RESULT { OK = 0, ERR_INVALID_HANDLE = 1, ERR_INVALID_PARAM = 2 }
}

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    public enum PLAYBACK_STATE { PLAYING = 0, SUSTAINING = 1, STOPPED = 2, STARTING = 3 }

    [Flags]
    public enum EVENT_CALLBACK_TYPE : uint
    {
        DESTROYED = 0x2, STARTING = 0x4, STARTED = 0x8, RESTARTED = 0x10, STOPPED = 0x20, ALL = 0xFFFFFFFF
    }

    public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, IntPtr eventInstance, IntPtr parameters);

    /// <summary>The event an instance was made from (its path).</summary>
    public class EventDescription
    {
        readonly string path;
        internal EventDescription(string path) { this.path = path; }
        public RESULT getPath(out string path) { path = this.path; return RESULT.OK; }
    }

    /// <summary>One named parameter of an event instance; keeps its value.</summary>
    public class ParameterInstance
    {
        readonly EventInstance owner;
        float value;
        internal ParameterInstance(EventInstance owner) { this.owner = owner; }

        public RESULT setValue(float value)
        {
            if (!owner.isValid()) return RESULT.ERR_INVALID_HANDLE;
            this.value = value;
            return RESULT.OK;
        }

        public RESULT getValue(ref float value)
        {
            if (!owner.isValid()) return RESULT.ERR_INVALID_HANDLE;
            value = this.value;
            return RESULT.OK;
        }
    }

    /// <summary>A playing/stopped event handle (no sound): state, parameters, cue count, timeline and the callback.</summary>
    public class EventInstance
    {
        readonly EventDescription description;
        readonly Dictionary<string, ParameterInstance> parameters = new Dictionary<string, ParameterInstance>();
        PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
        bool released;
        EVENT_CALLBACK callback;
        EVENT_CALLBACK_TYPE callbackMask;
        float timelineStart;
        int cuesTriggered;
        static long lastHandle;
        readonly IntPtr handle = new IntPtr(System.Threading.Interlocked.Increment(ref lastHandle));

        internal EventInstance(string path)
        {
            description = new EventDescription(path);
            StudioStandIn.created.Add(this);
        }

        /// <summary>The native handle, which FMOD also passes to the callback.</summary>
        public IntPtr getRaw() { return handle; }

        /// <summary>False once released and stopped: the handle is gone, as in FMOD.</summary>
        public bool isValid() { return !(released && state == PLAYBACK_STATE.STOPPED); }

        public RESULT getDescription(out EventDescription description)
        {
            description = isValid() ? this.description : null;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT start()
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            bool restart = state != PLAYBACK_STATE.STOPPED;
            state = PLAYBACK_STATE.PLAYING;
            timelineStart = Now();
            Fire(restart ? EVENT_CALLBACK_TYPE.RESTARTED : EVENT_CALLBACK_TYPE.STARTING);
            if (!restart) Fire(EVENT_CALLBACK_TYPE.STARTED);
            return RESULT.OK;
        }

        /// <summary>Stops at once (a fade-out has no length here) and fires STOPPED once.</summary>
        public RESULT stop(STOP_MODE mode)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            if (state == PLAYBACK_STATE.STOPPED) return RESULT.OK;
            state = PLAYBACK_STATE.STOPPED;
            Fire(EVENT_CALLBACK_TYPE.STOPPED);
            if (released) Fire(EVENT_CALLBACK_TYPE.DESTROYED);
            return RESULT.OK;
        }

        /// <summary>Marks the instance for destruction: it goes when it stops (at once if it is stopped).</summary>
        public RESULT release()
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            released = true;
            if (state == PLAYBACK_STATE.STOPPED) Fire(EVENT_CALLBACK_TYPE.DESTROYED);
            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = this.state;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        /// <summary>Any parameter name is accepted (no event banks to check against); it starts at 0.</summary>
        public RESULT getParameter(string name, out ParameterInstance instance)
        {
            instance = null;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            if (string.IsNullOrEmpty(name)) return RESULT.ERR_INVALID_PARAM;
            if (!parameters.TryGetValue(name, out instance))
            {
                instance = new ParameterInstance(this);
                parameters[name] = instance;
            }
            return RESULT.OK;
        }

        public RESULT setParameterValue(string name, float value)
        {
            ParameterInstance p;
            RESULT r = getParameter(name, out p);
            return r == RESULT.OK ? p.setValue(value) : r;
        }

        /// <summary>Counts cues; a sustaining instance moves on to playing.</summary>
        public RESULT triggerCue()
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            cuesTriggered++;
            if (state == PLAYBACK_STATE.SUSTAINING) state = PLAYBACK_STATE.PLAYING;
            return RESULT.OK;
        }

        /// <summary>Milliseconds played since start (unscaled game time), 0 when stopped.</summary>
        public RESULT getTimelinePosition(out int position)
        {
            position = state == PLAYBACK_STATE.STOPPED ? 0 : (int)((Now() - timelineStart) * 1000f);
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setCallback(EVENT_CALLBACK callback, EVENT_CALLBACK_TYPE callbackmask = EVENT_CALLBACK_TYPE.ALL)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            this.callback = callback;
            callbackMask = callbackmask;
            return RESULT.OK;
        }

        void Fire(EVENT_CALLBACK_TYPE type)
        {
            if (callback != null && (callbackMask & type) != 0)
                callback(type, handle, IntPtr.Zero);
        }

        static float Now() { return UnityEngine.Time.unscaledTime; }
    }

    /// <summary>
    /// Test/host-only access to the stand-in: the instances created so far, and the natural end of an
    /// event (FMOD stops a finished one-shot by itself; with no sound device a test says when).
    /// </summary>
    public static class StudioStandIn
    {
        internal static readonly List<EventInstance> created = new List<EventInstance>();

        public static IReadOnlyList<EventInstance> CreatedInstances { get { return created; } }

        public static void FinishPlaying(EventInstance instance) { instance.stop(STOP_MODE.ALLOWFADEOUT); }

        public static void Reset() { created.Clear(); }
    }
}
