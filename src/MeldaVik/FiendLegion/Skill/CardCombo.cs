/*
 * Asset that lists the two-card pairs that combine into a single result card.
 */
using MeldaVik.FiendLegion.Configs;
using System.Collections.Generic;
using UnityEngine;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Card Combo")]
    public class CardCombo : ScriptableObject
    {
        [System.Serializable]
        public class Combination
        {
            public Card combo1;
            public Card combo2;
        }
        public List<Combination> combinations;
        public Card result;
    }
}
