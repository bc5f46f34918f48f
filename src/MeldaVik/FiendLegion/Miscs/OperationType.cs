/*
 * Two operation kinds: Continuous is 0 and the default, Delayed is 1.
 */
namespace MeldaVik.FiendLegion.Miscs
{
    public enum OperationType
    {
        Continuous,
        Delayed,
    }
}
