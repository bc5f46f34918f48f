/*
 * Selection is set to 0, which makes it the type's default value.
 */
namespace MeldaVik.FiendLegion.Miscs
{
    public enum GameModeType
    {
        Selection = 0,
    }
}
