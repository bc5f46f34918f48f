/*
 * Eight skill kinds numbered 0 to 7; Auto is the default.
 */
namespace MeldaVik.FiendLegion.Miscs
{
    public enum SkillType
    {
        Auto,
        Action,
        Group,
        OnAttacked,
        OnBoard,
        OnDead,
        OnMove,
        OnStartTurn,
    }
}
