using MeldaVik.FiendLegion.Configs;

namespace MeldaVik.FiendLegion.Miscs
{
    // A card and how many copies of it a collection or deck holds
    public class PlayerCards
    {
        public Card Config;
        public ushort Quantity;

        public PlayerCards(Card config, ushort quantity)
        {
            Config = config;
            Quantity = quantity;
        }
    }
}
