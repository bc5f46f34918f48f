/*
 * A named deck as a list of card entries, one per distinct card, with CardMap kept in step,
 * mapping each entry to its card. AddCard and RemoveCard find entries by card reference, merge
 * copies into one entry and drop an entry once its count would reach zero. Size weighs copies by
 * slot weight, while Sequence expands them into one card per copy.
 */
using System.Collections.Generic;
using MeldaVik.FiendLegion.Configs;

namespace MeldaVik.FiendLegion.Miscs
{
    public class Deck
    {
        public ulong DeckID;
        public string Name;
        public byte Type;
        public int Capacity;
        public bool Saved = true;
        public List<PlayerCards> Cards = new List<PlayerCards>();
        public Dictionary<PlayerCards, Card> CardMap = new Dictionary<PlayerCards, Card>();

        // Slots taken: each copy takes one slot plus its tier's extra weight
        public int Size
        {
            get
            {
                int size = 0;
                foreach (PlayerCards pc in Cards)
                {
                    // Three copies of a card with DeckSlotWeight 2 take 3 * (1 + 2) = 9 slots.
                    size += pc.Quantity * (1 + pc.Config.DeckSlotWeight);
                }
                return size;
            }
        }

        // The cards a match draws from: every copy the deck holds
        public List<Card> Sequence
        {
            get
            {
                List<Card> sequence = new List<Card>();
                foreach (PlayerCards pc in Cards)
                {
                    // A new list on each read, in entry order and not shuffled here.
                    for (int i = 0; i < pc.Quantity; i++)
                    {
                        sequence.Add(pc.Config);
                    }
                }
                return sequence;
            }
        }

        public void AddCards(List<PlayerCards> cards)
        {
            foreach (PlayerCards pc in cards)
            {
                AddCard(pc.Config, pc.Quantity);
            }
        }

        public void AddCard(Card card, ushort quantity)
        {
            PlayerCards pc = Cards.Find(c => c.Config == card);
            if (pc == null)
            {
                pc = new PlayerCards(card, 0);
                Cards.Add(pc);
                // CardMap is keyed by the entry object, so the entry must leave both collections
                // together, as RemoveCard and Clear do.
                CardMap.Add(pc, card);
            }
            pc.Quantity += quantity;
        }

        public void RemoveCard(Card card, ushort quantity)
        {
            PlayerCards pc = Cards.Find(c => c.Config == card);
            if (pc == null)
                return;

            // Removing as many copies as held, or more, drops the entry from both Cards and
            // CardMap; holding 3 and removing 1 leaves 2.
            if (pc.Quantity > quantity)
            {
                pc.Quantity -= quantity;
            }
            else
            {
                Cards.Remove(pc);
                CardMap.Remove(pc);
            }
        }

        public void Clear()
        {
            Cards.Clear();
            CardMap.Clear();
        }
    }
}
