namespace MeldaVik.FiendLegion.Miscs
{
    // Unit: any card that is not a Spell.
    public enum CardType
    {
        Unit,
        Spell,
    }
}
