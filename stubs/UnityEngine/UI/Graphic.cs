// Stands in for the Unity engine: UI graphics (Graphic, Image) and CanvasRenderer; they keep their state and draw nothing.
using DigitalRuby.Tween;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class CanvasRenderer : Component
    {
        private float _alpha = 1f;

        public void SetAlpha(float alpha)
        {
            _alpha = alpha;
        }

        public float GetAlpha()
        {
            return _alpha;
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;

        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer renderer = GetComponent<CanvasRenderer>();
                return renderer != null ? renderer : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        // Fades the renderer's alpha over the duration; a new fade replaces a running one.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CanvasRenderer renderer = canvasRenderer;
            if (duration <= 0f)
            {
                renderer.SetAlpha(alpha);
            }
            gameObject.Tween("CrossFadeAlpha", renderer.GetAlpha(), alpha, duration, TweenScaleFunctions.Linear, t => renderer.SetAlpha(t.CurrentValue));
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;

        [SerializeField]
        private float m_FillAmount = 1f;

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }
}
