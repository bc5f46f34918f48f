/*
 * A pooled object that can be put back in its starting state.
 */
namespace MeldaVik.Core
{
    public interface IReusable
    {
        void Reset();
    }
}
