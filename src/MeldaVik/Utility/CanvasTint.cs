using UnityEngine;
using UnityEngine.UI;

namespace MeldaVik.Utility
{
    // Tints every graphic below it with one colour (a card's texts and icons as its mask fades in and out).
    public class CanvasTint : MonoBehaviour
    {
        private Color _color = Color.white;

        public Color color
        {
            get { return _color; }
            set
            {
                if (value == _color)
                {
                    return;
                }
                _color = value;
                foreach (Graphic graphic in GetComponentsInChildren<Graphic>(true))
                {
                    graphic.color = value;
                }
            }
        }
    }
}
