namespace MeldaVik.FiendLegion.Miscs
{
    // Yes: ChangeAttribute's fall-through (always adds another buff).
    public enum Stacks
    {
        Yes,
        No,
        DifferentUnitsOnly,
    }
}
