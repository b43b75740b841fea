// Stand-in for UnityEngine.EventSystems (BaseEventData, PointerEventData): plain event records; they keep what they are given.

namespace UnityEngine.EventSystems
{
    public abstract class AbstractEventData
    {
    }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
            eligibleForClick = false;
            position = Vector2.zero;
            delta = Vector2.zero;
            useDragThreshold = true;
            button = InputButton.Left;
        }

        /// <summary>
        /// These four have no setter, so they stay null here. In Unity, pointerEnter, pointerDrag
        /// and pointerPress can be set.
        /// </summary>
        public GameObject pointerEnter { get; }
        public GameObject pointerDrag { get; }
        public GameObject pointerPress { get; }
        public bool eligibleForClick { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public bool useDragThreshold { get; set; }
        public InputButton button { get; set; }
        public Camera pressEventCamera { get; }
        public override string ToString()
        {
            return "<b>Position</b>: " + position + "\n<b>delta</b>: " + delta + "\n<b>eligibleForClick</b>: " + eligibleForClick
                + "\n<b>pointerEnter</b>: " + pointerEnter + "\n<b>pointerPress</b>: " + pointerPress + "\n<b>pointerDrag</b>: " + pointerDrag
                + "\n<b>Use Drag Threshold</b>: " + useDragThreshold;
        }
    }
}
