// Stand-in for Unity's UnityEngine.UI, .Events and .EventSystems (not the engine): widgets hold their state and raise their events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 a);
    public delegate void UnityAction<T0, T1>(T0 a, T1 b);

    public abstract class UnityEventBase
    {
        protected List<Delegate> calls = new List<Delegate>();
        public void RemoveAllListeners() => calls.Clear();
        // Instantiate's copy: listeners whose target is in the template point at its copy.
        internal UnityEventBase Clone(Func<object, object> map)
        {
            var e = (UnityEventBase)MemberwiseClone();
            // Unity's Instantiate copies only persistent, serialized listeners, so listeners added
            // with AddListener are lost on the copy; this stub keeps them and rebinds those aimed
            // at the template.
            e.calls = calls.Select(d => d.Target is Object t && map(t) != (object)t ? Delegate.CreateDelegate(d.GetType(), map(t), d.Method) : d).ToList();
            return e;
        }
    }
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction a) => calls.Add(a);
        public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
    }
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> a) => calls.Add(a);
        public void Invoke(T0 v) { foreach (UnityAction<T0> a in calls.ToArray()) a(v); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }
    public class Text : Graphic { public string text = ""; public FontStyle fontStyle; }
    public class Image : Graphic { public Sprite sprite; public float fillAmount = 1; }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour { public bool interactable = true; }
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;
        public bool isOn { get => on; set { if (on == value) return; on = value; onValueChanged.Invoke(value); } }
    }
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue, maxValue = 1;
        float v;
        public float value
        {
            get => v;
            set { var n = Mathf.Clamp(value, minValue, maxValue); if (n == v) return; v = n; onValueChanged.Invoke(n); }
        }
    }
    public class InputField : Selectable
    {
        /// <summary>
        /// This stub's text is a plain field with no events, whereas setting Unity's
        /// InputField.text raises onValueChanged.
        /// </summary>
        public string text = "";
    }
    public class GraphicRaycaster : MonoBehaviour { }
    public class VerticalLayoutGroup : MonoBehaviour { public RectOffset padding = new RectOffset(); public float spacing; }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { }
    public class StandaloneInputModule : MonoBehaviour { public bool forceModuleActive; }
    public class PointerEventData
    {
        public Vector2 delta;
        public PointerEventData(EventSystem e) { }
    }
    public interface IPointerClickHandler { }
    public interface IDragHandler { }
}
