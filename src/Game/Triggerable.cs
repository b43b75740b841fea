using UnityEngine;
using UnityEngine.Events;

namespace Game
{
    /// <summary>
    /// Something a character animation can set off (a prop, an effect): Trigger runs the actions
    /// wired to onTrigger in the editor.
    /// </summary>
    public class Triggerable : MonoBehaviour
    {
        public UnityEvent onTrigger = new UnityEvent();

        public void Trigger()
        {
            onTrigger.Invoke();
        }
    }
}
