/*
 * Base for skill effects kept as assets; Operate applies an effect from the enforcer to the chosen
 * cells and targets.
 */
using MeldaVik.FiendLegion.Unit;
using MeldaVik.FiendLegion.Miscs;
using System.Collections.Generic;
using UnityEngine;

namespace MeldaVik.FiendLegion.Skill
{
    public abstract class OperationBase : ScriptableObject
    {
        public abstract void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null);

    }
}
