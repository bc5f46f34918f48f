// Stands in for the Unity engine: UI controls (Selectable, Button, Slider, Scrollbar, ScrollRect); they keep their state and draw nothing.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public ColorBlock colors = new ColorBlock { normalColor = Color.white };

        // Interactable unless switched off here or by an enabled CanvasGroup above.
        public virtual bool IsInteractable()
        {
            if (!interactable)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick = new UnityEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    // The pointer is where the object under it is: pressing on the slider sets the value from that object's x across the slider's rect.
    public class Slider : Selectable, IPointerDownHandler
    {
        [SerializeField]
        private float m_MinValue;
        [SerializeField]
        private float m_MaxValue = 1f;
        [SerializeField]
        private float m_Value;

        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float maxValue
        {
            get { return m_MaxValue; }
        }

        // Clamped to the slider's range; a change fires onValueChanged.
        public float value
        {
            get { return m_Value; }
            set
            {
                float clamped = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (clamped == m_Value)
                {
                    return;
                }
                m_Value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null || eventData.pointerEnter == null || !IsActive() || !IsInteractable())
            {
                return;
            }
            Rect r = rt.rect;
            float t = Mathf.Clamp01((eventData.pointerEnter.transform.position.x - transform.position.x - r.x) / r.width);
            value = m_MinValue + t * (m_MaxValue - m_MinValue);
        }
    }

    public class Scrollbar : Selectable
    {
        [SerializeField]
        private float m_Value;

        public float value
        {
            get { return m_Value; }
            set { m_Value = Mathf.Clamp01(value); }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public Scrollbar verticalScrollbar;
    }
}
