/*
 * Three drop areas numbered 0 to 2; HomeBase is the default.
 */
namespace MeldaVik.FiendLegion.Miscs
{
    public enum CardDropArea
    {
        HomeBase,
        EnemyTerritory,
        EntireBoard,
    }
}
