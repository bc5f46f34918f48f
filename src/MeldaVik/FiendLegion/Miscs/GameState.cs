/*
 * Seven game states numbered 0 to 6 in order; Init is the default.
 */
namespace MeldaVik.FiendLegion.Miscs
{
    public enum GameState
    {
        Init,
        Wait,
        PlaceCard,
        ConfirmPlaceCard,
        SelectTarget,
        SelectDestination,
        GameEnd,
    }
}
