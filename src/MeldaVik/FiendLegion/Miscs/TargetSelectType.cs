/*
 * Five target-selection kinds numbered 0 to 4; Default is 0.
 */
namespace MeldaVik.FiendLegion.Miscs
{
    public enum TargetSelectType
    {
        Default,
        Summon,
        Multiple,
        Global,
        Tower,
    }
}
