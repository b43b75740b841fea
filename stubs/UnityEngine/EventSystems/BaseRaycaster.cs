// Stand-in for UnityEngine.EventSystems (BaseRaycaster): base of the UI raycasters; keeps its camera and ordering settings.
namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority { get { return int.MinValue; } }
        public virtual int renderOrderPriority { get { return int.MinValue; } }
        public override string ToString() { return "Name: " + gameObject + "\neventCamera: " + eventCamera; }
    }
}
