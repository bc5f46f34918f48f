namespace MeldaVik.FiendLegion.Miscs
{
    // Code of a Deck answer; the client sends 1 (create) and 2 (save) as plain numbers.
    public enum DeckRequestStatusCode
    {
        Select = 3,
    }
}
