/*
 * UI slot holding references to one hero skill button's parts: its image, lock overlay, level
 * text, highlight and selection marks, its index and its HeroSkill entry.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MeldaVik.FiendLegion.Skill;

namespace MeldaVik.FiendLegion.UI
{
    public class HeroSkillSlot : MonoBehaviour
    {
        public Button button;
        public Image image;
        public GameObject locked;
        public TextMeshProUGUI level;
        public ushort index;
        public GameObject highlight;
        public GameObject selected;

        public HeroSkillSet.HeroSkill skill;
    }
}
