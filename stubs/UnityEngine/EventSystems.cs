// Stand-in for UnityEngine.EventSystems: event data, EventTrigger and its entries, and, in place of the
// player's touch (no screen here), UIInput: the launcher or a test clicks, drags and types on a UI object. As in Unity, a pointer event goes to the nearest object up the hierarchy (the target itself
// first) that handles it, and only active, enabled and interactable components answer.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        internal BaseEventData() { }
    }

    public class PointerEventData : BaseEventData
    {
        internal PointerEventData() { }

        public Vector2 position { get; set; }
        public int pointerId { get; set; } = -1;
    }

    public enum EventTriggerType
    {
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
        Drag = 5,
    }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        List<Entry> m_Delegates = new List<Entry>();

        public List<Entry> triggers { get { return m_Delegates; } set { m_Delegates = value; } }

        // the entries are copied with the object; listeners added at run time are not
        internal override void OnCloned()
        {
            List<Entry> copy = new List<Entry>();
            foreach (Entry e in m_Delegates) copy.Add(new Entry { eventID = e.eventID });
            m_Delegates = copy;
        }

        internal bool Handles(EventTriggerType type)
        {
            return m_Delegates.Exists(e => e.eventID == type);
        }

        internal void Execute(EventTriggerType type, BaseEventData data)
        {
            foreach (Entry e in m_Delegates.ToArray())
                if (e.eventID == type && e.callback != null) e.callback.Invoke(data);
        }
    }

    /// <summary>
    /// The pointer and keyboard of the UI, driven by the launcher or a test. Each call acts at once, as the
    /// event system does in the frame the touch happens; a listener's exception is logged, as Unity does.
    /// </summary>
    public static class UIInput
    {
        /// <summary>
        /// A tap: pointer down, up and click on the target. The click goes to the nearest Button (onClick)
        /// or Toggle (flips isOn) or EventTrigger with a PointerClick entry. True when anything answered.
        /// </summary>
        public static bool Click(GameObject target)
        {
            if (target == null || !target.activeInHierarchy) return false;
            bool down = Send(target, EventTriggerType.PointerDown);
            bool up = Send(target, EventTriggerType.PointerUp);
            return Send(target, EventTriggerType.PointerClick) || down || up;
        }

        /// <summary>
        /// A drag: pointer down on the target's screen point, a move of (dx, dy) screen pixels, and up there;
        /// each goes to the nearest handler from the target up. True when anything answered.
        /// </summary>
        public static bool Drag(GameObject target, Vector2 delta)
        {
            Func<bool> lift = Press(target, delta);
            return lift != null && lift();
        }

        /// <summary>
        /// A drag whose finger stays down: pointer down on the target's screen point and a move of (dx, dy).
        /// The function returned lifts it there (pointer up) and tells whether anything answered; null when the
        /// target is not active.
        /// </summary>
        public static Func<bool> Press(GameObject target, Vector2 delta)
        {
            if (target == null || !target.activeInHierarchy) return null;
            Vector2 from = ScreenPoint(target.transform);
            bool down = Send(target, EventTriggerType.PointerDown, from);
            bool drag = Send(target, EventTriggerType.Drag, from + delta);
            return () => Send(target, EventTriggerType.PointerUp, from + delta) | down | drag;
        }

        // where the object is seen: its position through the camera of its canvas (none: an overlay canvas,
        // where screen and world coincide)
        static Vector2 ScreenPoint(Transform target)
        {
            Camera cam = null;
            for (Transform t = target; t != null && cam == null; t = t.parent)
            {
                Canvas canvas = t.gameObject.GetComponent<Canvas>();
                if (canvas != null) cam = canvas.worldCamera;
            }
            return cam == null ? (Vector2)target.position : (Vector2)cam.WorldToScreenPoint(target.position);
        }

        /// <summary>Types text into the nearest InputField up from the target, replacing its text.</summary>
        public static bool Type(GameObject target, string text)
        {
            if (target == null || !target.activeInHierarchy) return false;
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                InputField field = t.gameObject.GetComponent<InputField>();
                if (field != null && field.IsInteractable())
                {
                    field.text = text;
                    return true;
                }
            }
            return false;
        }

        // Unity's rule: the event goes to the first object, from the target up, that has a handler for it
        // (an enabled EventTrigger handles every pointer event; an enabled Selectable handles down and up,
        // a Button or Toggle also the click), and to every handler on that object.
        static bool Send(GameObject target, EventTriggerType type, Vector2 position = default(Vector2))
        {
            if (target == null || !target.activeInHierarchy) return false;
            PointerEventData data = new PointerEventData { position = position };
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                GameObject go = t.gameObject;
                EventTrigger trigger = go.GetComponent<EventTrigger>();
                if (trigger != null && !trigger.isActiveAndEnabled) trigger = null;
                List<Selectable> selectables = new List<Selectable>();
                foreach (Selectable s in go.GetComponents<Selectable>())
                    if (s.isActiveAndEnabled && type != EventTriggerType.Drag && (type != EventTriggerType.PointerClick || s is Button || s is Toggle)) selectables.Add(s);
                if (trigger == null && selectables.Count == 0) continue;

                bool acted = false;
                if (trigger != null && trigger.Handles(type))
                {
                    Guard(() => trigger.Execute(type, data));
                    acted = true;
                }
                if (type == EventTriggerType.PointerClick)
                    foreach (Selectable s in selectables)
                    {
                        if (!s.IsInteractable()) continue;
                        Button button = s as Button;
                        Toggle toggle = s as Toggle;
                        if (button != null) Guard(() => button.onClick.Invoke());
                        else Guard(() => toggle.isOn = !toggle.isOn);
                        acted = true;
                    }
                return acted;
            }
            return false;
        }

        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
