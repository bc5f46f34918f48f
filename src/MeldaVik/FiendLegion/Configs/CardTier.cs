using UnityEngine;
using System;
using System.Collections.Generic;

using MeldaVik.FiendLegion.Miscs;
using MeldaVik.Effects;

namespace MeldaVik.FiendLegion.Configs
{
    /// <summary>
    /// Tiers are authored as assets through the Create menu under FiendLegion/CardTier, rather than
    /// built in code.
    /// </summary>
    [CreateAssetMenu(menuName = "FiendLegion/CardTier")]
    public class CardTier : ScriptableObject
    {

        /// <summary>
        /// Probability of a certain rarity to appear in cardpack.
        /// </summary>
        [Serializable]
        public class Probability
        {
            /// <summary>
            /// Rarity of cards from current base tier.
            /// </summary>
            public CardRarity rarity;

            /// <summary>
            /// Percentage chance of the rarity that appears.
            /// </summary>
            [Range(0, 100)]
            public int probability;
        }

        /// <summary>
        /// Structure that defines probabilities for cardpacks.
        /// </summary>
        [Serializable]
        public class PackRarity
        {
            /// <summary>
            /// List of probabilities.
            /// </summary>
            public List<Probability> probabilities;
        }


        public int level;
        public string Name;
        public Color colour;
        public CardRarity Tier;
        [Header("Art")]
        public Sprite unitCardFrame;
        public Sprite spellCardFrame;
        public Sprite deckSlotFrame;
        [Space(10)]
        public Mesh defaultUnitMesh;
        public Material defaultUnitMaterial;

        [Header("Effects")]
        public Effect placeEffect;
        public Effect deathEffect;
        /// <summary>
        /// Range limits only the Inspector field to 1–5; values set from code are not clamped. The
        /// default of 1 sits at that lower bound, so a new asset starts in range.
        /// </summary>
        [Range(1,5)]
        public byte slotRequirement = 1;
    }
}
