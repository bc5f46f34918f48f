/*
 * Abstract asset type whose subclasses pick the affected units for a given attacker and attacked
 * card unit.
 */
using System.Collections.Generic;
using MeldaVik.FiendLegion.Unit;
namespace MeldaVik.FiendLegion.Skill
{
    public abstract class OperationTargetBase : UnityEngine.ScriptableObject
    {
        public abstract List<UnitBase> GetTargets(CardUnit attacker, CardUnit attacked);
    }
}
