/*
 * Four controller kinds numbered 0 to 3; Model is the default.
 */
namespace MeldaVik.FiendLegion.Miscs
{
    public enum CardControllerType
    {
        Model,
        Pool,
        Slot,
        ModelRightClick,
    }
}
