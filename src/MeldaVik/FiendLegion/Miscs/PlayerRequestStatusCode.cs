/*
 * Update (1) is the Code that UIColourSlot sends with a requested colour.
 */
namespace MeldaVik.FiendLegion.Miscs
{
    public enum PlayerRequestStatusCode
    {
        Update = 1,
    }
}
