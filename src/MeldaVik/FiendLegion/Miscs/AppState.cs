/*
 * Two app states, numbered in order; Loading is 0 and the default.
 */
namespace MeldaVik.FiendLegion.Miscs
{
    public enum AppState
    {
        Loading,
        Matching,
    }
}
