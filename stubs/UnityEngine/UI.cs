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
            e.calls = calls.Select(d => d.Target is Object t && map(t) != (object)t ? Delegate.CreateDelegate(d.GetType(), map(t), d.Method) : d).ToList();
            return e;
        }
    }
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction a) => calls.Add(a);
        public void RemoveListener(UnityAction a) => calls.Remove(a);
        public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
    }
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> a) => calls.Add(a);
        public void RemoveListener(UnityAction<T0> a) => calls.Remove(a);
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
    public class MaskableGraphic : Graphic { }
    public class Text : MaskableGraphic { public string text = ""; public FontStyle fontStyle; }
    public class Image : MaskableGraphic { public Sprite sprite; public float fillAmount = 1; }
    public class RawImage : MaskableGraphic { public Texture texture; }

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
        public string text = "";
    }
    public class GraphicRaycaster : MonoBehaviour { }
    public abstract class LayoutGroup : MonoBehaviour { public RectOffset padding = new RectOffset(); }
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { public float spacing; }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current => Object.FindObjectOfType<EventSystem>();
    }
    public class BaseInputModule : MonoBehaviour { }
    public class StandaloneInputModule : BaseInputModule { public bool forceModuleActive; }
    public class BaseEventData { public BaseEventData(EventSystem e) { } }
    public class PointerEventData : BaseEventData
    {
        public Vector2 position, delta;
        public PointerEventData(EventSystem e) : base(e) { }
    }
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData d); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData d); }
}
