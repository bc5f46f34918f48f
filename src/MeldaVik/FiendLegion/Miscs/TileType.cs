/*
 * Twelve tile kinds numbered 0 to 11 in the listed order; Neutral, as 0, is the default.
 */
namespace MeldaVik.FiendLegion.Miscs
{
    public enum TileType
    {
        Neutral,
        NormalBlue,
        NormalRed,
        Contested,
        MoveRange,
        AtkRange,
        MoveAttack,
        Heal,
        MoveHeal,
        Target,
        PlaceArea,
        MouseHover,
    }
}
