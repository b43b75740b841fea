using UnityEngine;
using System.Collections.Generic;

namespace Util
{
    /// <summary>
    /// A class to contain events by name.  You can trigger the events from anywhere.
    /// </summary>
    public class SimpleEventManager : MonoBehaviour
    {
        private Dictionary<string, UnityEngine.Events.UnityEvent> eventDictionary;
        private static SimpleEventManager eventManager;

        /// <summary>
        /// Created on first access and kept across scene loads. An instance placed in a scene by
        /// hand never calls Init, so its dictionary stays null.
        /// </summary>
        public static SimpleEventManager Instance
        {
            get
            {
                // Uses Unity's overloaded bool test, so a destroyed manager is recreated too.
                if (!eventManager)
                {
                    GameObject go = new GameObject("SimpleEventManager");
                    eventManager = go.AddComponent<SimpleEventManager>();
                    eventManager.Init();
                    DontDestroyOnLoad(go);
                }
                return eventManager;
            }
        }

        private void Init()
        {
            if (eventDictionary == null)
            {
                eventDictionary = new Dictionary<string, UnityEngine.Events.UnityEvent>();
            }
        }

        /// <summary>
        /// Client wants to listen for a particular event.
        /// </summary>
        /// <param name="eventName">Event to listen for.</param>
        /// <param name="listener">Method to invoke when the event is triggered.</param>
        public void StartListening(string eventName, UnityEngine.Events.UnityAction listener)
        {
            // A null listener is ignored rather than stored.
            if (listener == null)
            {
                return;
            }

            UnityEngine.Events.UnityEvent thisEvent = null;
            if (eventDictionary.TryGetValue(eventName, out thisEvent))
            {
                thisEvent.AddListener(listener);
            }
            else
            {
                thisEvent = new UnityEngine.Events.UnityEvent();
                thisEvent.AddListener(listener);
                // The UnityEvent for a name is made on first listen and never removed, even after
                // its last listener stops.
                eventDictionary.Add(eventName, thisEvent);
            }
        }

        /// <summary>
        /// Client no longer wants to listen for this event.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="listener">Method to remove from the dictionary.</param>
        public void StopListening(string eventName, UnityEngine.Events.UnityAction listener)
        {
            if (listener == null)
            {
                return;
            }

            UnityEngine.Events.UnityEvent thisEvent = null;
            if (eventDictionary.TryGetValue(eventName, out thisEvent))
            {
                thisEvent.RemoveListener(listener);
            }
        }

        /// <summary>
        /// Trigger an event.
        /// </summary>
        /// <param name="eventName">Event to trigger.</param>
        public void TriggerEvent(string eventName)
        {
            UnityEngine.Events.UnityEvent thisEvent = null;
            // Triggering a name nobody has listened to does nothing.
            if (eventDictionary.TryGetValue(eventName, out thisEvent))
            {
                thisEvent.Invoke();
            }
        }
    }
}
