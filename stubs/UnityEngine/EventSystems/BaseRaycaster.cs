// Stand-in for UnityEngine.EventSystems (BaseRaycaster): base of the UI raycasters, which name their event camera.
namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract Camera eventCamera { get; }
        public override string ToString() { return "Name: " + gameObject + "\neventCamera: " + eventCamera; }
    }
}
