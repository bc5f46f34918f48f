/*
 * Drives the board object for a unit, turning pointer hover, click and drag events into selection,
 * area highlights, and move or attack messages. SetUnit must be called before events arrive, since
 * it links the unit to this controller and its effects container. Position and scale are eased by
 * a Delta component added in Awake, so handlers only change its targets. A drag stores the start
 * cell and movement points in the cache and empties that cell. Update previews the destination
 * each frame, and OnEndDrag either posts a move message or calls DropUnit to put everything back.
 */
using DigitalRuby.Tween;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Session;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.MessagingSystem;
using MeldaVik.UI;
using MeldaVik.Utility;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MeldaVik.FiendLegion.Controllers
{
	// This class sits on the actual GameObject that represents the unit on the board.
	public abstract class UnitController : UnityEngine.MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		private const float HOVER_SCALE = 1.16f;
		private const float MOVE_SPEED = .4f;
		private const float DRAG_RATE = .8f;

		#region Cache
		/// <summary>
		/// Drag state: the cell the drag started from, the cell last hovered, and the movement
		/// points at the start of the drag, which are restored if the drag is cancelled.
		/// </summary>
		private class Cache
		{
			public Cell cell;
			public Cell hover;
			public int movement;
		}
		private Cache cache;
		#endregion

		/// <summary>
		/// True between a successful OnBeginDrag and DropUnit; it gates the per-frame drag preview
		/// in Update.
		/// </summary>
		private bool dragged;

		/// <summary>
		/// Set by SetUnit; most handlers dereference it without a check.
		/// </summary>
		protected UnitBase _unit;

		public GameObject baseObject;
		public MeshFilter meshFilter;
		public MeshRenderer meshRenderer;
		public Collider meshCollider;
		public Animator animator;
		public Image artwork;
		public Transform image;
		public Transform info;
		public Transform effects;
		public ParticleSystem efxHover;
		public ParticleSystem efxSelection;
		public ParticleSystem efxOperability;
		public ParticleSystem efxUnderAttack;
		public GameObject attackHighlight;
		public UIUnitPopup uiPopupBase;

		public Renderer[] renderers;

		public Delta DeltaHandler { get; private set; }

		#region MonoBehaviour Events
		protected virtual void Awake()
		{
			cache = new Cache();
			// DeltaHandler exists only from Awake on; position eases with rate 0.8 and scale with
			// rate 0.6 per 60 fps frame.
			DeltaHandler = gameObject.AddComponent<Delta>();
			DeltaHandler.InitDefault(DRAG_RATE, 0.6f);
		}

		protected virtual void OnEnable()
		{
			uiPopupBase.HidePopup();
			ParticleSystem.EmissionModule emission = efxHover.emission;
			emission.enabled = false;

			// Sends the scale back to its start so that a hover enlargement does not carry over
			// across a disable.
			DeltaHandler.ResetTargetScale();
			AlignToCamera();
		}

		protected virtual void Update()
		{
			if (dragged)
			{
				RaycastHit pointerData = CameraHelper.GetPointerPositionInWorldSpace(Camera.main, "Scene");

				Vector3 mouseWorldPosition = pointerData.point;
				// The unit follows the pointer in x and z but keeps its current height.
				DeltaHandler.SetTargetPos(new Vector3(mouseWorldPosition.x, transform.position.y, mouseWorldPosition.z));

				if (Cell.CurCellMouseIn != null)
				{
					Vector3 cell = new Vector3(Cell.CurCellMouseIn.transform.position.x, 0, Cell.CurCellMouseIn.transform.position.z);
					Vector3 target = new Vector3(DeltaHandler.targetPos.x, 0, DeltaHandler.targetPos.z);
					float distance = Vector3.Distance(target, cell);
					// Over a cell, the target is pulled toward the cell centre by a fraction equal
					// to their horizontal distance: at 0.5 units away it moves halfway, and at 1
					// unit it lands on the centre.
					float pullRate = distance * 1f;

					DeltaHandler.SetTargetPos(DeltaHandler.targetPos + (new Vector3(Cell.CurCellMouseIn.transform.position.x, 0, Cell.CurCellMouseIn.transform.position.z) - new Vector3(DeltaHandler.targetPos.x, 0, DeltaHandler.targetPos.z)) * pullRate);
				}

				// Area highlights and the movement-point preview are recomputed only when the
				// hovered cell changes, not every frame.
				if (Cell.CurCellMouseIn != cache.hover)
				{
					if (cache.hover != null)
					{
						BoardManager.Instance.HideMixedArea();

						BoardManager.Instance.HideAtkArea(cache.hover, _unit);
					}

					BoardManager.Instance.ShowMoveArea(cache.cell, _unit);

					// -1 is sent when the pointer is off the board or outside move range.
					int movement = -1;
					if (Cell.CurCellMouseIn != null)
					{
						if (BoardManager.Instance.IsInMoveRange(cache.cell, Cell.CurCellMouseIn))
						{
							BoardManager.Instance.ShowAtkArea(Cell.CurCellMouseIn, _unit);

							// The preview is the drag-start points minus distance times move cost,
							// with that cost held at zero or more: 5 points, distance 2 and cost 1
							// show 3.
							movement = cache.movement - Mathf.Max(BoardManager.GetMoveDistance(cache.cell, Cell.CurCellMouseIn, _unit) * _unit.MoveCost, 0);
						}
					}
					GameManager.UpdateMovementPoint(GameManager.MainPlayer, movement);

					cache.hover = Cell.CurCellMouseIn;
				}
			}
		}
		#endregion

		public virtual void SetUnit(UnitBase unit)
		{
			_unit = unit;
			_unit.effectsContainer = effects;
			_unit.Controller = this;
		}

		#region Pointer Coordinate
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Right) return;

			GameState state = GameManager.CurState;
			// While targets are being chosen, a click on this unit counts as a target pick.
			// Otherwise a click on a different visible unit selects it, or drops the dragged card
			// during card placement. A click on the selected unit or on a hidden one clears the
			// selection.
			if (state == GameState.SelectTarget)
			{
				AttemptAction(eventData);
			}
			else
			{
				if (_unit != BoardManager.CurUnit && _unit.Visible)
				{
					if (state == GameState.PlaceCard)
						GameManager.DropCard(DragDropCard.CurDragCard, Cell.CurCellMouseIn);
					else
						SelectUnit();
				}
				else
					BoardManager.DeselectUnit(BoardManager.CurUnit);
			}
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			BoardManager.Instance.ShowPointerCells(_unit);

			DeltaHandler.SetTargetScale(DeltaHandler.startScale * HOVER_SCALE);
			ParticleSystem.EmissionModule emission = efxHover.emission;
			emission.enabled = true;

			// During card placement, if the card could be dropped on this unit's cell, the card's
			// attack area is shown instead of the buff popup.
			if (GameManager.CurState == GameState.PlaceCard && BoardManager.IsDroppable(DragDropCard.CurDragCard.Card, BoardManager.Instance.GetCellFromUnit(_unit), _unit.playerID))
			{
				BoardManager.Instance.ShowAtkArea(BoardManager.Instance.GetCellFromUnit(_unit), DragDropCard.CurDragCard);
				return;
			}

			if (_unit.buffs.Count > 0)
			{
				UpdatePopup();
				uiPopupBase.ShowPopup();
			}
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			// Returns early while the collider is off during a drag, which leaves hover scale and
			// highlights in place.
			if (!meshCollider.enabled) return;

			BoardManager.Instance.HidePointerCells(_unit);

			DeltaHandler.ResetTargetScale();
			ParticleSystem.EmissionModule emission = efxHover.emission;
			emission.enabled = false;
			if (GameManager.CurState == GameState.PlaceCard && BoardManager.IsDroppable(DragDropCard.CurDragCard.Card, BoardManager.Instance.GetCellFromUnit(_unit), _unit.playerID))
			{
				BoardManager.Instance.HideAtkArea(BoardManager.Instance.GetCellFromUnit(_unit), DragDropCard.CurDragCard);
				return;
			}

			uiPopupBase.HidePopup();
		}
		#endregion

		public void MoveTo(Vector3 position)
		{
			// CanMove is cleared first, so later calls do nothing until it is set again.
			if (_unit.CanMove)
			{
				_unit.CanMove = false;

				// Units on the board that belong to another player and have an animator play their
				// move animation and are tweened over 0.4 seconds, with the Delta target following
				// each step. Other units simply ease toward the new position.
				if (_unit.IsOnBoard && _unit.playerID != GameManager.MainPlayer.playerID && animator)
				{
					animator.Play(_unit.Card.moveAnimation.name);

					gameObject.Tween($"Move{MathHelper.GetUniqueInteger()}", transform.position, position, MOVE_SPEED, TweenScaleFunctions.SineEaseInOut, (t2) => { gameObject.SetPosition(t2.CurrentValue); DeltaHandler.SetTargetPos(t2.CurrentValue); });
				}
				else
				{
					DeltaHandler.SetTargetPos(position);
				}
			}
		}

		#region Select and Action
		protected void SelectUnit()
		{
			// The current unit is deselected first, so clicking the unit that is already selected
			// toggles the selection off.
			UnitBase previousUnit = BoardManager.CurUnit;
			BoardManager.DeselectUnit(BoardManager.CurUnit);
			if (previousUnit == _unit)
				return;
			
			HighlightOn(HighlightType.Chosen);

			BoardManager.CurUnit = _unit;

			GameManager.ShowCardDescription(_unit.Card);

			DragDropCard.DeselectCurrentCard();

			GameManager.ZoomIn(DeltaHandler.targetPos);

			// For the local player's own unit on their turn, the game state and the areas shown
			// depend on whether the unit can attack and move; any other unit just shows its
			// combined area.
			if (GameManager.MyTurn && GameManager.IsOwned(_unit))
			{
				TutorialManager.OnSelectUnit(_unit);

				if (_unit.CanAttack)
				{
					GameManager.ChangeState(GameState.SelectTarget);
					GameManager.ShowManaCost(_unit.ActionManaCost);

					BoardManager.ClearSelectedCells();
				}
				else
				{
					GameManager.ChangeState(GameState.Wait);

					// If the unit is casting a spell that consumes magic power, than we should display mana consumption.
					CardUnit cardUnit = _unit as CardUnit;
					if (cardUnit != null)
					{
						if (cardUnit.NoMana)
						{
							GameManager.ShowManaCost(_unit.ActionManaCost);
						}
					}
				}

				bool showAttack = true;
				// Special case when the skill family is to select another friendly unit.
				// Then we should not show attack if the unit itself is unable to attack.
				if (_unit.SkillDisplay == _unit.Skills.Action)
				{
					showAttack = _unit.CanAttack;
				}

				// Shows the combined area when the unit can move and attack, otherwise only the
				// move area or only the attack area, and nothing when neither applies.
				if (_unit.CanMove && showAttack)
				{
					BoardManager.Instance.ShowMixedArea(_unit);
				}
				else if (_unit.CanMove)
				{
					BoardManager.Instance.ShowMoveArea(BoardManager.Instance.GetCellFromUnit(_unit), _unit);
				}
				else if (showAttack)
				{
					BoardManager.Instance.ShowAtkArea(BoardManager.Instance.GetCellFromUnit(_unit), _unit);
				}
			}
			else
			{
				BoardManager.Instance.ShowMixedArea(_unit);
			}
		}

		protected void AttemptAction(PointerEventData eventData)
		{
			// A unit outside attack range becomes the new selection instead of a target.
			if (BoardManager.Instance.IsInAttackRange(_unit))
			{
				// A cell that has already been picked is not added twice.
				if (!BoardManager.SelectedCells.Contains(BoardManager.Instance.GetCellFromUnit(_unit)))
				{
					BoardManager.AddSelectedCell(BoardManager.Instance.GetCellFromUnit(_unit));

					_unit.HighlightOn(HighlightType.Chosen);

					// The attack fires once the selected count reaches the smaller of the targets
					// in range and the skill's selection amount: with 3 targets in range and a
					// skill that picks 2, the second pick attacks.
					if (BoardManager.SelectedCells.Count == Mathf.Min(BoardManager.TargetsInRange, BoardManager.CurUnit.Skills.Action.TargetSelectionAmount))
					{
						UnitBase curUnit = BoardManager.CurUnit;
						// The attack and the message get copies of the selected cells, so clearing
						// the selection afterwards leaves their lists intact.
						if (curUnit.Attack(new List<Cell>(BoardManager.SelectedCells)))
						{
							CardActionMessage message = new CardActionMessage(curUnit, BoardManager.Instance.GetCellFromUnit(curUnit), new List<Cell>(BoardManager.SelectedCells), CardActionType.Attack);
							MessageManager.AddMessage(message);

							BoardManager.ClearSelectedCells();

							TutorialManager.OnPerformedSkill(curUnit);
						}
					}
				}
			}
			else
			{
				_unit.Controller.SelectUnit();
			}
		}
		#endregion

		#region Drag and Drop
		public void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;

			// Only the current player's movable units can be dragged, and only on the local
			// player's turn.
			if (_unit.CanMove && GameManager.MyTurn && _unit.playerID == GameManager.CurPlayer.playerID)
			{
				// The collider is turned off so that the dragged unit does not block pointer
				// events to what lies beneath it.
				meshCollider.enabled = false;
				uiPopupBase.HidePopup();

				TutorialManager.OnDragUnit();

				if (_unit != BoardManager.CurUnit)
				{
					BoardManager.Instance.HideCurrent();
					BoardManager.CurUnit = _unit;
				}
				GameManager.HideManaCost();
				HighlightOn(HighlightType.Chosen);
				GameManager.ShowCardDescription(_unit.Card);
				GameManager.ZoomIn(transform.position);
				DragDropCard.DeselectCurrentCard();

				BoardManager.Instance.HideAllArea();
				GameManager.ChangeState(GameState.SelectDestination);
				cache.cell = BoardManager.Instance.GetCellFromUnit(_unit);
				// The start cell is emptied for the drag. DropUnit refills it on cancel, and a
				// completed move refills it with SetOccupyingUnitSneaky before the move message is
				// posted.
				cache.cell.SetOccupyingUnit(null);
				// Movement points at drag start are kept so the preview can subtract from them and
				// a cancel can restore them.
				cache.movement = GameManager.MainPlayer.MovePoint;

				dragged = true;
			}
		}

		/// <summary>
		/// The drag is followed in Update, so this handler stays empty.
		/// </summary>
		public void OnDrag(PointerEventData eventData)
		{
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			if (dragged)
			{
				// Dropping off the board, back on the start cell, or outside move range cancels
				// the move.
				if (Cell.CurCellMouseIn != null && Cell.CurCellMouseIn != cache.cell)
				{
					if (BoardManager.Instance.IsInMoveRange(cache.cell, Cell.CurCellMouseIn))
					{
						cache.cell.SetOccupyingUnitSneaky(_unit);

						CardActionMessage message = new CardActionMessage(_unit, cache.cell, new List<Cell> { Cell.CurCellMouseIn }, CardActionType.Move);
						MessageManager.AddMessage(message);
						DropUnit(false);

						TutorialManager.OnMovedUnit();
					}
					else
						DropUnit(true);
				}
				else
					DropUnit(true);
			}
		}

		public void DropUnit(bool reset)
		{
			// Does nothing unless a drag is in progress, so calls after the first have no effect.
			if (!dragged)
				return;

			dragged = false;

			// A cancel puts the unit back on its cell and restores the movement points. On the
			// local player's turn it also makes the unit movable again and reselects it.
			if (reset)
			{
				cache.cell.SetOccupyingUnit(_unit);

				GameManager.UpdateMovementPoint(GameManager.MainPlayer, cache.movement);

				if (GameManager.MyTurn)
				{
					_unit.CanMove = true;

					BoardManager.DeselectUnit(BoardManager.CurUnit);
					SelectUnit();
				}
			}

			cache.hover = null;

			// Turns the collider back on after OnBeginDrag disabled it.
			meshCollider.enabled = true;
			DeltaHandler.ResetTargetScale();
		}
		#endregion

		public void UpdatePopup()
		{
			uiPopupBase.UpdatePopup(_unit.buffs);
			uiPopupBase.AlignToCamera(GameManager.cameraController.angle);
		}

		public abstract void HighlightOff();
		public abstract void HighlightOn(HighlightType type);

		public void AlignToCamera()
		{
			if (image != null)
			{
				// The image, info and effects parts each take the camera's y rotation while
				// keeping their own x and z; only image is checked for null.
				Vector3 euler = image.localEulerAngles;
				euler.y = GameManager.cameraController.transform.eulerAngles.y;
				image.localEulerAngles = euler;
			}

			{
				Vector3 euler = info.localEulerAngles;
				euler.y = GameManager.cameraController.transform.eulerAngles.y;
				info.localEulerAngles = euler;
			}

			{
				Vector3 euler = effects.localEulerAngles;
				euler.y = GameManager.cameraController.transform.eulerAngles.y;
				effects.localEulerAngles = euler;
			}
		}

		public void SetColour(Color colour)
		{
			foreach (Renderer renderer in renderers)
			{
				foreach (var material in renderer.materials)
				{
					// renderer.materials yields each renderer's own material instances, so the
					// mask colour changes only this unit.
					material.SetColor("_Mask_Color", colour);
				}
			}
		}
	}
}
