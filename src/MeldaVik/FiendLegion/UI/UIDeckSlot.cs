using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using TMPro;
using UnityEngine;

namespace MeldaVik.FiendLegion.UI
{
    // A deck in a list: its name and the slots it fills. In the match-setup window a click asks the server
    // for the player's next deck; UIMultiplayerWindow.OnDeck applies the answer.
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
            NetworkManager.SendNetWorkMessage(new DeckInfo((int)DeckRequestStatusCode.Select, null, _deck.DeckID, _deck.Name), NetworkMessageType.Deck);
        }
    }
}
