/*
 * How an effect travels: not at all, linearly or along a cubic curve.
 */
namespace MeldaVik.Effects
{
    public enum FXMoveType
    {
        None,
        Linear,
        Cubic,
    }
}
