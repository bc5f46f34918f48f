namespace MeldaVik.FiendLegion.Miscs
{
    // UIColourPopup lists them as (PlayerColour)0 .. count-1.
    public enum PlayerColour : byte
    {
        Blue = 0,
        Red = 1,
    }
}
