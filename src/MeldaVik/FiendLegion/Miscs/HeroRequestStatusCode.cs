namespace MeldaVik.FiendLegion.Miscs
{
    // Code of a Hero answer; the client sends 2 (experience) and 3 (skill) as plain numbers.
    public enum HeroRequestStatusCode
    {
        Update = 1,
        Purchase = 4,
    }
}
