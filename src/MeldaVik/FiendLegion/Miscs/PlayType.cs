/*
 * Two play kinds: Local is 0 and the default, MultiPlayer is 1.
 */
namespace MeldaVik.FiendLegion.Miscs
{
    public enum PlayType
    {
        Local,
        MultiPlayer,
    }
}
