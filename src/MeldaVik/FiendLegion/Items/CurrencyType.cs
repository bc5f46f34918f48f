namespace MeldaVik.FiendLegion.Items
{
    // A currency Item carries (uint)CurrencyType as its ItemID.
    public enum CurrencyType
    {
        Null = 0,
        Coins = 1,
        Shards = 2,
    }
}
