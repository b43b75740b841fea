/*
 * Relays animation events by function name to a receiver and its children. Without a receiver,
 * events are dropped.
 */
using UnityEngine;

using Game;


namespace Game.UI
{
    public class TutorialUIAnimEventForwarder: MonoBehaviour
    {
        public GameObject receiver;

        public void OnAnimEvent(string funcName)
        {
            if (receiver != null)
            {
                // DontRequireReceiver means a function name with no handler causes no error.
                receiver.BroadcastMessage(funcName, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
