/*
 * Three status kinds: None is 0 and the default, then Buff and Debuff.
 */
namespace MeldaVik.FiendLegion.Miscs
{
    public enum StatusType
    {
        None,
        Buff,
        Debuff,
    }
}
