/*
 * Two card actions: Move is 0 and the default, Attack is 1.
 */
namespace MeldaVik.FiendLegion.Miscs
{
    public enum CardActionType
    {
        Move,
        Attack,
    }
}
