/*
 * Five highlight kinds numbered 0 to 4; None is the default.
 */
namespace MeldaVik.FiendLegion.Miscs
{
    public enum HighlightType
    {
        None,
        Operatable,
        Chosen,
        FriendTargeted,
        OppoTargeted,
    }
}
