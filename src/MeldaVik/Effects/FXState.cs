/*
 * Lifecycle state of an effect: ready, playing, finished or dormant.
 */
namespace MeldaVik.Effects
{
    public enum FXState
    {
        Ready,
        Playing,
        Finished,
        Dormant,
    }
}
