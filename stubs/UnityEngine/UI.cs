// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems, Canvas, CanvasGroup,
// UnityEvent): components that keep their values; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent<T>
    {
        private readonly List<Action<T>> m_listeners = new List<Action<T>>();

        public void AddListener(Action<T> call) { m_listeners.Add(call); }

        public void Invoke(T arg) { foreach (Action<T> call in m_listeners.ToArray()) call(arg); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Image : Graphic
    {
        private float m_fillAmount = 1f;

        public Sprite sprite;

        public float fillAmount
        {
            get { return m_fillAmount; }
            set { m_fillAmount = Mathf.Clamp01(value); }
        }
    }

    public class Selectable : MonoBehaviour { }

    public class Button : Selectable { }

    public class Slider : Selectable
    {
        private float m_value;

        public float minValue;
        public float maxValue = 1f;
        public Events.UnityEvent<float> onValueChanged = new Events.UnityEvent<float>();

        /// <summary>Setting a new value runs the onValueChanged listeners, as in Unity.</summary>
        public float value
        {
            get { return m_value; }
            set
            {
                float clamped = Mathf.Clamp(value, minValue, maxValue);
                if (clamped == m_value) return;
                m_value = clamped;
                onValueChanged.Invoke(m_value);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        public float size = 0.2f;
        /// <summary>
        /// Unity's Scrollbar value setter clamps to 0..1 and raises onValueChanged, but this plain
        /// field takes any number and notifies nothing.
        /// </summary>
        public float value;
    }
}
