using UnityEngine;
using UnityEngine.UI;

namespace MeldaVik.FiendLegion.UI
{
    // A vertical list view: targetWindow is the content, moved up by how far the list is scrolled;
    // the scrollbar follows it (1 = top, 0 = bottom) and moves it when dragged.
    public class CustomScroll : MonoBehaviour
    {
        public RectTransform targetWindow;
        public Scrollbar verticalScrollbar;

        private float _value = 1f;

        private float Range
        {
            get { return Mathf.Max(0f, targetWindow.sizeDelta.y - GetComponent<RectTransform>().rect.height); }
        }

        public void SetContentPos(Vector2 pos)
        {
            targetWindow.localPosition = new Vector3(pos.x, pos.y, 0f);
            _value = verticalScrollbar.value = Range > 0f ? 1f - pos.y / Range : 1f;
        }

        public void SetSize(Vector2 size)
        {
            targetWindow.sizeDelta = new Vector2(targetWindow.sizeDelta.x, size.y);
            SetContentPos(new Vector2(0f, Mathf.Clamp(targetWindow.localPosition.y, 0f, Range)));
        }

        private void Update()
        {
            if (verticalScrollbar.value != _value)
            {
                SetContentPos(new Vector2(0f, (1f - verticalScrollbar.value) * Range));
            }
        }
    }
}
