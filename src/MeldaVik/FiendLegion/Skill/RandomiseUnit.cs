/*
 * Replaces the card of each CardUnit target with one random spell card and reinitialises the unit
 * in place. One card is drawn per call and shared by all targets.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Unit;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/RandomiseUnit")]
    public class RandomiseUnit : OperationBase
    {
        /// <summary>
        /// Pool the card is drawn from: the collection, the deck, or every card.
        /// </summary>
        public enum Source
        {
            Collection,
            Deck,
            Global
        }

        public Source source;

        public override void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null)
        {
            Card card = null;

            if (source == Source.Collection)
            {
                card = CardManager.GetRandomCardFromCollection(CardType.Spell);
            }
            else if (source == Source.Deck)
            {
                card = CardManager.GetRandomCardFromDeck(CardType.Spell);
            }
            else if (source == Source.Global)
            {
                card = CardManager.GetRandomCard(CardType.Spell);
            }

            // If the chosen pool yields no card, no target changes.
            if (card == null) return;
            foreach (var target in targets)
            {
                // Targets that are not CardUnits are skipped.
                var unit = target as CardUnit;
                if (unit != null)
                {
                    unit.Card = card;
                    // The unit is rebuilt at its current cell, and GameManager.MainPlayer is
                    // passed as the player whatever the unit's owner.
                    BoardManager.InitUnit(unit, BoardManager.Instance.GetCellFromUnit(unit), GameManager.MainPlayer, unit.UnitGameObject);
                }
            }
        }
    }
}
