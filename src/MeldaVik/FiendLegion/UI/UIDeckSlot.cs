using System.Collections.Generic;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using TMPro;
using UnityEngine;

namespace MeldaVik.FiendLegion.UI
{
    // A deck in a list: its name and the slots it fills. In the match-setup window a click asks the server to
    // select the player's next deck (after the last, the first); UIMultiplayerWindow.OnDeck applies the answer.
    public class UIDeckSlot : MonoBehaviour
    {
        public TextMeshProUGUI deckName;
        public TextMeshProUGUI size;

        private Deck _deck;

        public void UpdateSize(int size, int capacity)
        {
            this.size.text = size + "/" + capacity;
        }

        public void SetDeck(Deck deck)
        {
            _deck = deck;
            deckName.text = deck.Name;
            UpdateSize(deck.Size, deck.Capacity);
        }

        public void SelectNextDeck()
        {
            List<Deck> decks = PlayerManager.MainPlayerEntity.Decks;
            Deck next = decks[(decks.FindIndex(d => d.DeckID == _deck.DeckID) + 1) % decks.Count];
            NetworkManager.SendNetWorkMessage(new DeckInfo((int)DeckRequestStatusCode.Select, null, next.DeckID, next.Name), NetworkMessageType.Deck);
        }
    }
}
