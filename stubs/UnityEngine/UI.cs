// Stand-in for the engine's UI layer: UnityEvent, the event-system interfaces and data, the UI
// components (Graphic, Image, Selectable, Button, Toggle, Slider, Scrollbar, ScrollRect...), Canvas,
// RectTransformUtility, and the third-party ColorPicker. Nothing is drawn: components hold the
// state the scripts read and raise their events as the engine does (value setters fire only on a
// change; SetXWithoutNotify never fires). Buttons and toggles react to OnPointerClick.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        readonly List<Delegate> calls = new List<Delegate>();
        protected void Add(Delegate call) { lock (calls) calls.Add(call); }
        protected void Remove(Delegate call) { lock (calls) calls.Remove(call); }
        protected Delegate[] Calls() { lock (calls) return calls.ToArray(); }
        /// <summary>
        /// This event type holds no persistent (inspector-set) listeners, so every call is removed;
        /// in Unity, RemoveAllListeners leaves persistent listeners in place.
        /// </summary>
        public void RemoveAllListeners() { lock (calls) calls.Clear(); }

        // A fresh event of the same type whose listeners are passed through remap (used by Instantiate).
        internal UnityEventBase CloneRemapped(Func<object, object> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var call in Calls()) copy.Add((Delegate)remap(call));
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction call in Calls()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in Calls()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour { }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped; Unity's event data keeps a reference to it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public InputButton button;
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    public class EventTrigger : MonoBehaviour { }
}

namespace UnityEngine
{
    public class Sprite : Object { }
    public class Camera : Behaviour { }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        // There is no layout or rendering to bring up to date.
        public static void ForceUpdateCanvases() { }
    }

    public static class RectTransformUtility
    {
        // Screen space is world space here (screen-space overlay canvas); cam is ignored.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.worldToLocalMatrix.MultiplyPoint3x4(screenPoint);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) =>
            rect.rect.Contains(rect.worldToLocalMatrix.MultiplyPoint3x4(screenPoint));
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        protected bool CanPress(PointerEventData eventData) => eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && interactable;
        /// <summary>
        /// Unity's Selectable.Select makes the object the event system's current selection; here
        /// the base method does nothing.
        /// </summary>
        public virtual void Select() { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public void OnPointerClick(PointerEventData eventData) { if (CanPress(eventData)) onClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);
        public void OnPointerClick(PointerEventData eventData) { if (CanPress(eventData)) isOn = !isOn; }

        void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (notify) onValueChanged.Invoke(value);
        }
    }

    /// <summary>
    /// Holds no toggles: unlike Unity's ToggleGroup, it does not switch other toggles off when one
    /// is turned on.
    /// </summary>
    public class ToggleGroup : UIBehaviour { }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        [SerializeField] float m_MinValue, m_MaxValue = 1, m_Value;
        public float minValue { get => m_MinValue; set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value, true); } }
        public float value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool notify)
        {
            input = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == input) return;
            m_Value = input;
            if (notify) onValueChanged.Invoke(input);
        }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }
        public ScrollEvent onValueChanged = new ScrollEvent();
        [SerializeField] float m_Value, m_Size = 0.2f;
        public int numberOfSteps { get; set; }
        public float size { get => m_Size; set => m_Size = Mathf.Clamp(value, 0f, 1f); }

        // Snapped to the steps when there are more than one.
        public float value
        {
            get => numberOfSteps > 1 ? (float)Math.Round(m_Value * (numberOfSteps - 1)) / (numberOfSteps - 1) : m_Value;
            set
            {
                var old = this.value;
                m_Value = Mathf.Clamp(value, 0f, 1f);
                if (old != this.value) onValueChanged.Invoke(this.value);
            }
        }
    }

    // Holds the vertical normalized position (1 = top), kept in step with the vertical scrollbar,
    // and places the content (a child of the viewport) accordingly.
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public RectTransform viewport;
        public float scrollSensitivity = 1;
        [SerializeField] Scrollbar m_VerticalScrollbar;
        [SerializeField] float m_VerticalPosition = 1;

        public Scrollbar verticalScrollbar
        {
            get => m_VerticalScrollbar;
            set
            {
                if (m_VerticalScrollbar) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVertical);
                m_VerticalScrollbar = value;
                if (value) value.onValueChanged.AddListener(SetVertical);
            }
        }

        public float verticalNormalizedPosition
        {
            get => m_VerticalPosition;
            set
            {
                SetVertical(value);
                if (m_VerticalScrollbar) m_VerticalScrollbar.value = value;
            }
        }

        void SetVertical(float value)
        {
            m_VerticalPosition = value;
            if (!content) return;
            var view = viewport ? viewport : (RectTransform)transform;
            var hidden = Math.Max(0, content.rect.height - view.rect.height);
            var p = content.localPosition;
            p.y = view.rect.yMax - content.rect.yMax + (1 - value) * hidden;
            content.localPosition = p;
        }
    }

    public class Mask : UIBehaviour { }

    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth { get; set; } = -1;
    }

    public class LayoutRebuilder
    {
        // There is no layout engine: sizes are what the scripts set.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace AdvancedColorPicker
{
    using UnityEngine;

    // Third-party colour picker: setting CurrentColor raises OnColorChanged when the colour changes.
    public class ColorPicker : MonoBehaviour
    {
        [SerializeField] Color currentColor;
        public UnityEvent<Color> OnColorChanged = new UnityEvent<Color>();

        public Color CurrentColor
        {
            get => currentColor;
            set
            {
                if (currentColor == value) return;
                currentColor = value;
                OnColorChanged.Invoke(value);
            }
        }
    }
}
