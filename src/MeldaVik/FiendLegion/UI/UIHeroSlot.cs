/*
 * Shows a hero's localized name and portrait, and OpenHeroWindow opens heroWindow with a one-item
 * list holding the hero's card id; SetHero must run first.
 */
using System.Collections.Generic;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Entity;
using MeldaVik.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MeldaVik.FiendLegion.UI
{
    // Shows a hero; a click opens the hero window on it.
    public class UIHeroSlot : MonoBehaviour
    {
        public TextMeshProUGUI heroName;
        public Image portrait;
        public GameObject heroWindow;

        private HeroEntity hero;

        public void SetHero(HeroEntity h)
        {
            hero = h;
            heroName.Localize(h.Config.Name);
            portrait.sprite = h.Config.UnitTexture;
        }

        public void OpenHeroWindow()
        {
            UIManager.Instance.LoadAndOpenWindow(heroWindow, new List<int> { hero.Config.cardID });
        }
    }
}
