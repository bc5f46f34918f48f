/*
 * Shows one map choice in a list: SetMap keeps the Level, fills the name label through Localize
 * and sets the preview image from the level's preview sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using MeldaVik.FiendLegion.Configs;

namespace MeldaVik.FiendLegion.UI
{
    public class UIMapSlot : MonoBehaviour
    {
        private Level map;
        public TextMeshProUGUI mapName;
        public Image preview;
        public Image selection;

        public void SetMap(Level map)
        {
            this.map = map;
            mapName.Localize(map.Name);
            preview.sprite = map.preview;
        }
    }
}
