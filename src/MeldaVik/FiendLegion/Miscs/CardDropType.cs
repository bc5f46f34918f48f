/*
 * Three drop kinds numbered 0 to 2; Unit is the default.
 */
namespace MeldaVik.FiendLegion.Miscs
{
    public enum CardDropType
    {
        Unit,
        Target,
        Auto,
    }
}
