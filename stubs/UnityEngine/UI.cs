// Stand-in for Unity's UI: RectTransform (the element's rectangle on screen: anchoredPosition is the offset of its
// centre from the parent's centre, sizeDelta its size), Canvas, UnityEvents, the EventSystem, uGUI and TextMeshPro
// components. Nothing is drawn; the console device sends the pointer events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        [SerializeField] Vector2 m_AnchoredPosition;
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);

        public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
        public Rect rect { get { return new Rect(-m_SizeDelta.x / 2f, -m_SizeDelta.y / 2f, m_SizeDelta.x, m_SizeDelta.y); } }

        internal Vector2 ScreenCenter
        {
            get { return (m_Parent is RectTransform p ? p.ScreenCenter : new Vector2(Screen.width / 2f, Screen.height / 2f)) + m_AnchoredPosition; }
        }

        internal Rect ScreenRect { get { Vector2 c = ScreenCenter; return new Rect(c.x - m_SizeDelta.x / 2f, c.y - m_SizeDelta.y / 2f, m_SizeDelta.x, m_SizeDelta.y); } }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera argument is ignored in this stub, and the test is a plain screen-rectangle
        /// check. Unity uses the camera to project the point for camera-space and world-space
        /// canvases.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) { return rect.ScreenRect.Contains(screenPoint); }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // This stub always reports success and measures from the rectangle's centre. Unity
            // returns false when the point's ray misses the rectangle's plane and measures from
            // the pivot.
            localPoint = screenPoint - rect.ScreenCenter;
            return true;
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public float scaleFactor = 1f;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase { }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> m_Calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { m_Calls.Add(call); }
        public void RemoveAllListeners() { m_Calls.Clear(); }
        public void Invoke() { foreach (UnityAction call in m_Calls.ToArray()) call(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { m_Calls.Add(call); }
        public void RemoveAllListeners() { m_Calls.Clear(); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in m_Calls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

    public class PointerEventData
    {
        public Vector2 position;
        public Camera pressEventCamera;
    }

    public class EventSystem : MonoBehaviour
    {
        static GameObject s_Selected;
        internal static bool s_PointerOverUI;

        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get { return s_Selected != null && s_Selected.activeInHierarchy ? s_Selected : null; } }
        /// <summary>
        /// This stub returns a flag the console device sets, while Unity checks what the current
        /// pointer raycast hit.
        /// </summary>
        public bool IsPointerOverGameObject() { return s_PointerOverUI; }

        internal static void Select(GameObject selected) { s_Selected = selected; }

        internal static void ResetState()
        {
            s_Selected = null;
            s_PointerOverUI = false;
            current = null;
        }

        void OnEnable() { current = this; }
        void OnDisable() { if (current == this) current = null; }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public bool raycastTarget = true;
        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Image : Graphic { }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData) { if (isActiveAndEnabled && interactable) onClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }

        public void SetIsOnWithoutNotify(bool value) { m_IsOn = value; }
        public void OnPointerClick(PointerEventData eventData) { if (isActiveAndEnabled && interactable) isOn = !isOn; }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_Text : Graphic
    {
        [SerializeField] string m_text = "";
        public string text { get { return m_text; } set { m_text = value ?? ""; } }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public string text
        {
            get { return m_Text; }
            set { value = value ?? ""; if (m_Text == value) return; m_Text = value; onValueChanged.Invoke(value); }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        [SerializeField] int m_Value;
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();

        public int value
        {
            get { return m_Value; }
            set
            {
                value = Mathf.Clamp(value, 0, Math.Max(options.Count - 1, 0));
                if (m_Value == value) return;
                m_Value = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
