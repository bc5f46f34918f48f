namespace MeldaVik.FiendLegion.Items
{
    // Crosses the network as a number inside Item.
    public enum ItemType
    {
        Card = 0,
        Currency = 1,
        CardPack = 2,
        Hero = 3,
    }
}
