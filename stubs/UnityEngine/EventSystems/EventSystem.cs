// Stand-in for UnityEngine.EventSystems (EventSystem, EventTrigger): the current event system and selection; nothing is drawn, so no pointer is over UI.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();

        public static EventSystem current
        {
            get { return systems.Count > 0 ? systems[0] : null; }
        }

        GameObject m_CurrentSelected;
        bool m_SelectionGuard;

        /// <summary>
        /// It has no setter and stays null here, whereas Unity's firstSelectedGameObject can be
        /// set.
        /// </summary>
        public GameObject firstSelectedGameObject { get; }
        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
        public bool alreadySelecting { get { return m_SelectionGuard; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            systems.Add(this);
        }
        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard) { Debug.LogError("Attempting to select " + selected + "while already selecting an object."); return; }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected) return;
                GameObject old = m_CurrentSelected;
                if (old != null) foreach (IDeselectHandler h in old.GetComponents<IDeselectHandler>()) h.OnDeselect(pointer);
                m_CurrentSelected = selected;
                if (selected != null) foreach (ISelectHandler h in selected.GetComponents<ISelectHandler>()) h.OnSelect(pointer);
            }
            finally { m_SelectionGuard = false; }
        }

        // No UI is laid out or drawn here, so a pointer is never found over a UI object.
        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }
        public bool IsPointerOverGameObject(int pointerId) { return false; }

        public override string ToString() { return "<b>Selected:</b>" + currentSelectedGameObject; }
    }

    public enum EventTriggerType
    {
        PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, Select = 9,
        Deselect = 10, BeginDrag = 13, EndDrag = 14
    }

    /// <summary>
    /// This stub implements no OnPointerClick, so entries of type PointerClick (the default eventID
    /// of Entry) never run. Unity's EventTrigger handles PointerClick and more event types.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
        IBeginDragHandler, IDragHandler, IEndDragHandler, ISelectHandler, IDeselectHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] List<Entry> m_Delegates;

        public List<Entry> triggers
        {
            get { if (m_Delegates == null) m_Delegates = new List<Entry>(); return m_Delegates; }
        }

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry e in triggers.ToArray())
                if (e.eventID == id && e.callback != null) e.callback.Invoke(eventData);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { Execute(EventTriggerType.PointerEnter, eventData); }
        public virtual void OnPointerExit(PointerEventData eventData) { Execute(EventTriggerType.PointerExit, eventData); }
        public virtual void OnDrag(PointerEventData eventData) { Execute(EventTriggerType.Drag, eventData); }
        public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
        public virtual void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
        public virtual void OnSelect(BaseEventData eventData) { Execute(EventTriggerType.Select, eventData); }
        public virtual void OnDeselect(BaseEventData eventData) { Execute(EventTriggerType.Deselect, eventData); }
        public virtual void OnBeginDrag(PointerEventData eventData) { Execute(EventTriggerType.BeginDrag, eventData); }
        public virtual void OnEndDrag(PointerEventData eventData) { Execute(EventTriggerType.EndDrag, eventData); }
    }
}
