/*
 * Wraps FMOD Studio playback for the game. Initialize fills per-event pools of pre-created
 * instances from the inspector table, and GetEvent hands one out wrapped in ParamEventInstance,
 * which caches parameter handles and starts, stops or cues it. A pooled instance becomes free
 * again when FMOD reports it stopped, through a native callback. Volume goes to a master snapshot
 * owned either here or by BootVolumeControl, and is saved to PlayerPrefs. The static audioEnabled
 * flag makes most entry points return at once, and Initialize must run before events are requested
 * or volumes set, since it creates the pools and the snapshot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace App
{
    public class FMODManager : MonoBehaviour
    {
        /// <summary>
        /// Used when nothing is saved yet and when TurnSfxOn or TurnMusicOn switches sound on;
        /// BootVolumeControl reads it at boot as well.
        /// </summary>
        public const float defaultSoundLevel = 0.8f;
        public static readonly string SfxVolumePlayerPrefsKey = "SfxVolume";
        public static readonly string BgmVolumePlayerPrefsKey = "BgmVolume";

        /// <summary>
        /// When false, Awake destroys the child objects and leaves the lists unset, and most
        /// methods return immediately with nothing, null, 0 or false.
        /// </summary>
        public static bool audioEnabled = true;

        public Vector3 gizmoPosition = new Vector3(-400, -100, 0);
        public float gizmoGap = 30;

        [SerializeField]
        public EventInstancePoolSetup eventInstancePoolSetup;
        /// <summary>
        /// Holds instances started through ParamEventInstance.Start, each for two seconds, added by
        /// DisplayGizmoAndKill and removed by DelayGizmoKill.
        /// </summary>
        List<FMOD.Studio.EventInstance> soundEventList;

        /// <summary>
        /// Holds long-lived events keyed by event name, at most one per name, created by
        /// GetStaticEvent or TriggerStaticEvent and dropped by RemoveStaticEvent or Cleanup.
        /// </summary>
        Dictionary<string, ParamEventInstance> staticEvents;

        EventInstancePool eventInstancePool;

        /// <summary>
        /// Set by Initialize only when BootVolumeControl is absent; in that case the volume setters
        /// write its parameters.
        /// </summary>
        public ParamEventInstance masterSnapshot;
        public static int instanceCount = 0;

        /// <summary>
        /// Pairs one pooled instance with cached parameter handles. Its eventInstance is null when
        /// audio is off, when the name has no pool, or when every instance in that pool is busy;
        /// every method then does nothing and returns null, 0 or false.
        /// </summary>
        public class ParamEventInstance
        {
            public FMOD.Studio.EventInstance eventInstance;
            Dictionary<string,FMOD.Studio.ParameterInstance> parameters;
            bool spatial;

            public ParamEventInstance(string eventName)
            {
                if (!audioEnabled)
                    return;

                // Draws from the manager's pool through StaticGameData.FMODManager, so that
                // reference must point at an initialized manager.
                eventInstance = StaticGameData.FMODManager.GetEventInstance(eventName);
                parameters = new Dictionary<string, FMOD.Studio.ParameterInstance>();
            }

            public bool Orientational
            {
                get
                {
                    return spatial;
                }
                set
                {
                    spatial = value;
                }
            }

            /// <summary>
            /// Looks up a parameter handle once and caches it by name. A name the event lacks,
            /// where getParameter does not return OK, is not cached and is looked up again on the
            /// next call. Returns this for chaining.
            /// </summary>
            public ParamEventInstance SetParameter(string paramName, float value)
            {
                if (!audioEnabled || eventInstance == null)
                    return null;

                if (parameters.ContainsKey(paramName))
                {
                    parameters[paramName].setValue(value);
                }
                else
                {
                    FMOD.Studio.ParameterInstance pi;

                    FMOD.RESULT result = eventInstance.getParameter(paramName, out pi);

                    if (result == FMOD.RESULT.OK)
                    {
                        pi.setValue(value);
                        parameters.Add(paramName, pi);
                    }
                }

                return this;
            }

            /// <summary>
            /// Reads only the cache, so a parameter never set through SetParameter reads as 0 even
            /// if the event has it.
            /// </summary>
            public float GetParameter(string paramName)
            {
                if (!audioEnabled || eventInstance == null)
                    return 0;

                float param = 0;

                if (parameters.ContainsKey(paramName))
                {
                    FMOD.Studio.ParameterInstance pi = parameters[paramName];
                    pi.getValue(ref param);
                }

                return param;
            }

            /// <summary>
            /// Orientation is applied before start, so the first playback already uses the right
            /// ScreenPosition value.
            /// </summary>
            public ParamEventInstance Start()
            {
                if (!audioEnabled || eventInstance == null)
                    return null;

                if (Orientational)
                    SetOrientation();

                eventInstance.start();
                // Lists the instance in soundEventList for 2 seconds; the pool slot itself is
                // freed only by the STOPPED callback.
                StaticGameData.FMODManager.DisplayGizmoAndKill(eventInstance, 2);

                return this;
            }

            public void Stop(bool immediate = true)
            {
                if (!audioEnabled || eventInstance == null)
                    return;

                // Cuts the event off at once by default; passing false lets FMOD play the event's
                // fade-out.
                eventInstance.stop(immediate ? FMOD.Studio.STOP_MODE.IMMEDIATE : FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }

            public bool IsPlaying()
            {
                if (!audioEnabled || eventInstance == null)
                    return false;

                FMOD.Studio.PLAYBACK_STATE state;
                FMOD.RESULT result = eventInstance.getPlaybackState(out state);

                if (result == FMOD.RESULT.OK)
                {
                    // STARTING counts as playing, so an event that was just started is not
                    // reported idle; a failed state query reads as not playing.
                    return state == FMOD.Studio.PLAYBACK_STATE.PLAYING || state == FMOD.Studio.PLAYBACK_STATE.STARTING;
                }

                return false;
            }

            public void TriggerCue()
            {
                if (!audioEnabled || eventInstance == null)
                    return;

                // RemoveStaticEvent calls this first and stops the event later, after its delay.
                eventInstance.triggerCue();
            }

            public void DelayEventStart(float delay = 1.0f)
            {
                if (!audioEnabled || eventInstance == null)
                    return;

                // Runs the wait as a coroutine on the manager, because this class is not a
                // MonoBehaviour and cannot start one itself.
                StaticGameData.FMODManager.DelayEventStart(this, delay);
            }

            ParamEventInstance SetOrientation()
            {
                var orientation = UI.UIManager.Instance.CurrentOrientation;

                // Landscape left or right gives ScreenPosition 0; portrait, face up, face down and
                // unknown give 1.
                switch (orientation)
                {
                    case DeviceOrientation.LandscapeLeft:
                    case DeviceOrientation.LandscapeRight:
                        SetParameter("ScreenPosition", 0);
                        break;
                    default:
                        SetParameter("ScreenPosition", 1);
                        break;
                }

                return this;
            }
        }

        /// <summary>
        /// Waits delay seconds and then starts the event; audioEnabled is checked only when the
        /// coroutine begins.
        /// </summary>
        IEnumerator DelayStart(ParamEventInstance ev, float delay)
        {
            if (!audioEnabled)
                yield break;

            yield return new WaitForSeconds(delay);
            ev.Start();
        }

        /// <summary>
        /// Takes the instance back out of soundEventList after delay seconds. List.Remove drops
        /// only the first equal entry, so an instance started twice within the window leaves the
        /// list only after both timers run.
        /// </summary>
        IEnumerator DelayGizmoKill(FMOD.Studio.EventInstance ev, float delay)
        {
            if (!audioEnabled)
                yield break;

            yield return new WaitForSeconds(delay);
            soundEventList.Remove(ev);
        }

        void DelayEventStart(ParamEventInstance ev, float delay)
        {
            if (!audioEnabled)
                return;

            StartCoroutine(DelayStart(ev, delay));
        }

        void DisplayGizmoAndKill(FMOD.Studio.EventInstance ev, float delay)
        {
            if (!audioEnabled)
                return;

            soundEventList.Add(ev);
            StartCoroutine(DelayGizmoKill(ev, delay));
        }

        // Use this for initialization
        void Awake()
        {
            if (!audioEnabled)
            {
                // Destroy children GameObjects with FMOD StudioEventEmitters
                int childCount = transform.childCount;
                // childCount is read once and Destroy takes effect at the end of the frame, so
                // GetChild(i) still walks every original child.
                for (int i = 0; i < childCount; i++)
                {
                    Destroy(transform.GetChild(i).gameObject);
                }
                return;
            }

            soundEventList = new List<FMOD.Studio.EventInstance>();
            staticEvents = new Dictionary<string, ParamEventInstance>();
        }

        void Start()
        {
            
        }

        void OnDestroy()
        {
            // Releases every pooled instance when the manager goes away; nulling the field keeps a
            // later call from releasing them again.
            if (eventInstancePool != null)
            {
                eventInstancePool.CleanUp();
                eventInstancePool = null;
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (!audioEnabled)
                return;

            // Drives MusicController's per-frame update from this component's loop.
            if (MusicController.Get() != null)
            {
                MusicController.Get().Update();
            }
        }

        public void Initialize()
        {
            if (!audioEnabled)
                return;

            AllocateEventInstancePools();

            if (BootVolumeControl.Instance == null)
            {
                // The snapshot comes from the pool, so snapshot:/VolumeControl needs an entry in
                // eventInstancePoolSetup. Without one, masterSnapshot holds no instance and volume
                // writes have no effect.
                masterSnapshot = GetEvent("snapshot:/VolumeControl");
                masterSnapshot.Start();
            }

            // Use this only to adjust volume levels for commands that goes to FMOD directly like Play and Stop
            if (PlayerPrefs.HasKey(SfxVolumePlayerPrefsKey))
            {
                SetSFXVolume(PlayerPrefs.GetFloat(SfxVolumePlayerPrefsKey));
            }
            else
            {
                // With no saved value the default is applied and, through SetSFXVolume, saved as
                // well; the music branch below behaves the same way.
                SetSFXVolume(defaultSoundLevel);
            }

            if (PlayerPrefs.HasKey(BgmVolumePlayerPrefsKey))
            {
                SetMusicVolume(PlayerPrefs.GetFloat(BgmVolumePlayerPrefsKey));
            }
            else
            {
                SetMusicVolume(defaultSoundLevel);
            }
            
            // Keeps the manager across scene loads; this line is not reached when audio is off.
            DontDestroyOnLoad(this);
        }

        void AllocateEventInstancePools()
        {
            eventInstancePool = new EventInstancePool();

            // Each key is an event path and each value is the number of instances to pre-create;
            // entries with an empty key are skipped.
            foreach (KeyValuePair<string, int> kvp in eventInstancePoolSetup)
            {
                if (kvp.Key.Length > 0)
                {
                    eventInstancePool.AllocatePoolForEventID(kvp.Key, kvp.Value);
                }
            }
        }

        public void Cleanup()
        {
            if (!audioEnabled)
                return;

            // Drops the references only. The instances are not stopped here, and their pool slots
            // stay busy until FMOD reports them stopped.
            staticEvents.Clear();
        }

        public void SetSFXVolume(float volume)
        {
            if (!audioEnabled)
                return;

            // When BootVolumeControl exists it owns the snapshot, so the change goes there instead
            // of to masterSnapshot.
            if (BootVolumeControl.Instance == null)
            {
                masterSnapshot.SetParameter("SFX Volume", volume);
            }
            else
            {
                BootVolumeControl.Instance.SetSFXVolume(volume);
            }

            PlayerPrefs.SetFloat(SfxVolumePlayerPrefsKey, volume);
            // Saved on every change, so BootVolumeControl.Awake and Initialize pick the value up
            // on the next start.
            PlayerPrefs.Save();
        }

        public void TurnSfxOn (bool on)
        {
            // Switching on restores 0.8 rather than any earlier custom level; switching off writes
            // 0.
            SetSFXVolume (on ? defaultSoundLevel : 0.0f);
        }

        public void SetMusicVolume(float volume)
        {
            if (!audioEnabled)
                return;

            if (BootVolumeControl.Instance == null)
            {
                masterSnapshot.SetParameter("Music Volume", volume);
            }
            else
            {
                BootVolumeControl.Instance.SetMusicVolume(volume);
            }

            PlayerPrefs.SetFloat(BgmVolumePlayerPrefsKey, volume);
            PlayerPrefs.Save();
        }

        public void TurnMusicOn(bool on)
        {
            SetMusicVolume (on ? defaultSoundLevel : 0.0f);
        }

        public float GetSFXVolume()
        {
            // Reads the saved value, not the snapshot; with no key saved, PlayerPrefs returns 0.
            return PlayerPrefs.GetFloat(SfxVolumePlayerPrefsKey);
        }

        public float GetMusicVolume()
        {
            return PlayerPrefs.GetFloat(BgmVolumePlayerPrefsKey);
        }

        protected FMOD.Studio.EventInstance GetEventInstance(string eventName)
        {
            return eventInstancePool.GetEventInstance(eventName);
        }

        /// <summary>
        /// Plays and forgets: the wrapper is not kept, and the pooled instance frees its slot when
        /// it stops.
        /// </summary>
        public void TriggerEvent(string eventName, bool orientational = false)
        {
            if (audioEnabled)
            {
                ParamEventInstance ev = GetEvent(eventName);
                ev.Orientational = orientational;
                if (ev != null)
                    ev.Start();
            }
        }

        public ParamEventInstance GetEvent(string eventName)
        {
            if (!audioEnabled)
                return null;

            return new ParamEventInstance(eventName);
        }

        // Event instance which exist while the game is running
        public ParamEventInstance GetStaticEvent(string eventName)
        {
            if (!audioEnabled)
                return null;

            // Returns the existing wrapper for a name, or creates and caches one without starting
            // it, unlike TriggerStaticEvent.
            if (staticEvents.ContainsKey(eventName))
            {
                return staticEvents[eventName];
            }
            else
            {
                ParamEventInstance ev = new ParamEventInstance(eventName);
                staticEvents.Add(eventName, ev);
                return ev;
            }
        }

        // Event instance which exist while the game is running
        public void TriggerStaticEvent(string eventName)
        {
            if (!audioEnabled)
                return;

            // A name that is already present is neither restarted nor replaced, so repeated
            // triggers play it once.
            if (!staticEvents.ContainsKey(eventName))
            {
                ParamEventInstance ev = new ParamEventInstance(eventName);
                staticEvents.Add(eventName, ev);
                ev.Start();
            }
        }

        // Event instance which exist while the game is running
        public void RemoveStaticEvent(string eventName, float delay = 0.5f)
        {
            if (!audioEnabled)
                return;

            // Cues the event now, while the stop and removal happen delay seconds later in
            // DelayStaticEventRemove.
            if (staticEvents.ContainsKey(eventName))
            {
                ParamEventInstance ev = staticEvents[eventName];
                ev.TriggerCue();
            }

            // Scheduled even when the name is absent. The lookup is repeated after the wait, so
            // whatever entry holds the name at that moment is stopped and removed.
            StartCoroutine(DelayStaticEventRemove(eventName, delay));
        }

        IEnumerator DelayStaticEventRemove(string eventName, float delay)
        {
            yield return new WaitForSeconds(delay);

            if (staticEvents.ContainsKey(eventName))
            {
                ParamEventInstance ev = staticEvents[eventName];
                ev.Stop();
                staticEvents.Remove(eventName);
            }
        }

        [System.Serializable]
        public class EventInstancePoolSetup : SerializableDictionaryBase<string, int> { }

        /// <summary>
        /// Maps each event path to a fixed list of pre-created instances. Lists never grow, so
        /// requests beyond a pool's size get null.
        /// </summary>
        public class EventInstancePool
        {
            Dictionary<string, List<EventInstancePoolObject>> eventInstancePools;

            public EventInstancePool()
            {
                eventInstancePools = new Dictionary<string, List<EventInstancePoolObject>>();
            }

            public void AllocatePoolForEventID(string eventID, int amount)
            {
                // Allocating an ID again releases its old instances first, so the ID ends up with
                // exactly amount fresh ones.
                if (eventInstancePools.ContainsKey(eventID))
                {
                    ReleasePoolForEventID(eventID);
                }

                eventInstancePools.Add(eventID, new List<EventInstancePoolObject>());

                for (int i = 0; i < amount; i++)
                {
                    FMOD.Studio.EventInstance eventInstance = FMODUnity.RuntimeManager.CreateInstance(eventID);
                    EventInstancePoolObject poolObject = new EventInstancePoolObject(eventInstance);
                    eventInstancePools[eventID].Add(poolObject);
                }
            }

            public void ReleasePoolForEventID(string eventID)
            {
                List<EventInstancePoolObject> pool;
                if (eventInstancePools.TryGetValue(eventID, out pool))
                {
                    // Release event instances
                    for (int i = 0; i < pool.Count; i++)
                    {
                        pool[i].eventInstance.release();
                    }

                    pool.Clear();
                    eventInstancePools.Remove(eventID);
                }
            }

            public FMOD.Studio.EventInstance GetEventInstance(string eventID)
            {
                List<EventInstancePoolObject> pool = null;

                // Scans for the first free entry and marks it busy. Example: with three entries
                // and the first two busy, the third is returned; a fourth call before any stop
                // returns null, as does an unknown ID.
                if (eventInstancePools.TryGetValue(eventID, out pool))
                {
                    // Return event instance to the 1st unused pool element
                    for (int i = 0; i < pool.Count; i++)
                    {
                        EventInstancePoolObject poolObject = pool[i];

                        if (poolObject.inUse == false)
                        {
                            poolObject.inUse = true;
                            return poolObject.eventInstance;
                        }
                    }
                }

                return null;
            }

            public void CleanUp()
            {
                // Releases and empties every list but keeps the keys, so later requests find empty
                // pools and get null.
                foreach (KeyValuePair<string, List<EventInstancePoolObject>> kvp in eventInstancePools)
                {
                    List<EventInstancePoolObject> pool = kvp.Value;

                    // Release event pool instances
                    for (int i = 0; i < pool.Count; i++)
                    {
                        pool[i].eventInstance.release();
                    }

                    pool.Clear();
                }
            }

            public class EventInstancePoolObject
            {
                /// <summary>
                /// A single static delegate is kept reachable so the garbage collector cannot
                /// reclaim it while FMOD holds its native pointer.
                /// </summary>
                static readonly FMOD.Studio.EVENT_CALLBACK staticEventCallback = new FMOD.Studio.EVENT_CALLBACK(OnStaticEventCallback);
                /// <summary>
                /// Maps the raw handle, which is all a native callback receives, back to its pool
                /// object; the lock covers access from both the constructors and the callback.
                /// </summary>
                static readonly Dictionary<System.IntPtr, EventInstancePoolObject> poolObjects = new Dictionary<System.IntPtr, EventInstancePoolObject>();

                FMOD.Studio.EVENT_CALLBACK eventCallback;
                public FMOD.Studio.EventInstance eventInstance;
                public bool inUse;

                /// <summary>
                /// The attribute lets native code call this static method in ahead-of-time compiled
                /// builds.
                /// </summary>
                [AOT.MonoPInvokeCallback(typeof(FMOD.Studio.EVENT_CALLBACK))]
                static FMOD.RESULT OnStaticEventCallback(FMOD.Studio.EVENT_CALLBACK_TYPE callbackType, System.IntPtr eventInstance, System.IntPtr parameter)
                {
                    EventInstancePoolObject poolObject;
                    lock (poolObjects)
                    {
                        // A handle with no registered object is acknowledged and otherwise
                        // ignored.
                        if (!poolObjects.TryGetValue(eventInstance, out poolObject))
                            return FMOD.RESULT.OK;
                    }
                    return poolObject.OnEventCallback(callbackType, eventInstance, parameter);
                }

                public EventInstancePoolObject(FMOD.Studio.EventInstance eventInstance)
                {
                    this.eventInstance = eventInstance;

                    eventCallback = staticEventCallback;
                    lock (poolObjects)
                    {
                        poolObjects[eventInstance.getRaw()] = this;
                    }

                    // Only STOPPED is subscribed, so both natural endings and stop calls give the
                    // slot back.
                    eventInstance.setCallback(eventCallback, FMOD.Studio.EVENT_CALLBACK_TYPE.STOPPED);

                    inUse = false;
                }

                [AOT.MonoPInvokeCallback(typeof(FMOD.Studio.EVENT_CALLBACK))]
                public FMOD.RESULT OnEventCallback(FMOD.Studio.EVENT_CALLBACK_TYPE callbackType, System.IntPtr eventInstance, System.IntPtr parameter)
                {
                    // Frees the slot for GetEventInstance and stops the event. The instance is not
                    // released, so it can be started again.
                    inUse = false;

					this.eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);

                    return FMOD.RESULT.OK;
                }
            }
        }
    }
}
