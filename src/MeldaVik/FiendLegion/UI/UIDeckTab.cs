using System;
using MeldaVik.FiendLegion.Configs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MeldaVik.FiendLegion.UI
{
    // A tier tab of the deck window: shows its tier and, when pressed, asks for that tier's cards (0 = level 1).
    public class UIDeckTab : MonoBehaviour, IPointerClickHandler
    {
        public TextMeshProUGUI label;
        public GameObject highlight;

        public event Action<int> onPress;

        private CardTier _tier;

        public void Init(CardTier tier)
        {
            _tier = tier;
            name = tier.Name;
            label.text = tier.Name;
        }

        public void Activate()
        {
            highlight.SetActive(true);
        }

        public void Deactivate()
        {
            highlight.SetActive(false);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            onPress(_tier.level - 1);
        }
    }
}
