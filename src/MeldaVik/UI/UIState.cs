/*
 * A UI's lifecycle state; UIManager acts only on windows in Open.
 */
namespace MeldaVik.UI
{
    public enum UIState
    {
        Initial,
        Open,
        Closed,
    }
}
