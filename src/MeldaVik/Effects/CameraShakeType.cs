/*
 * How strongly the camera shakes; None means it does not shake.
 */
namespace MeldaVik.Effects
{
    public enum CameraShakeType
    {
        None,
        Light,
        Normal,
        Strong,
    }
}
