/*
 * Message for one card action: the acting unit, its starting cell, the target cells and the action
 * type. GameSession's move handling reads only the first target cell.
 */
using System.Collections.Generic;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.MessagingSystem;

namespace MeldaVik.FiendLegion.Messages
{
    public class CardActionMessage : Message
    {
        public UnitBase Unit;
        public Cell StartCell;
        public List<Cell> TargetCells;
        public CardActionType ActionType;

        public CardActionMessage(UnitBase unit, Cell startCell, List<Cell> targetCells, CardActionType type)
        {
            Unit = unit;
            StartCell = startCell;
            TargetCells = targetCells;
            ActionType = type;
        }
    }

}
