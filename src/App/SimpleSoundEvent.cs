/*
 * Unity component that holds an FMOD event path, chosen in the editor through EventRef, along with
 * one parameter name and value for that event.
 */
using UnityEngine;
using System.Collections;

namespace App {
    public class SimpleSoundEvent : MonoBehaviour {

        [FMODUnity.EventRef]
        public string eventName = "event:/";
        public string paramName = "Parameter";
        public float paramValue;

        FMOD.Studio.EventInstance fmodEvent;

        void Awake() { }

        void Start() { }

        IEnumerator DelayStart() {
            yield break;
        }

        void OnEnable() {
        }

        void OnDestroy() { }

        void OnDisable() {
        }
    }
}
