// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems) and TextMesh Pro (TMPro):
// only the members the game calls; the host clicks a Button with onClick.Invoke() and taps an EventTrigger with OnPointerDown/Up.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action call) => listeners.Add(call);
        public void Invoke() => listeners.ToList().ForEach(call => call());
    }

    public class UnityEvent<T>
    {
        private readonly List<Action<T>> listeners = new List<Action<T>>();
        public void AddListener(Action<T> call) => listeners.Add(call);
        public void Invoke(T arg) => listeners.ToList().ForEach(call => call(arg));
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        /// <summary>
        /// Starts as all zeros, transparent black, while Unity's Image starts white.
        /// </summary>
        public Color color;
        public Sprite sprite;
    }

    public class Button : Component
    {
        public UnityEvent onClick = new UnityEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType { PointerDown = 2, PointerUp = 3 }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData { }

    public class EventTrigger : Component
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        public void OnPointerDown(PointerEventData data) => Fire(EventTriggerType.PointerDown, data);
        public void OnPointerUp(PointerEventData data) => Fire(EventTriggerType.PointerUp, data);

        private void Fire(EventTriggerType type, BaseEventData data) =>
            triggers.Where(e => e.eventID == type).ToList().ForEach(e => e.callback.Invoke(data));
    }
}

namespace TMPro
{
    // shows what a player would see: prints its object's name and text when the text changes
    public class TMP_Text : UnityEngine.Component
    {
        private string shown = "";
        public float fontSize = 36;

        public string text
        {
            get => shown;
            set
            {
                if (value != shown)
                    UnityEngine.Debug.Log("[" + gameObject.name + "] " + value);
                shown = value;
            }
        }
    }
}
