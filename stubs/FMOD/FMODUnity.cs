// Stand-in for the FMOD Unity integration (FMODUnity): RuntimeManager makes event instances by path; emitters and listeners are components that keep their state.
using System;
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    /// <summary>Thrown for an empty event path, as FMOD does for an event it can't find.</summary>
    public class EventNotFoundException : Exception
    {
        public EventNotFoundException(string path) : base("FMOD Studio event not found '" + path + "'") { }
    }

    /// <summary>Marks a string field as an event path (inspector only).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute { }

    public static class RuntimeManager
    {
        /// <summary>Any non-empty path is an event (there are no banks to look it up in).</summary>
        public static EventInstance CreateInstance(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new EventNotFoundException(path);
            return new EventInstance(path);
        }
    }

    /// <summary>Plays one event for its GameObject; parameters set before Play are applied on Play.</summary>
    public class StudioEventEmitter : MonoBehaviour
    {
        [EventRef]
        public string Event = "";

        EventInstance instance;
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public void Play()
        {
            if (string.IsNullOrEmpty(Event)) return;
            if (instance == null || !instance.isValid()) instance = RuntimeManager.CreateInstance(Event);
            foreach (KeyValuePair<string, float> p in parameters) instance.setParameterValue(p.Key, p.Value);
            instance.start();
        }

        public void Stop()
        {
            if (instance != null && instance.isValid()) instance.stop(STOP_MODE.ALLOWFADEOUT);
        }

        public bool IsPlaying()
        {
            if (instance == null || !instance.isValid()) return false;
            PLAYBACK_STATE state;
            instance.getPlaybackState(out state);
            return state != PLAYBACK_STATE.STOPPED;
        }

        public void SetParameter(string name, float value)
        {
            parameters[name] = value;
            if (instance != null && instance.isValid()) instance.setParameterValue(name, value);
        }

        void OnDestroy()
        {
            if (instance != null && instance.isValid())
            {
                instance.stop(STOP_MODE.IMMEDIATE);
                instance.release();
            }
        }
    }

    /// <summary>The 3D audio listener; nothing to hear here.</summary>
    public class StudioListener : MonoBehaviour { }
}
