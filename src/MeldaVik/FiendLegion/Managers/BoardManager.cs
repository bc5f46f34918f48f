/*
 * Keeps the shared board state in static fields: the cells and an index-to-cell map, the units on
 * the board, the killed units, the selected cells and the two main tower units. Initialize loads
 * the Board config, and SetupBoard then gathers the active cells, adds a hidden input plane and
 * creates both towers; CleanUp empties the lists between sessions. Card placement comes in two
 * ways: a Cell for the main player, or a card id and cell index for the opponent. Both paths go
 * through InitCard and InitUnit, which register the unit and rebuild group skills. Each display
 * method changes cell tiles and later puts each cell back to its Cached or base tile, and it
 * tracks unit highlights in _highlightedUnits. Unit death, turn start, moves and control-area
 * updates keep these lists and the players' fields in step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MeldaVik.AssetManagement;
using MeldaVik.Core;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Session;
using MeldaVik.FiendLegion.Skill;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.MessagingSystem;
using MeldaVik.Utility;
using static MeldaVik.Utility.CameraHelper;

namespace MeldaVik.FiendLegion.Managers
{
	/// <summary>
	/// Almost all state is static, so the static helpers work without the instance; only the card
	/// model pool, the attack area set and the move area list belong to the instance.
	/// </summary>
	public class BoardManager : Singleton<BoardManager>
	{
		// Cell
		public static Cell PlacementCell = null;
		/// <summary>
		/// Destroyed by HideAllArea; nothing in this class assigns it.
		/// </summary>
		public static GameObject ConfirmCell = null;
		public static List<Cell> Cells = new List<Cell>();
		public static Board BoardConfig;
		/// <summary>
		/// Keyed by Cell.Index and filled in SetupBoard; the overloads that take int cell indexes
		/// resolve cells through it and give up when an index is missing.
		/// </summary>
		public static Dictionary<int, Cell> cellMap = new Dictionary<int, Cell>();

		/// <summary>
		/// Cells that were last controlled by each tower; UpdateControlArea resets them to Neutral
		/// before it works out the new areas.
		/// </summary>
		static List<Cell> blueArea = new List<Cell>();
		static List<Cell> redArea = new List<Cell>();

		// Archives for drag-drop
		public static List<CardUnit> CardUnitsOnBoard = new List<CardUnit>();
		/// <summary>
		/// Units whose Skills.Group is set; InitUnit adds them and several methods ungroup and
		/// regroup them around board changes.
		/// </summary>
		public static List<UnitBase> GroupSkillsOnBoard = new List<UnitBase>();
		public static List<UnitBase> AllUnitsOnBoard = new List<UnitBase>();
		/// <summary>
		/// Filled by UnitDead, split by whether the dead unit belonged to the main player.
		/// </summary>
		public static List<CardUnit> EnemyCardUnitsKilled = new List<CardUnit>();
		public static List<CardUnit> MineCardUnitsKilled = new List<CardUnit>();

		// FX
		List<GameObject> _cardModelPool             = new List<GameObject>();

		// Card
		private static BoardBuilder boardBuilder;
		/// <summary>
		/// Kept in parallel with selectionCounters: AddSelectedCell adds one entry to each, and
		/// ClearSelectedCells empties both.
		/// </summary>
		public static List<Cell> SelectedCells = new List<Cell>();
		public static List<GameObject> selectionCounters = new List<GameObject>();
		private static TowerUnit _blueMainTowerUnit;
		private static TowerUnit _redMainTowerUnit;
		private static Transform _graveyard;

		/// <summary>
		/// Units lose their entry in SetOperable, HideMixedArea and HideAtkArea; HideAll turns off
		/// every highlight still listed and then empties the list.
		/// </summary>
		public static List<UnitBase> _highlightedUnits = new List<UnitBase>();
		/// <summary>
		/// A set, so a cell reached more than once by ShowAtkArea is stored once and restored once
		/// by HideMixedArea.
		/// </summary>
		private HashSet<Cell> _possibleAtkArea = new HashSet<Cell>();
		private List<Cell> _moveArea = new List<Cell>();
		private static UnitBase _curUnit;
		/// <summary>
		/// Counts occupied cells in the last ShowAtkArea pass, whatever side the occupant is on.
		/// </summary>
		public static byte TargetsInRange;

	#region Properties
		public static BoardManager Instance => _Instance;
		public static TowerUnit BlueTower => _blueMainTowerUnit;
		public static TowerUnit RedTower => _redMainTowerUnit;
		public static Transform Graveyard => _graveyard;

		public static UnitBase CurUnit
		{
			get {return _curUnit;}
			// When the selection moves away from a unit, SetOperable runs on the old one so its
			// highlight goes back to Operatable or off. Setting the same unit again changes
			// nothing.
			set
			{
				if (value != _curUnit && _curUnit != null)
					SetOperable(_curUnit);

				_curUnit = value;
				// Setting the value to null also hides the card description.
				if (value == null)
					GameManager.HideCardDescription();
			}
		}
	#endregion

	#region Unity Messages
		public void Initialize()
		{
			// Loads the config only once; later calls keep the first one loaded.
			if (BoardConfig == null)
				BoardConfig = AssetManager.Instance.GetResource<Board>(StaticStrings.GetFilePath(FilePath.Board));
		}
		/// <summary>
		/// Does not clear cellMap, the selection lists or the tower references. SetupBoard clears
		/// cellMap and replaces the towers.
		/// </summary>
		public void CleanUp()
		{
			_curUnit = null;

			Cells.Clear();
			CardUnitsOnBoard.Clear();
			AllUnitsOnBoard.Clear();
			GroupSkillsOnBoard.Clear();
			EnemyCardUnitsKilled.Clear();
			MineCardUnitsKilled.Clear();

			_cardModelPool.Clear();
			_highlightedUnits.Clear();
			_possibleAtkArea.Clear();
			_moveArea.Clear();

			blueArea.Clear();
			redArea.Clear();
		}
	#endregion

	#region Archives for drag-drop
	    /// <summary>
	    /// Needs a scene object tagged BoardBuilder, and Initialize must run first because
	    /// CreateTowers instantiates BoardConfig.heroPrefab. Cells are appended to the list, so
	    /// CleanUp is needed before a second setup.
	    /// </summary>
	    public void SetupBoard(string emptyPlaneName)
	    {
		    // basic setup
		    _graveyard = new GameObject("Graveyard").transform;

		    boardBuilder = GameObject.FindGameObjectWithTag("BoardBuilder").GetComponent<BoardBuilder>();

		    cellMap.Clear();
		    List<Cell> cells = boardBuilder.GetActiveCells();
		    Cells.AddRange(cells);

		    foreach (Cell cell in cells)
		    {
			    // Dictionary.Add throws if two active cells share an Index.
			    cellMap.Add(cell.Index, cell);
		    }
		    
		    // create a very simple dummy board to capture fingerpoint event over the main board region
		    GameObject dummyBoard = GameObject.CreatePrimitive(PrimitiveType.Plane);
		    // Only the renderer is turned off, so the primitive's collider still catches pointer
		    // raycasts over the board.
		    dummyBoard.GetComponent<MeshRenderer>().enabled = false;
		    dummyBoard.transform.SetParent(boardBuilder.board.transform);
		    // Unity's plane primitive is 10 by 10 units, so a scale of 10 gives 100 by 100 local
		    // units, enough to cover the whole board.
		    dummyBoard.transform.localScale = Vector3.one * 10f;
		    // Lowered by 0.1 so the real cells above it are hit before this catch-all plane.
		    dummyBoard.transform.Translate(0 , -0.1f, 0);
		    dummyBoard.name =  emptyPlaneName;
		    Utility.GameObjectHelper.SetLayer(dummyBoard, "Scene");
		    
		    CreateTowers();
		    
	    }
	    
	    public static void ClearSelectedCells()
		{
			SelectedCells.Clear();
			foreach (GameObject go in selectionCounters)
			{
				UnityEngine.Object.Destroy(go);
			}
			selectionCounters.Clear();
		}
	    
	    public static void AddSelectedCell(Cell cell)
	    {
		    SelectedCells.Add(cell);
		    GameObject go = Instantiate(AssetManager.Instance.multiTarget, cell.Position, Quaternion.identity);
		    // The label is the 1-based selection order: the third cell selected shows "3".
		    go.GetComponent<MultiTargetDisplay>().text.text = SelectedCells.Count.ToString();
		    selectionCounters.Add(go);
	    }

	    public static List<Cell> GetPlaceArea(Card card)
	    {
		    List<Cell> cells = new List<Cell>();
			foreach (Cell cell in Cells)
			{
				// Filters with the current player's id, which can differ from the main player.
				if (IsDroppable(card, cell, GameManager.CurPlayer.playerID))
				{
					cells.Add(cell);
				}
			}
			return cells;
	    }
	    public void ShowPlaceArea(Card card)
		{
			List<Cell> cells = GetPlaceArea(card);
			foreach (Cell cell in cells)
			{
				// HideAllArea undoes these tiles, since it restores every cell whose current tile
				// differs from its base TileType.
				cell.ChangeTile(TileType.Target, false);
			}
		}
		public void ShowMoveArea(Cell startCell, UnitBase unit)
		{
			// Stores the result so HideMixedArea can restore exactly these cells. The start cell
			// gets a MoveHeal tile so it looks different from the reachable cells.
			_moveArea = unit.GetMovableCells(Cells, startCell, GameManager.MainPlayer.MovePoint);
			foreach (Cell cell in _moveArea)
			{
				if (cell != startCell)
					cell.ChangeTile(TileType.MoveRange, false);
				else
					cell.ChangeTile(TileType.MoveHeal, false);
			}
		}
		public void HideMoveArea(Cell startCell, UnitBase unit)
		{
			// Works out the cells again from the same inputs instead of reading the stored list,
			// then puts each one back to its Cached tile.
			_moveArea = unit.GetMovableCells(Cells, startCell, GameManager.MainPlayer.MovePoint);
			foreach (Cell cell in _moveArea)
			{
				cell.ChangeTile(cell.Cached, false);
			}
		}
		public void HideAllArea()
		{
			foreach (Cell cell in Cells)
			{
				// Only cells whose current tile differs from their base TileType are redrawn.
				if (cell.TileType != cell.CurTileType)
					cell.ChangeTile(cell.TileType, false);
			}

			_possibleAtkArea.Clear();
			_moveArea.Clear();

			Destroy(ConfirmCell);
		}
		/// <summary>
		/// After everything is cleared, the main player's field units that can still act get their
		/// Operatable highlight back. Those units include the tower added in CreateTowers.
		/// </summary>
		public void HideAllExceptOperable()
		{
			HideAll();
			foreach (UnitBase unit in GameManager.MainPlayer.CardsInField)
			{
				SetOperable(unit);
			}
		}

		public void HideAll()
		{
			HideAllArea();
			foreach (UnitBase unit in _highlightedUnits)
			{
				unit.HighlightOff();
			}
			_highlightedUnits.Clear();
		}

		/// <summary>
		/// With no SkillDisplay, or one without an OperationArea, only the centre cell is marked.
		/// Otherwise each cell in range is recorded and tinted by skill side. For enemy skills, a
		/// MoveRange cell becomes MoveAttack, a MoveHeal cell stays as it is, and any other cell
		/// becomes AtkRange. For friendly skills, MoveRange becomes MoveHeal and other cells become
		/// Heal. For example, a cell already shown as MoveRange with an enemy skill becomes
		/// MoveAttack.
		/// </summary>
		public void ShowAtkArea(Cell center, UnitBase unit)
		{
			if (!unit.SkillDisplay || unit.SkillDisplay && !unit.SkillDisplay.OperationArea)
			{
				ShowPlacementCell(center);
				return;
			}

			List<Cell> cells = unit.SkillDisplay.GetCellsInRange(center, unit.RangeBonus);
			// Reset on every call, so the count covers only this pass.
			TargetsInRange = 0;
			foreach (Cell cell in cells)
			{
				UnitBase occupyingUnit = cell.GetOccupyingUnit();
				_possibleAtkArea.Add(cell);

				if (unit.SkillDisplay.AffectsEnemies)
				{
					if (cell.CurTileType == TileType.MoveRange)
						cell.ChangeTile(TileType.MoveAttack, true);
					else if(cell.CurTileType != TileType.MoveHeal)
						cell.ChangeTile(TileType.AtkRange, true);
					// Any occupant is highlighted and counted, including the player's own units.
					if (occupyingUnit != null)
					{
						occupyingUnit.HighlightOn(HighlightType.OppoTargeted);
						TargetsInRange++;
					}
				}
				else
				{
					if (cell.CurTileType == TileType.MoveRange)
						cell.ChangeTile(TileType.MoveHeal, true);
					else if (cell.CurTileType != TileType.MoveHeal)
						cell.ChangeTile(TileType.Heal, true);
					if (occupyingUnit != null)
					{
						occupyingUnit.HighlightOn(HighlightType.FriendTargeted);
						TargetsInRange++;
					}
				}
			}
		}

		public void ShowMixedArea(UnitBase unit)
		{
			Cell thisCell = GetCellFromUnit(unit);
			ShowMixedArea(thisCell, unit);
		}

		/// <summary>
		/// The move area is drawn first so that ShowAtkArea can see MoveRange tiles and blend them
		/// into MoveAttack or MoveHeal.
		/// </summary>
		public void ShowMixedArea(Cell center, UnitBase unit)
		{
			Instance.ShowMoveArea(center, unit);
			Instance.ShowAtkArea(center, unit);
		}
		/// <summary>
		/// Restores the cells stored by ShowMoveArea and ShowAtkArea. Only units that are not the
		/// player's own lose their highlight, so own units keep Operatable.
		/// </summary>
		public void HideMixedArea()
		{
			foreach (Cell cell in _moveArea)
			{
				cell.ChangeTile(cell.Cached, false);
			}
			foreach (Cell cell in _possibleAtkArea)
			{
				cell.ChangeTile(cell.Cached, false);
				UnitBase occupyingUnit = cell.GetOccupyingUnit();
				if (occupyingUnit != null && !occupyingUnit.IsMine)
				{
					_highlightedUnits.Remove(occupyingUnit);
					occupyingUnit.HighlightOff();
				}
			}
			_moveArea.Clear();
			_possibleAtkArea.Clear();
		}

		/// <summary>
		/// Unlike the overload without arguments, this one works out both areas again from the
		/// centre and the unit.
		/// </summary>
		public void HideMixedArea(Cell center, UnitBase unit)
		{
			HideMoveArea(center, unit);
			HideAtkArea(center, unit);
		}
		public void AddToHighlighted(UnitBase unit)
		{
			// Skips units already listed, so each unit is listed at most once.
			if (!_highlightedUnits.Contains(unit))
			{
				_highlightedUnits.Add(unit);
			}
		}
		/// <summary>
		/// Uses the same early exit as ShowAtkArea, then works out the range again. Occupants lose
		/// their target highlight, and those that can still act get Operatable back.
		/// </summary>
		public void HideAtkArea(Cell center, UnitBase unit)
		{
			if (!unit.SkillDisplay || unit.SkillDisplay && !unit.SkillDisplay.OperationArea)
			{
				HidePlacementCell(center);
				return;
			}
			List<Cell> cells = unit.SkillDisplay.GetCellsInRange(center, unit.RangeBonus);
			foreach (Cell cell in cells)
			{
				cell.ChangeTile(cell.Cached, false);
				UnitBase occupyingUnit = cell.GetOccupyingUnit();
				if (occupyingUnit != null)
				{
					_highlightedUnits.Remove(occupyingUnit);
					occupyingUnit.HighlightOff();
					if (IsOperable(occupyingUnit))
						occupyingUnit.HighlightOn(HighlightType.Operatable);
				}
			}
		}

		private void ShowPlacementCell(Cell cell)
		{
			cell.ChangeTile(TileType.Heal, true);
		}

		private void HidePlacementCell(Cell cell)
		{
			cell.ChangeTile(cell.Cached, false);
		}

		/// <summary>
		/// Always zooms out. Resets only while a unit is selected: setting CurUnit to null makes
		/// the setter re-check the old unit and hide the card description.
		/// </summary>
		public void HideCurrent()
		{
			GameManager.ZoomOut();
			if (CurUnit != null)
			{
				HideAllExceptOperable();
				CurUnit = null;
			}
		}

		public bool IsInMoveRange(Cell startCell, Cell targetCell)
		{
			// CurUnit must be set. The range uses the main player's move points.
			List <Cell> cells = CurUnit.GetMovableCells(Cells, startCell, GameManager.MainPlayer.MovePoint);
			return cells.Contains(targetCell);
		}

		public bool IsInAttackRange(UnitBase target)
		{
			return IsInAttackRange(GetCellFromUnit(target));
		}

		public bool IsInAttackRange(Cell cell)
		{
			// Range is measured from CurUnit's own cell with its Action skill, not with
			// SkillDisplay.
			List<Cell> cells = CurUnit.Skills.Action.GetCellsInRange(GetCellFromUnit(CurUnit), CurUnit.RangeBonus);
			return cells.Contains(cell);
		}

		/// <summary>
		/// Reuses the first inactive child of the graveyard, where UnitDead parks dead units'
		/// objects, and detaches it from the graveyard. If there is none, it loads a new instance
		/// and adds it to the pool. The model is placed 1.5 units above pos.
		/// </summary>
		GameObject GetAvailableCardModel(Card card, Vector3 pos)
		{
			GameObject cardModel = null;
			
			foreach (Transform child in _graveyard.transform)
			{
				if (child.gameObject.activeSelf == false)
				{
					cardModel = child.gameObject;
					cardModel.transform.SetParent(null);
					break;
				}
			}
			if (cardModel == null)
			{
				cardModel = AssetManager.Instance.GetInstance(StaticStrings.GetFilePath(FilePath.CardModel), false);
				_cardModelPool.Add(cardModel);
			}

			cardModel.transform.position = pos + Vector3.up * 1.5f;
			return cardModel;
		}

		/// <summary>
		/// Frees the cell, drops the unit from the board lists and parks its object in the
		/// graveyard for reuse. The unit's mana cost goes as energy to the other player, and the
		/// mana popup is refreshed for the owner who lost the unit.
		/// </summary>
		public void UnitDead(CardUnit cardUnit)
		{
			// Ungroups the dead unit before it leaves GroupSkillsOnBoard.
			foreach (UnitBase unit in GroupSkillsOnBoard)
			{
				if (unit == cardUnit)
					unit.Ungroup();
			}
			GetCellFromUnit(cardUnit).SetOccupyingUnit(null);
			CardUnitsOnBoard.Remove(cardUnit);
			AllUnitsOnBoard.Remove(cardUnit);
			GroupSkillsOnBoard.Remove(cardUnit);
			cardUnit.UnitGameObject.transform.SetParent(_graveyard);
			if (cardUnit.playerID == GameManager.MainPlayer.playerID)
			{
				GameManager.MainPlayer.CardsInField.Remove(cardUnit);
				GameManager.OpponentPlayer.GainEnergy(cardUnit.Card.ManaCost);
				GameManager.UpdateManaPopup(GameManager.MainPlayer);

				MineCardUnitsKilled.Add(cardUnit);
				// The main player loses only once both their field list and their hand are empty.
				if (GameManager.MainPlayer.CardsInField.Count == 0 && GameManager.MainPlayer.CardsInHand.Count == 0)
				{
					PlayerStatusMessage lossMessage = new PlayerStatusMessage(GameManager.MainPlayer.playerID, PlayerStatus.Loss);
					MessageManager.AddMessage(lossMessage);
				}
			}
			else
			{
				GameManager.OpponentPlayer.CardsInField.Remove(cardUnit);
				GameManager.MainPlayer.GainEnergy(cardUnit.Card.ManaCost);
				GameManager.UpdateManaPopup(GameManager.OpponentPlayer);

				EnemyCardUnitsKilled.Add(cardUnit);
			}

		}

		/// <summary>
		/// Ungroups every group unit and then groups them all again, so group effects are rebuilt
		/// from the current board. It then lets only the side whose turn starts run start hooks,
		/// and only the other side run end hooks. For example, with isStart true, the player's own
		/// units get OnStartEnabled and the opponent's units get OnEndEnabled. Both flags are
		/// turned on again afterwards.
		/// </summary>
		public void OnStartTurn(bool isStart)
		{
			foreach (UnitBase unit in GroupSkillsOnBoard)
			{
				unit.Ungroup();
			}
			foreach (UnitBase unit in GroupSkillsOnBoard)
			{
				unit.Group();
			}

			foreach (UnitBase unit in AllUnitsOnBoard)
			{
				unit.OnStartEnabled = unit.IsMine == isStart;
				unit.OnEndEnabled = !(unit.IsMine == isStart);
			}
			ExecuteOnStartTurnSkills(isStart);
			foreach (UnitBase unit in AllUnitsOnBoard)
			{
				unit.OnStartEnabled = true;
				unit.OnEndEnabled = true;
			}
		}

		void ExecuteOnStartTurnSkills(bool isStart)
		{
			// Iterates backwards, so if a unit removes itself from the list during its hook (for
			// example by dying), the units not yet visited keep their indexes.
			for (int i = AllUnitsOnBoard.Count - 1; i >= 0; i--)
			{
				AllUnitsOnBoard[i].OnStartTurn(isStart);
			}
		}

		/// <summary>
		/// Blue is always the main player and red the opponent. Each tower's hero cell is picked by
		/// the player's MySide value. The towers face each other, join AllUnitsOnBoard for turn
		/// hooks and join their players' CardsInField. The final HideAllArea draws every cell with
		/// its base tile.
		/// </summary>
		private void CreateTowers()
		{
			GameObject mainTower = Instantiate(BoardConfig.heroPrefab);
			GameObject oppoTower = Instantiate(BoardConfig.heroPrefab);
			_blueMainTowerUnit = new TowerUnit();
			_redMainTowerUnit = new TowerUnit();
			_blueMainTowerUnit.IsMine = true;
			_redMainTowerUnit.IsMine = false;

			_blueMainTowerUnit.playerID = PlayerManager.Instance.MainPlayerSession.playerID;
			_redMainTowerUnit.playerID = PlayerManager.Instance.GetOppoPlayerSession().playerID;

			_blueMainTowerUnit.Init(mainTower);
			_redMainTowerUnit.Init(oppoTower);
			boardBuilder.heroCells[(int)PlayerManager.Instance.MainPlayerSession.MySide].SetOccupyingUnitSneaky(_blueMainTowerUnit);
			boardBuilder.heroCells[(int)PlayerManager.Instance.GetOppoPlayerSession().MySide].SetOccupyingUnitSneaky(_redMainTowerUnit);
			boardBuilder.heroCells[(int)PlayerManager.Instance.MainPlayerSession.MySide].SetOccupyingUnit(_blueMainTowerUnit);
			boardBuilder.heroCells[(int)PlayerManager.Instance.GetOppoPlayerSession().MySide].SetOccupyingUnit(_redMainTowerUnit);
			_blueMainTowerUnit.StartActive();
			_redMainTowerUnit.StartActive();
			_blueMainTowerUnit.SetFaceTarget(_redMainTowerUnit.UnitGameObject);
			_redMainTowerUnit.SetFaceTarget(_blueMainTowerUnit.UnitGameObject);
			AllUnitsOnBoard.Add(_blueMainTowerUnit);
			AllUnitsOnBoard.Add(_redMainTowerUnit);
			PlayerManager.Instance.MainPlayerSession.CardsInField.Add(_blueMainTowerUnit);
			PlayerManager.Instance.GetOppoPlayerSession().CardsInField.Add(_redMainTowerUnit);

			HideAllArea();
		}

		/// <summary>
		/// Returns the cell index on success. It returns -1 for a null cell, a cell the card cannot
		/// be dropped on, or a targeted spell whose affected cells hold no unit. The drop check
		/// uses the current player, but the card is placed for the main player.
		/// </summary>
		public int PlaceCard(CardUnit cardUnit, Cell cell)
		{
			// if there is a cell
			if (cell != null)
			{
				// protect from invalid input
				if (!IsDroppable(cardUnit.Card, cell, GameManager.CurPlayer.playerID))
				{
					return -1;
				}
				if (cardUnit.Card.DropType == CardDropType.Unit)
				{
					// For unit cards the blue tower's Summon runs on the cell before the card is
					// set up.
					_blueMainTowerUnit.Summon(cell);
				}

				if (cardUnit.Card.Type == CardType.Spell && cardUnit.Card.DropType == CardDropType.Target)
				{
					List<Cell> cells = cardUnit.Skills.Action.GetAffectedCells(cell, cell);
					List<UnitBase> units = GetUnitsFromCells(cells);
					if (units.Count == 0)
						return -1;
				}
				
				PlayerSession player = PlayerManager.Instance.MainPlayerSession;
				InitCard(cardUnit, cell, player);
				return cell.Index;
			}

			return -1;
		}

		/// <summary>
		/// Places an opponent card from a card id and a cell index. It returns null for an unknown
		/// index, a card that could not be created, or a cell the card cannot be dropped on. This
		/// path has no empty-target check for spells.
		/// </summary>
		public CardUnit PlaceCard(ushort cardID, int cellIndex)
		{
			
			Cell cell;
			if (!cellMap.TryGetValue(cellIndex, out cell))
				return null;
			PlayerSession player = PlayerManager.Instance.GetOppoPlayerSession();
			CardUnit cardUnit = CardManager.Instance.AddCardUnit(cardID);
			if (cardUnit == null || !IsDroppable(cardUnit.Card, cell, player.playerID))
				return null;
			if (cardUnit.Card.DropType == CardDropType.Unit)
			{
				_redMainTowerUnit.Summon(cell);
			} 
			InitCard(cardUnit, cell, player);
			return cardUnit;
		}

		/// <summary>
		/// Sets the owner and IsMine, then handles the card by drop type. Spell board effects play
		/// on the player's own turn, or on the opponent's turn unless HideOnBoardFX is set.
		/// </summary>
		public void InitCard(CardUnit cardUnit, Cell cell, PlayerSession player, float delay = 0.5f)
		{
			cardUnit.playerID = player.playerID;
			cardUnit.IsMine = cardUnit.playerID == GameManager.MainPlayer.playerID;
			if (cardUnit.Card.DropType == CardDropType.Unit)
			{
				player.CardsInField.Add(cardUnit);
			}

			// Play on board fx
			if (GameManager.MyTurn || !cardUnit.Card.HideOnBoardFX)
			{
				if (cardUnit.Card.OnBoardEffect != null && cardUnit.Card.Type == CardType.Spell)
				{
					FXManager.Instance.AddEffectToPlay(cardUnit.Card.OnBoardEffect, cell.gameObject);
				}
			}
			// If the card is a summon, instantiate the card model
			if (cardUnit.Card.DropType == CardDropType.Unit)
			{
				GameObject unitObject = GetAvailableCardModel(cardUnit.Card, cell.Position);
				InitUnit(cardUnit, cell, player, unitObject);

				// The model stays hidden until the delay ends and is not shown if the unit died in
				// the meantime. The screen shake follows 0.14 s later, at 0.64 s with the default
				// delay.
				TimeManager.Instance.RegisterTimer(delay, ()=>
				{
					if (!cardUnit.IsDead)
						unitObject.SetActive(true);
				});

				TimeManager.Instance.RegisterTimer(delay + .14f, ()=>
				{
					Shaker.Begin(Shaker.dropUnit);
				});

			}
			else
			{
				// Cards that are not units trigger their Action at once, with the drop cell as the
				// only target.
				cardUnit.Skills.Action.Trigger(cardUnit, cell, new List<Cell>(){cell});
				HideAllExceptOperable();
			}
		}

		// Initialize a unit that just dropped onto the board
		public static void InitUnit(CardUnit cardUnit, Cell cell, PlayerSession player, GameObject go)
		{
			cardUnit.Init(go);
			// Kept hidden so that InitCard's timer can reveal it.
			go.SetActive(false);
			// Removing before adding keeps a single entry and moves the unit to the end of both
			// lists.
			CardUnitsOnBoard.Remove(cardUnit);
			AllUnitsOnBoard.Remove(cardUnit);
			CardUnitsOnBoard.Add(cardUnit);
			AllUnitsOnBoard.Add(cardUnit);
			cell.SetOccupyingUnit(cardUnit);
			// A dead unit still occupies the cell and stays in the lists, but skips OnBoard and
			// grouping.
			if (cardUnit.IsDead) //Edge case, could happen if your opponent uses a legacy card and kills the unit
				return;
			
			cardUnit.OnBoard();

			// Add a unit to grouped skill unit list
			if (cardUnit.Skills.Group != null)
			{
				// remove from it in case it's already there
				GroupSkillsOnBoard.Remove(cardUnit);
				GroupSkillsOnBoard.Add(cardUnit);
			}
			// Initialize grouped skills for all skill units I own
			foreach (UnitBase unit in GroupSkillsOnBoard)
			{
				if (unit.playerID == player.playerID)
				{
					unit.Group();
				}
			}
		}

		/// <summary>
		/// Does nothing if the start cell is unknown or empty, or if any target index is unknown;
		/// in that case CurUnit is left unchanged.
		/// </summary>
		public void AttackUnit(int from, List<int> to)
		{
			Cell fromCell;
			if (to == null || !cellMap.TryGetValue(from, out fromCell) || fromCell.GetOccupyingUnit() == null)
				return;
			List <Cell> cells = new List<Cell>();
			foreach (int index in to)
			{
				Cell target;
				if (!cellMap.TryGetValue(index, out target))
					return;
				cells.Add(target);
			}
			// Selecting through the property makes the setter re-check the unit that was selected
			// before.
			CurUnit = fromCell.GetOccupyingUnit();
			CurUnit.Attack(cells);
		}
		
		/// <summary>
		/// Ungroups the units for which GameManager.IsOwned is true, moves the occupant, then
		/// regroups them so group effects follow the new position. Returns the distance measured by
		/// the unit's MoveArea.
		/// </summary>
		public static byte MoveCard(Cell startCell, Cell targetCell, UnitBase unit)
		{
			foreach (UnitBase grouped in GroupSkillsOnBoard)
			{
				if (GameManager.IsOwned(grouped))
					grouped.Ungroup();
			}
			startCell.SetOccupyingUnit(null);
			targetCell.SetOccupyingUnit(unit);

			foreach (UnitBase grouped in GroupSkillsOnBoard)
			{
				if (GameManager.IsOwned(grouped))
					grouped.Group();
			}

			return GetMoveDistance(startCell, targetCell, unit);
		}

		/// <summary>
		/// Returns 0 when either index is unknown or the start cell is empty.
		/// </summary>
		public static byte MoveCard(int from, int to)
		{
			Cell fromCell;
			Cell toCell;
			if (!cellMap.TryGetValue(from, out fromCell) || !cellMap.TryGetValue(to, out toCell) || fromCell.GetOccupyingUnit() == null)
				return 0;
			return MoveCard(fromCell, toCell, fromCell.GetOccupyingUnit());
		}

		public static byte GetMoveDistance(Cell from, Cell to, UnitBase unit)
		{
			return unit.MoveArea.GetDistance(Cells, from, to, unit.Move);
		}

		/// <summary>
		/// Linear scan using Cell.IsThis; returns null for a unit not on the board.
		/// </summary>
		public Cell GetCellFromUnit(UnitBase unit)
		{
			for (Byte i = 0; i < Cells.Count; i++)
			{
				if (Cells[i].IsThis(unit))
					return Cells[i];
			}

			return null;
		}

		public int GetUnitsDistance(UnitBase from, UnitBase to)
		{
			return OperationAreaBase.GetDirectDistance(Cells, GetCellFromUnit(from), GetCellFromUnit(to));
		}

		// this has no where to be because the list needs to be in static and it's between cells, skills, and unit base. boardmanager may be a good place.
		public static List<UnitBase> GetUnitsFromCells(List<Cell> cells)
		{
			List<UnitBase> units = new List<UnitBase>();
			foreach (Cell cell in cells)
			{
				if (cell.GetOccupyingUnit() != null)
				{
					units.Add(cell.GetOccupyingUnit());
				}
			}

			return units;
		}

		/// <summary>
		/// A null cell fails. HomeBase cards need a cell the player owns, and EnemyTerritory cards
		/// need one they do not own. Unit cards also need an empty cell, while all other cards
		/// pass. For example, a HomeBase unit card on an empty owned cell returns true, and the
		/// same card on an occupied owned cell returns false.
		/// </summary>
		public static bool IsDroppable(Card card, Cell cell, ulong playerID)
		{
			if (cell == null) return false;
			if(card.DropArea == CardDropArea.HomeBase && !cell.IsOwnedBy(playerID))
			{
				return false;
			}
			if(card.DropArea == CardDropArea.EnemyTerritory && cell.IsOwnedBy(playerID))
			{
				return false;
			}
			if (card.DropType == CardDropType.Unit)
			{
				return cell.GetOccupyingUnit() == null;
			}

			return true;
		}

		public void ShowPointerCells(UnitBase unit)
		{
			ShowPointerCells(GetCellFromUnit(unit));
		}

		/// <summary>
		/// Records the hovered cell. While the game is in SelectTarget and the cell is in attack
		/// range, it marks the hovered cell as Target. For Multiple selection it marks every cell
		/// GetAffectedCells returns from CurUnit's cell to the hovered cell. Occupants get the
		/// hover-attack effect.
		/// </summary>
		public void ShowPointerCells(Cell c)
		{
			Cell.CurCellMouseIn = c;
			if (GameManager.CurState == GameState.SelectTarget && IsInAttackRange(c))
			{

				List<Cell> cells = new List<Cell>();
				TargetSelectType targetType = CurUnit.Skills.Action.TargetSelect;
				if (targetType == TargetSelectType.Multiple)
				{
					cells.AddRange(CurUnit.Skills.Action.GetAffectedCells(GetCellFromUnit(CurUnit), c));
				}
				else
				{
					cells.Add(c);
				}

				foreach (Cell cell in cells)
				{
					cell.ChangeTile(TileType.Target, true);
					UnitBase unit = cell.GetOccupyingUnit();
					if (unit != null)
					{
						unit.HoverAttack(true);
					}
				}
			}
		}

		public void HidePointerCells(UnitBase unit)
		{
			HidePointerCells(GetCellFromUnit(unit));
		}

		public void HidePointerCells(Cell c)
		{
			// Returns early when no hovered cell is recorded, so a second call does nothing.
			// Otherwise it undoes what ShowPointerCells drew for the same cell.
			if (Cell.CurCellMouseIn == null)
			{
				return;
			}
			Cell.CurCellMouseIn = null;
			if (GameManager.CurState == GameState.SelectTarget && IsInAttackRange(c))
			{
				List<Cell> cells = new List<Cell>();
				TargetSelectType targetType = CurUnit.Skills.Action.TargetSelect;
				if (targetType == TargetSelectType.Multiple)
				{
					cells.AddRange(CurUnit.Skills.Action.GetAffectedCells(GetCellFromUnit(CurUnit), c));
				}
				else
				{
					cells.Add(c);
				}

				foreach (Cell cell in cells)
				{
					cell.ChangeTile(cell.Cached, false);
					UnitBase unit = cell.GetOccupyingUnit();
					if (unit != null)
					{
						unit.HoverAttack(false);
					}
				}
			}
		}

		// this just wrapps current unit
		public static void EndTurnDrop()
		{
			if (CurUnit != null)
			{
				CurUnit.EndTurnDrop();
			}
		}
		/// <summary>
		/// True only on the main player's turn and for the main player's own unit. The unit must
		/// either be able to attack with enough owner mana, or be able to move with enough current
		/// move points. For example, with 2 mana against an action cost of 3 but 1 move point
		/// against a move cost of 1, the result is true.
		/// </summary>
		public static bool IsOperable(UnitBase unit)
		{
			if (!GameManager.MyTurn) return false;
			if (unit.playerID != GameManager.MainPlayer.playerID) return false;
			if (unit.CanAttack && PlayerManager.GetPlayerFromID(unit.playerID).Mana >= unit.ActionManaCost)
				return true;
			if (unit.CanMove && GameManager.CurPlayer.MovePoint >= unit.MoveCost)
				return true;

			return false;
		}
		public static bool SetOperable(UnitBase unit)
		{
			if (IsOperable(unit))
			{
				// Skips the off-then-on toggle when the unit already shows Operatable.
				if (unit.CurHighlightType != HighlightType.Operatable)
				{
					unit.HighlightOff();
					unit.HighlightOn(HighlightType.Operatable);
				}

				return true;
			}
			unit.HighlightOff();
			_highlightedUnits.Remove(unit);
			return false;
		}
		/// <summary>
		/// Pointer cells are hidden before HideCurrent because HidePointerCells reads CurUnit, and
		/// HideCurrent clears it. The game state returns to Wait only on the player's own turn.
		/// </summary>
		public static void DeselectUnit(UnitBase unit)
		{
			if (CurUnit != null)
			{
				Instance.HidePointerCells(Cell.CurCellMouseIn);
				CurUnit.EndTurnDrop();
				Instance.HideCurrent();
				GameManager.HideManaCost();
				ClearSelectedCells();
				if (GameManager.MyTurn)
				{
					GameManager.ChangeState(GameState.Wait);
				}
			}
		}

		
		// Control area functions
		public static void UpdateControlArea()
		{
			foreach (Cell cell in blueArea)
			{
				cell.SetOwner(TileType.Neutral);
			}
			foreach (Cell cell in redArea)
			{
				cell.SetOwner(TileType.Neutral);
			}

			blueArea = _blueMainTowerUnit.GetControlArea();
			redArea = _redMainTowerUnit.GetControlArea();

			foreach (Cell cell in blueArea)
			{
				cell.SetOwner(TileType.NormalBlue);
				cell.AddOwner(_blueMainTowerUnit.playerID);
			}
			foreach (Cell cell in redArea)
			{
				// NOTE: hashset is incapable handling such case where differnet state is contested = {blue, red} therefore reset every time.
				if (cell.TileType == TileType.NormalBlue)
				{
					cell.SetOwner(TileType.Contested);
					cell.AddOwner(_blueMainTowerUnit.playerID);
					cell.AddOwner(_redMainTowerUnit.playerID);
				}
				else
				{
					cell.SetOwner(TileType.NormalRed);
					cell.AddOwner(_redMainTowerUnit.playerID);
				}
			}
		}
	#endregion
	}
}
