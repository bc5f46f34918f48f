/*
 * Meanings a UI button can carry; None makes a click send nothing.
 */
namespace MeldaVik.FiendLegion.Messages
{
    public enum SystemMessage
    {
        None,
        Accept,
        Decline,
        EndTurn,
        Shuffle,
        HeroPower,
        Surrender,
        Help,
        Mana,
    }
}
