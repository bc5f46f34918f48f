/*
 * Asset holding the card list that CardManager loads as its master card set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MeldaVik.FiendLegion.Configs
{
    public class CardList : ScriptableObject
    {
        public List<Card> Cards;
    }
}
