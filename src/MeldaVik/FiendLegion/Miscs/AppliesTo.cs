namespace MeldaVik.FiendLegion.Miscs
{
    // All: ChangeAttribute's fall-through (no filter).
    public enum AppliesTo
    {
        /// <summary>
        /// As the first member its value is 0, so an unset field means no filter.
        /// </summary>
        All,
        MatchingUnits,
        MatchingClasses,
        RangedUnits,
    }
}
