/*
 * Fourteen attributes numbered 0 to 13 in the listed order; Hp, as 0, is the default.
 */
namespace MeldaVik.FiendLegion.Miscs
{
    public enum AttrType
    {
        Hp,
        Atk,
        Def,
        Dmg,
        Move,
        Movement,
        Range,
        Action,
        Turn,
        Phase,
        Conceal,
        Poison,
        Bleeding,
        Decay,
    }
}
