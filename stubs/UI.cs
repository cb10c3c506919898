// A plain stand-in for the engine's UI, events and event system, written from the scripts' calls.
// EngineHost sends the pointer events.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();

        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray()) call();
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => calls.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
    }

    public class EventSystem : Component
    {
        public static EventSystem current => EngineHost.FindComponent<EventSystem>();

        // True while the pointer is over a UI graphic.
        public bool IsPointerOverGameObject() => EngineHost.RaycastUI(Input.mousePosition) != null;
    }
}

namespace UnityEngine.UI
{
    // A UI object with a Graphic takes the pointer inside its rect.
    public class Graphic : Component
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Button : Component, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        /// <summary>
        /// Invokes onClick with no checks. Unity's Button clicks only when it is active and
        /// interactable, and only for the left button.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) => onClick.Invoke();
    }

    public class Slider : Component
    {
        public class SliderEvent : UnityEvent<float> { }

        private float current;

        public SliderEvent onValueChanged { get; } = new SliderEvent();

        // A new value invokes onValueChanged.
        public float value
        {
            get => current;
            // No clamping or rounding is done, while Unity's Slider clamps to minValue and
            // maxValue, 0 to 1 by default.
            set
            {
                if (current == value) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ScrollRect : Component
    {
        public float verticalNormalizedPosition { get; set; } = 1f;
    }

    public class LayoutElement : Component
    {
        public float preferredHeight { get; set; }
        public float minHeight { get; set; }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
