// Stand-in for Unity's UI (UnityEngine.UI, EventSystems): components keep their state and raise their events; nothing is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold }
    public class RectOffset { public int left, right, top, bottom; }
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true;
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
    }
    public class EventSystem : UIBehaviour { }
    public class StandaloneInputModule : UIBehaviour { public bool forceModuleActive; }
    public class TouchInputModule : UIBehaviour { }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public Material material;
    }
    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public FontStyle fontStyle;
    }
    public class Image : Graphic
    {
        public Sprite sprite;
        float m_FillAmount = 1f;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    // Pointer down/up (from the host) make IsPressed true while held.
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public bool interactable = true;
        [NonSerialized] bool pressed;
        protected bool IsPressed() => pressed && interactable && isActiveAndEnabled;
        /// <summary>
        /// Any pointer press counts here, whatever its button or position. Unity's Selectable sets
        /// its pressed state only for the left button, and its IsPressed also needs the pointer to
        /// be inside the control.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) => pressed = true;
        public virtual void OnPointerUp(PointerEventData eventData) => pressed = false;
    }
    /// <summary>
    /// No pointer event raises onClick here, because this stub has no click handler. Unity's Button
    /// invokes onClick on a left click over it.
    /// </summary>
    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;
        // Setting a new value raises onValueChanged.
        public bool isOn { get => m_IsOn; set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); } }
    }
    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [SerializeField] string m_Text = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        // Not raised by setting text: the host raises it when typing ends, as the keyboard closing would.
        public SubmitEvent onEndEdit = new SubmitEvent();
        public string text { get => m_Text; set { var v = value ?? ""; if (v == m_Text) return; m_Text = v; onValueChanged.Invoke(v); } }
    }
    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue, maxValue = 1f;
        [SerializeField] float m_Value;
        public float value { get => m_Value; set { var v = Mathf.Clamp(value, minValue, maxValue); if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(v); } }
    }
    /// <summary>
    /// This only stores the position. In Unity, setting this scrolls the content.
    /// </summary>
    public class ScrollRect : UIBehaviour { public float verticalNormalizedPosition = 1f; }
    public class VerticalLayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
        public float spacing;
    }
    public class LayoutElement : UIBehaviour { public float preferredHeight = -1; }
}
