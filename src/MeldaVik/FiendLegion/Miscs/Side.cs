namespace MeldaVik.FiendLegion.Miscs
{
    // (int)Side indexes the board's heroCells and GameUI.sideUI; the server sends it as a number.
    public enum Side
    {
        Left = 0,
        Right = 1,
    }
}
