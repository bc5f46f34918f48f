// Stands in for the Unity engine: Canvas, CanvasGroup, CanvasScaler and GraphicRaycaster; they keep their state and draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public bool overrideSorting;
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField]
        private float m_Alpha = 1f;

        public bool interactable = true;
        public bool blocksRaycasts = true;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800f, 600f);
    }

    public class GraphicRaycaster : BaseRaycaster
    {
    }
}
