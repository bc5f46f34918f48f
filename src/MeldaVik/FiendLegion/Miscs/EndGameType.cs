/*
 * Declares no named members, so every value is a bare number.
 */
namespace MeldaVik.FiendLegion.Miscs
{
    public enum EndGameType
    {
    }
}
