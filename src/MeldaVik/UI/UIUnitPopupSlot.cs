/*
 * One row of the unit popup: UpdateSlot writes the title, duration and description texts and tints
 * the title and duration with the given colour, leaving the description colour unchanged.
 */
using UnityEngine;
using TMPro;

namespace MeldaVik.UI
{
    public class UIUnitPopupSlot : MonoBehaviour
    {
        public TextMeshProUGUI Label;
        public TextMeshProUGUI Duration;
        public TextMeshProUGUI Desc;

        public UIUnitPopupSlot()
        {
        }

        public UIUnitPopupSlot(string label, string duration, string desc, Color colour)
        {
            UpdateSlot(label, duration, desc, colour);
        }

        public void UpdateSlot(string label, string duration, string desc, Color colour)
        {
            Label.text = label;
            Duration.text = duration;
            Desc.text = desc;
            Label.color = colour;
            Duration.color = colour;
        }
    }
}
