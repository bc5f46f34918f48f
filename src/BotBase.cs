using System.Collections.Generic;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Session;
using MeldaVik.FiendLegion.Skill;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.MessagingSystem;
using UnityEngine;

//this is basically what a controller is

/// <summary>
/// lets bots take actions dynamically(or well cards "dynamically" suited for cases when a define order of actions is required, or at least where it seems smart to organize them
///	in a logical order),requires all abilities to be thought of as a decision depending on currently owned units
/// </summary>
public class BotBase : MonoBehaviour
{
    /// <summary>
    /// Pairs an attacker with the targets found for it. The list is copied, so later changes to the
    /// caller's list don't reach it.
    /// </summary>
    public class UnitTargets
    {
        public UnitBase unit;
        public List<UnitBase> targets;

        public UnitTargets(UnitBase unit, List<UnitBase> targets)
        {
            this.unit = unit;
            this.targets = new List<UnitBase>(targets);
        }
    }

    #region Variables


    protected  const  int           END_PHASE         = 6;
    protected  int                  phase;
    protected  float                startTime;
    protected  float                actionDelay;
    protected  float                manaIncomeTarget;
    protected  GameSession          _gameSession;
    protected  PlayerSession        _player;
    public     static BotBehaviour  behaviour;

    /// <summary>
    /// FLAT NAMESPACE!!!!!!! flattened for faster iterations
    /// </summary>
    public static List<UnitBase>     allUnits = new List<UnitBase>();
    /// <summary>
    /// These lists are static, so every BotBase instance shares them.
    /// </summary>
    public static List<UnitBase>     actionableUnits = new List<UnitBase>();
    public static List<UnitTargets>  actionUnits = new List<UnitTargets>();
    public static List<UnitBase>     moveableUnits = new List<UnitBase>();
    public static List<CardUnit>     droppableCards = new List<CardUnit>();
    #endregion

    public void Init(PlayerSession player)
    {
        _player = player;
        allUnits.Clear();
        actionableUnits.Clear();
        actionUnits.Clear();
        moveableUnits.Clear();
    }

    private void Update()
    {
        // One phase step per frame. Each phase method waits out its own delay, handles one item
        // per call and calls NextPhase when done. The order here is the turn order: vaults, hand
        // cards, hero power, moves, target search, attacks.
        switch (phase)
        {
            case 0:
                DropVaults();
                break;
            case 1:
                DropCards();
                break;
            case 2:
                UseHeroPower();
                break;
            case 3:
                MoveUnits();
                break;
            case 4:
                FindAllTargetsStatically();
                break;
            case 5:
                AttackEnemies();
                break;
        }

        // The turn ends only at END_PHASE and no sooner than two seconds after TakeAction.
        // Disabling the component stops Update, so EndTurnMessage is sent once.
        if (Time.time - startTime > 2f)
            if (phase == END_PHASE)
            {
                this.enabled = false;
                MessageManager.AddMessage(new EndTurnMessage());
            }
    }

    public virtual void TakeAction()
    {
        this.enabled = true;
        startTime    = Time.time;

        float averageDeckCost = GetAverageDeckCost();
        float averageHandCost = GetAverageHandCost();
        byte  magicRequirement = GetTotalMagicRequirement();

        // This is the target vault count for DropVaults. Example: deck average 3, hand average 4,
        // magic requirement 2 and highest hand card 6 give round(3.5 + 2 + 1.5) = 7.
        manaIncomeTarget = Mathf.Round((averageDeckCost + averageHandCost) / 2 + magicRequirement + (GetHighestCostCardInHand() / 4f));
        Debug.Log($"Average deck cost: {averageDeckCost}; Average hand cost: {averageHandCost};" +
                  $" Magic requirement: {magicRequirement}; Mana income target: {manaIncomeTarget}");
        phase = 0;

        allUnits.Clear();
        actionDelay = Time.time;
    }

    protected virtual void GetSuccessor() { }

    protected virtual void GetLegalActions() { }

    protected float GetAverageDeckCost()
    {
        int totalCost = 0;
        float averageCost = 0f;

        foreach (var card in _player.CardsInDeck)
        {
            totalCost += card.ManaCost;
        }

        // An empty deck gives 0 rather than a division by zero.
        if (_player.CardsInDeck.Count > 0)
            averageCost = (float)totalCost / _player.CardsInDeck.Count;

        return averageCost;
    }

    protected float GetAverageHandCost()
    {
        byte totalCost = 0;
        float averageCost = 0f;

        foreach (CardUnit cardUnit in _player.CardsInHand)
        {
            totalCost += cardUnit.Card.ManaCost;
        }

        // An empty hand gives 0 rather than a division by zero.
        if (_player.CardsInHand.Count > 0)
            averageCost = (float)totalCost / _player.CardsInHand.Count;

        return averageCost;
    }

    /// <summary>
    /// Mana that fielded units need for their actions; GetDrops holds this back from its budget.
    /// </summary>
    protected byte GetTotalMagicRequirement()
    {
        byte amount = 0;
        foreach (var unit in _player.CardsInField)
        {
            amount += unit.ActionManaCost;
        }

        return amount;
    }

    protected byte GetHighestCostCardInDeck()
    {
        byte highest = 0;
        foreach (var card in _player.CardsInDeck)
        {
            if (card.ManaCost > highest)
                highest = card.ManaCost;
        }

        return highest;
    }

    protected byte GetHighestCostCardInHand()
    {
        byte highest = 0;
        foreach (CardUnit cardUnit in _player.CardsInHand)
        {
            if (cardUnit.Card.ManaCost > highest)
                highest = cardUnit.Card.ManaCost;
        }

        return highest;
    }

    protected virtual void GetDrops()
    {
        // chance of dropping rises with remaining mana and falls with hand cost
        float chance = _player.Mana * (100f / 6f);
        byte handCost = 0;
        foreach (CardUnit cardUnit in _player.CardsInHand)
        {
            handCost += cardUnit.Card.ManaCost;
        }
        // Example: 3 mana and a hand costing 12 give 50 + 50 - 12 = 88.
        chance += 50 - handCost;
        Debug.Log("Planning drops; hand size: " + _player.CardsInHand.Count + "; chance of dropping: " + chance + "%");

        // Range(0, 100) yields 0 to 99, so a chance of 100 or more always drops and a chance of 0
        // or less never does.
        if (UnityEngine.Random.Range(0, 100) >= chance)
            return;

        // Amount of mana to spend on dropped cards.
        int budget = _player.Mana - GetTotalMagicRequirement();
        budget = Mathf.Max(budget, 0);

        // First fit in hand order: a card that costs too much is skipped, but cheaper later cards
        // still go. A budget of 5 with costs 3, 4, 2 picks 3 and 2.
        foreach (CardUnit cardUnit in _player.CardsInHand)
        {
            Debug.Log("Checking whether " + cardUnit.Name + ".ManaCost is " + cardUnit.Card.ManaCost + " <= " + budget + "...");
            if (cardUnit.Card.ManaCost <= budget)
            {
                Debug.Log("Selected card to drop: " + cardUnit.Name);
                budget -= cardUnit.Card.ManaCost;
                droppableCards.Add(cardUnit);
            }
        }

    }


    protected virtual void DropVaults()
    {
        if (Time.time < actionDelay + 1f)
            return;

        int vaultCount = 0;
        //this will need to be changed if we add another card with the same function as the vault
        Card vault = CardManager.GetCardFromID(47);
        foreach (var unit in _player.CardsInField)
        {
            if (unit.Card.cardID == vault.cardID)
            {
                vaultCount++;
            }
        }

        // One vault per call, a second apart. Returning without NextPhase makes the next call
        // recount and drop again. This repeats until the target count is reached, mana runs short
        // or no cell is free.
        if (vaultCount < manaIncomeTarget && _player.Mana >= vault.ManaCost)
        {
            List<Cell> availableCells    = BoardManager.GetPlaceArea(vault);
            //2 . select random spot in place area
            Cell       selectedPlaceCell = GetRandomCell(availableCells);
            if (selectedPlaceCell)
                Drop(selectedPlaceCell, new CardUnit(vault, null));

            if (availableCells.Count > 0)
            {
                actionDelay = Time.time;
                return;
            }

            Debug.Log("There are no available cells to drop " + vault.Name + ", aborting...");
        }

        // Hand drops are planned only after vault drops finish, so they use the mana left over.
        GetDrops();

        NextPhase();
    }

    protected virtual void DropCards()
    {
        if (Time.time < actionDelay + 1f)
            return;

        if (droppableCards.Count > 0)
        {
            // Cards drop one per call, a second apart, in the order GetDrops chose.
            var cardToDrop = droppableCards[0];
            droppableCards.RemoveAt(0);

            //1 - find place area
            List<Cell> availableCells    = BoardManager.GetPlaceArea(cardToDrop.Card);
            //2 . select random spot in place area
            Cell       selectedPlaceCell = GetRandomCell(availableCells);
            if (selectedPlaceCell)
                Drop(selectedPlaceCell, cardToDrop);

            if (availableCells.Count > 0)
            {
                actionDelay = Time.time;
                return;
            }

            Debug.Log("There are no available cells to drop " + cardToDrop.Name + ", aborting...");
            // With nowhere to place this card, the rest of the queue is discarded too.
            droppableCards.Clear();
        }

        // Reached once the queue is empty. Every unit gets a target check, but only units with
        // nothing in range are queued to move.
        allUnits.AddRange(PlayerManager.Instance.GetOppoPlayerSession().CardsInField);

        actionableUnits.AddRange(allUnits);
        moveableUnits.AddRange(GetUnitsOuttaRange(allUnits));

        NextPhase();
    }

    /// <summary>
    /// Places a card in a cell
    /// </summary>
    /// <param name="cell">cell to place it in</param>
    /// <param name="cardUnit">the card unit to place</param>
    protected virtual void Drop(Cell cell, CardUnit cardUnit)
    {
        GameManager.ChangeMana(_player, -cardUnit.Card.ManaCost);
        CardManager.UpdateMagicCards(_player);
        BoardManager.Instance.PlaceCard(cardUnit.Card.cardID, cell.Index);
        CardManager.Instance.RemoveCardFromBotHand(_player, cardUnit);

        Debug.Log("Dropped " + cardUnit.Name + " @ Cell " + cell.Index + ", mana now = " + _player.Mana);
        // A vault is a new CardUnit, not one taken from the hand, so the foe hand count isn't
        // lowered for it.
        if (cardUnit.Card.cardID != 47)
        {
            GameSession.FoeHandSize--;
            GameManager.UpdateFoeHandSize();
        }
    }

    protected virtual void UseHeroPower()
    {
        if (Time.time < actionDelay + 1f)
            return;

        // The power fires only at exactly full energy.
        if (_player.heroUnit.energy == _player.heroUnit.Card.energyLimit)
            _player.heroUnit.ActivatePower(-1);
        NextPhase();
    }
    protected virtual void FindAllTargetsStatically()
    {
        // There is no delay gate here, so one unit is checked per frame. actionableUnits must be
        // non-empty on entry, since it is indexed before any count check.
        UnitBase unit = actionableUnits[0]; //the unit we're concerned with
        actionableUnits.RemoveAt(0);

        if (unit.CanAttack)
        {
            Debug.Log(unit.Name + " is checking targets...");
            List<UnitBase> targets = unit.Skills.Action.GetUnitsInRange(BoardManager.Instance.GetCellFromUnit(unit), unit.RangeBonus);

            if (targets.Count > 0)
            {
                targets.AddRange(targets);
                actionUnits.Add(new UnitTargets(unit,targets));
            }
        }

        if (actionableUnits.Count == 0)
        {
            NextPhase();
        }
    }

    protected virtual void FindAllTargetsDynamically()
    {

    }

    protected virtual void AttackEnemies()
    {
        // Entries are consumed from the front. Each attacker makes at most one attack, on its
        // first live target.
        if (Time.time < actionDelay + 1.2f)
            return;

        if (actionUnits.Count > 0)
        {
            var actionUnit = actionUnits[0];
            actionUnits.RemoveAt(0);
            if (actionUnit.unit != null && actionUnit.unit.IsDead == false)
            {
                if (actionUnit.unit.CanAttack)
                {
                    // The entry is already removed, so an attacker that cannot pay is dropped for
                    // this turn.
                    if (actionUnit.unit.ActionManaCost > _player.Mana)
                    {
                        Debug.LogError($"Why can magical unit {actionUnit.unit.Name} use {actionUnit.unit.Skills.Action.Name} if mana ({_player.Mana}) < action cost ({actionUnit.unit.ActionManaCost})?");
                        return;
                    }

                    foreach (var unit in actionUnit.targets)
                    {
                        if (unit != null && unit.IsDead == false)
                        {
                            Debug.Log($"{actionUnit.unit.Name} is checking: {unit.Name}");

                            var cellTargets = new List<Cell> { BoardManager.Instance.GetCellFromUnit(unit) };

                            actionUnit.unit.Attack(cellTargets);

                            CardManager.UpdateMagicCards(_player);
                            actionDelay = Time.time;
                            return;
                        }
                        else
                        {
                            // A dead target is removed and the entry is put back at the front, so
                            // the next call tries its next target. An entry with no targets left
                            // is dropped. Leaving the loop right after Remove stops the foreach
                            // from running over the changed list.
                            actionUnit.targets.Remove(unit);
                            if (actionUnit.targets.Count == 0)
                                return;
                            actionUnits.Insert(0, actionUnit);
                            break;
                        }
                    }



                }
            }
            else
            {
                Debug.LogWarning("Attacker is dead... " + actionUnit.unit?.Name);
            }
        }
        else
        {
            Debug.Log("There are no action units to attack with...");
            NextPhase();
        }
    }

    protected virtual void MoveUnits()
    {
        if (Time.time < actionDelay + 0.6f)
            return;

        // Handles one unit per call, 0.6 seconds apart. The break after Remove ends the loop
        // before the changed list is enumerated again.
        foreach (UnitBase unit in moveableUnits)
        {
            // If there is no point remaining to spend to move units, finish this phase.
            if (_player.MovePoint < unit.MoveCost)
            {
                // Running out of move points ends the phase for all remaining units, not just this
                // one.
                moveableUnits.Clear();
                break;
            }

            if (unit.CanMove && unit.Move > 0)
            {
                Debug.Log(unit.Name + " is considering where to move...");
                List<Cell> possibleLocations = new List<Cell>();

                // This unit has a skill that affects allied units, so the best of these cases... hmm.
                if (unit.Skills.Action && unit.Skills.Action.AffectsAllies)
                {
                    // This unit can heal allies.  Position it in a place where it can heal as many allies as possible, with priority given
                    // to units that are most damaged.
                    if (unit.Skills.Action.damage < 0)
                        possibleLocations = GetDamagedAllyLocations();
                    // This unit only helps allies without healing, e.g., it gives a buff.  Position it wherever allies are.
                    else if (unit.Skills.Action.damage == 0)
                        possibleLocations = GetAllyLocations();
                }

                // If we did not decide on a location based on the above, there are no other allies to interact with.
                if (possibleLocations.Count == 0)
                {
                    // Used only when no ally location applies. Behaviour id 0 heads for any enemy
                    // and id 1 for the enemy hero; any other id leaves the list empty, so the unit
                    // stays put.
                    if (behaviour.id == 0)    // Aggressive
                        possibleLocations = GetEnemyLocations();
                    else if (behaviour.id == 1)    // Rusher
                        possibleLocations = GetEnemyHeroLocation();
                }

                // find the shortest path from the current location of the unit to any location in which they can attack an enemy
                int shortestPath = int.MaxValue;
                List<Cell> chosenPath = null;
                Cell start = BoardManager.Instance.GetCellFromUnit(unit);
                Cell end;

                bool direct = false;
                // Ghost movers may path through occupied cells.
                if (unit.MoveArea is CloseNeighbourMoveArea) { direct = ((CloseNeighbourMoveArea)unit.MoveArea).ghost; }

                // check path from this current location to all possible locations
                foreach (Cell pos in possibleLocations)
                {
                    var path = GetPathToCell(start, pos, direct);

                    // Because of <=, the last location checked wins among paths of equal length.
                    if (path.Count > 0 && path.Count <= shortestPath)
                    {
                        shortestPath = path.Count;
                        chosenPath = path;
                    }
                }


                // Move the unit along the selected path until it is within range of its target(s) or reaches the end of the path.
                if (chosenPath != null && chosenPath.Count > 2)
                {
                    // A path holds the start and the target's cell. Dropping the target's cell
                    // leaves the start at index 0 and the cell beside the target last. It needs
                    // more than two cells for any step to be possible.
                    chosenPath.RemoveAt(chosenPath.Count - 1);  // Remove the last position from the path.

                    string pathStr = string.Empty;
                    foreach (var c in chosenPath)
                        pathStr += "[" + c.Index + "]";
                    Debug.Log(unit.Name + "'s path: " + pathStr);

                    // range is the action's reach plus splash. The step index below is the
                    // smallest of Move, the remaining move points, and path length minus range (at
                    // least 1). The index equals the step count, since the start is index 0.
                    // Example: 6 cells, range 2, Move 3 and 5 points give min(3, 5, 4) = 3. A
                    // range covering the whole path gives 0, and the unit doesn't move.
                    int range = 0;
                    if (unit.Skills.Action != null)
                    {
                        range += unit.ActionRange + unit.Skills.Action.SplashRange;
                    }

                    // Move as many cells along the path as the unit can, either as far as its movement will carry it along the path or until it is just,
                    // barely within range to use its action if it has one.
                    int chosenCellIndex = Mathf.Min(Mathf.Min(unit.Move, _player.MovePoint), chosenPath.Count - Mathf.Max(range, 1));
                    Debug.Log("Considering movement = " + unit.Move);
                    Debug.Log("Considering chosenPath.Count - range = " + chosenPath.Count + " - " + range);
                    Debug.Log("Chosen index = " + chosenCellIndex);
                    if (chosenCellIndex > 0)
                    {
                        end = chosenPath[chosenCellIndex];
                        byte distance = BoardManager.MoveCard(BoardManager.Instance.GetCellFromUnit(unit), end, unit);
                        Debug.Log("Gonna move " + unit.Name + " from Cell[" + start.Index + "] to Cell[" + end.Index + "]...");
                        GameSession.MoveUnit(unit, distance, _player);
                        actionDelay = Time.time;
                    }
                    else
                    {
                        Debug.LogWarning(unit.Name + " is confused on how to \"approach\" targets within its deadzone.");
                    }
                }
                else
                {
                    Debug.Log("No path exists...");
                }
            }
            moveableUnits.Remove(unit);
            break;
        }

        if (moveableUnits.Count == 0)
        {
            NextPhase();
        }
    }

    public Cell GetRandomCell(List<Cell> cells)
    {
        if (cells.Count == 0)
        {
            return null;
        }

        int randomIndex = Random.Range(0, cells.Count);
        return cells[randomIndex];
    }

    /// <summary>
    /// A unit that cannot attack has nothing in range, so it always counts as out of range.
    /// </summary>
    public List<UnitBase> GetUnitsOuttaRange(List<UnitBase> units)
    {
        List<UnitBase> unitsOuttaRange = new List<UnitBase>();
        List<UnitBase> unitsInRange = new List<UnitBase>();

        foreach (UnitBase unit in units)
        {
            if (unit.CanAttack)
                unitsInRange.AddRange(unit.Skills.Action.GetUnitsInRange(BoardManager.Instance.GetCellFromUnit(unit), unit.RangeBonus));
            if (unitsInRange.Count == 0)
            {
                unitsOuttaRange.Add(unit);
            }
            unitsInRange.Clear();
        }
        return unitsOuttaRange;
    }


    protected void NextPhase(int set = 0)
    {
        // A set of 0 means advance by one, so NextPhase cannot jump to phase 0. Resetting
        // actionDelay makes the next phase wait its full delay.
        if (set == 0)
            phase++;
        else
            phase = set;
        actionDelay = Time.time;
        Debug.Log("Phase now = " + phase);
    }

    public List<Cell> GetEnemyLocations()
    {
        var cells = new List<Cell>();
        foreach (var cell in BoardManager.Cells)
        {
            var unit = cell.GetOccupyingUnit();
            if (unit != null && unit.playerID != _player.playerID)
            {
                cells.Add(cell);
                Debug.Log("Adding cell[" + cell.Index + "] because it contains an enemy " + unit.Name);
            }
        }

        return cells;
    }

    /// <summary>
    /// Finds the cell that holds the enemy hero.
    /// </summary>
    public List<Cell> GetEnemyHeroLocation()
    {
        List<Cell> cells = new List<Cell>();
        TowerUnit enemyHero;
        foreach (Cell cell in BoardManager.Cells)
        {
            // A TowerUnit counts as the hero here; the search stops at the first enemy one.
            enemyHero = cell.GetOccupyingUnit() as TowerUnit;
            if (enemyHero != null && enemyHero.playerID != _player.playerID)
            {
                cells.Add(cell);
                Debug.Log("Adding cell[" + cell.Index + "] because it contains the enemy hero, " + enemyHero.Name);
                break;
            }
        }

        return cells;
    }

    public List<Cell> GetAllyLocations()
    {
        List<Cell> cells = new List<Cell>();
        UnitBase occupyingUnit;
        foreach (Cell cell in BoardManager.Cells)
        {
            occupyingUnit = cell.GetOccupyingUnit();
            if (occupyingUnit != null && occupyingUnit.playerID == _player.playerID)
            {
                cells.Add(cell);
                Debug.Log("Adding cell[" + cell.Index + "] because it contains an ally " + occupyingUnit.Name);
            }
        }

        return cells;
    }

    public List<Cell> GetDamagedAllyLocations()
    {
        List<Cell> cells = new List<Cell>();
        UnitBase occupyingUnit;
        foreach (Cell cell in BoardManager.Cells)
        {
            occupyingUnit = cell.GetOccupyingUnit();
            // Only allies that can be healed and are below max Hp count.
            if (occupyingUnit != null && occupyingUnit.playerID == _player.playerID && occupyingUnit.CanHeal && occupyingUnit.Hp < occupyingUnit.MaxHp)
            {
                cells.Add(cell);
                Debug.Log("Adding cell[" + cell.Index + "] because it contains a damaged ally " + occupyingUnit.Name);
            }
        }

        return cells;
    }

    /// <summary>
    /// Find the shortest path from start to end cell.
    /// </summary>
    /// <param name="start">The origin cell</param>
    /// <param name="end">The destination cell</param>
    /// <returns>The path to take from the start cell to the end cell, including both</returns>
    public List<Cell> GetPathToCell(Cell start, Cell end, bool direct = false)
    {
        // Breadth-first search over unweighted neighbours, so a cell is first reached by the
        // fewest steps.
        var queue = new Queue<Cell>();
        queue.Enqueue(start);

        // Dictionary of discovered cells and their parents.
        Dictionary<Cell, Cell> parents = new Dictionary<Cell, Cell>();

        Cell current = null;
        while (queue.Count > 0)
        {
            // Process each element of the queue.  Neighbours that are neither already in the dictionary nor occupied by another unit
            // are queued and added to the dictionary with their source cell.
            current = queue.Dequeue();
            if (current == end)
            {
                // We're done after the destination (end) cell is dequeued.
                break;
            }
            foreach (Cell neighbour in current.neighbours)
            {
                // Occupied cells block the path unless direct is set. The end cell is allowed even
                // when occupied, so a path can end on an occupied cell.
                if (!parents.ContainsKey(neighbour) && (neighbour.GetOccupyingUnit() == null || direct || neighbour == end))
                {
                    // Queue this cell and make it so that it knows who its parent is.
                    queue.Enqueue(neighbour);
                    parents.Add(neighbour, current);
                }
            }
        }

        // Find path from end to start: This will be the reverse order as the path is also recorded sequentially from start to end.
        current = end;
        List<Cell> path = new List<Cell>();
        // Walks parents back from the end. If the end was never reached, or start equals end, the
        // result is empty. Otherwise it runs from start to end inclusive.
        while (current != start)
        {
            if (!parents.ContainsKey(current))
            {
                UnityEngine.Debug.LogWarning("No path found from cell[" + start.Index + "] to cell[" + end.Index + "]");
                break;
            }

            path.Add(current);
            current = parents[current];
        }

        if (path.Count > 0)
        {
            path.Add(start);
            path.Reverse();
        }

        return path;
    }
}
