// Stands in for the Unity engine: the event system's objects (UIBehaviour, EventSystem, pointer event data).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        [System.NonSerialized]
        internal PointerEventData pointer;

        protected virtual void OnEnable()
        {
            current = this;
        }

        protected virtual void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }

        // True while the pointer the input device last made for this system is on an object.
        public bool IsPointerOverGameObject()
        {
            return pointer != null && pointer.pointerEnter != null;
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public InputButton button;
        public GameObject pointerEnter;
        public GameObject pointerDrag;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
            if (eventSystem != null)
            {
                eventSystem.pointer = this;
            }
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
    }
}
