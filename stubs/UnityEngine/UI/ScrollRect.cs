// Stand-in for UnityEngine.UI (ScrollRect): a scroll view whose position can be set; nothing scrolls here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public float verticalNormalizedPosition { set { } }
    }
}
