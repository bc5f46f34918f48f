/*
 * Represents one board square that holds at most one occupying unit, an optional trap and a set of
 * owner IDs. It also keeps two tile states: an ownership type in TileType and a displayed
 * highlight in CurTileType, with the earlier one in Cached. Units entering through
 * SetOccupyingUnit are moved onto the cell and set off any trap. Pointer events are routed by
 * GameManager.CurState. Clicks attack an empty cell, place a card in two steps (choose a cell,
 * then click it again to confirm) or deselect. Hover shows the pointer cells and, while placing,
 * the dragged card's mixed area.
 */
using System;
using System.Collections.Generic;
using MeldaVik.AssetManagement;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Controllers;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.Effects;
using MeldaVik.MessagingSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace MeldaVik.FiendLegion.Unit
{
    public class Cell : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [Serializable]
        public class CellSprites
        {
            /// <summary>
            /// Sprites per tile look; every ownership look reuses ownedNeutral tinted by player
            /// colour.
            /// </summary>
            public Sprite ownedNeutral, ownedPlayer, ownedEnemy, ownedContested, move, attack, heal, target, place, moveAttack, moveHeal;
        }

        public class Trap
        {
            /// <summary>
            /// Damage dealt per trigger, and the number of triggers left; the trap is cleared when
            /// the count reaches zero.
            /// </summary>
            public sbyte Damage;
            public byte TriggerAmount;
            /// <summary>
            /// Lasting effect shown while the trap lies, started only for the placing player;
            /// TriggerEffect plays once per hit.
            /// </summary>
            public EffectInstance Effect;
            public Effect TriggerEffect;
            public bool IsMine; //At time of placement.
        }
        private UnitBase _occupyingUnit;
        public SpriteRenderer  spriteRenderer;

        public int Index;
        public byte X;
        public byte Y;
        public List<Cell> neighbours;

        public TileType TileType;
        public TileType CurTileType;
        public TileType Cached;

        public CellSprites cellSprites;

        public Trap trap = null;

        /// <summary>
        /// IDs of players that own the cell; because it is a HashSet, adding the same ID twice
        /// keeps one entry.
        /// </summary>
        public HashSet<ulong> owners = new HashSet<ulong>();

        public static Cell CurCellMouseIn = null;

        /// <summary>
        /// Read-only in effect, since the setter discards the value.
        /// </summary>
        public Vector3 Position
        {
            get => transform.position;
            private set { }
        }

        /// <summary>
        /// Replacing an existing trap stops its effect first. If a unit already stands here, the
        /// new trap fires at once.
        /// </summary>
        public void PlaceTrap(sbyte damage, byte triggerAmount, bool isMine, Effect effect, Effect triggerEffect)
        {
            if (trap != null)
            {
                ClearTrap();
            }

            trap = new Trap();
            trap.Damage = damage;
            trap.TriggerAmount = triggerAmount;
            trap.IsMine = isMine;
            trap.TriggerEffect = triggerEffect;

            if (effect != null && isMine)
            {
                trap.Effect = FXManager.Instance.AddEffectToPlay(effect, gameObject);
            }

            if (_occupyingUnit != null)
            {
                TriggerTrap(_occupyingUnit);
            }
        }

        /// <summary>
        /// Requires trap to be non-null. Example: a trap with 2 charges damages the first unit and
        /// keeps 1, then damages the second unit and is cleared. With 0 charges it deals no damage
        /// and is cleared on the first trigger.
        /// </summary>
        public void TriggerTrap(UnitBase unit)
        {
            if (trap.TriggerAmount > 0)
            {
                // Passes null as the attacker.
                unit.OnAttacked(null, trap.Damage);
                if (trap.TriggerEffect != null)
                {
                    FXManager.Instance.AddEffectToPlay(trap.TriggerEffect, gameObject);
                }
                trap.TriggerAmount--;
            }
            if (trap.TriggerAmount == 0)
            {
                ClearTrap();
            }
        }

        /// <summary>
        /// Requires a trap to be present.
        /// </summary>
        public void ClearTrap()
        {
            if (trap.Effect != null)
            {
                trap.Effect.Stop();
            }

            trap = null;
        }

        /// <summary>
        /// Sets the displayed look. The colour is reset to white first, so highlight sprites show
        /// untinted, and MouseHover keeps the current sprite but loses any tint.
        /// </summary>
        public void ChangeTile(TileType type, bool cache)
        {
            spriteRenderer.color = Color.white;

            switch (type)
            {
                case TileType.Neutral:
                    spriteRenderer.sprite = cellSprites.ownedNeutral;
                    break;

                case TileType.NormalBlue:
                    spriteRenderer.sprite = cellSprites.ownedNeutral;
                    spriteRenderer.color = PlayerManager.Instance.MainPlayerSession.colour;
                    break;

                case TileType.NormalRed:
                    spriteRenderer.sprite = cellSprites.ownedNeutral;
                    spriteRenderer.color = PlayerManager.Instance.GetOppoPlayerSession().colour;
                    break;

                case TileType.Contested:
                    spriteRenderer.sprite = cellSprites.ownedNeutral;
                    // Contested cells use the midpoint of the two players' colours.
                    spriteRenderer.color = Color.Lerp(PlayerManager.Instance.MainPlayerSession.colour, PlayerManager.Instance.GetOppoPlayerSession().colour, 0.5f);
                    break;

                case TileType.MoveRange:
                    spriteRenderer.sprite = cellSprites.move;
                    break;

                case TileType.AtkRange:
                    spriteRenderer.sprite = cellSprites.attack;
                    break;

                case TileType.Heal:
                    spriteRenderer.sprite = cellSprites.heal;
                    break;

                case TileType.Target:
                    spriteRenderer.sprite = cellSprites.target;
                    break;

                case TileType.MouseHover:
                    break;

                case TileType.PlaceArea:
                    spriteRenderer.sprite = cellSprites.place;
                    break;

                case TileType.MoveAttack:
                    spriteRenderer.sprite = cellSprites.moveAttack;
                    break;

                case TileType.MoveHeal:
                    spriteRenderer.sprite = cellSprites.moveHeal;
                    break;

                default:
                    break;
            }

            // With cache, the earlier displayed type is kept in Cached, so a highlight laid over
            // another can be undone back to it. Without cache, Cached falls back to the ownership
            // type.
            if (cache)
            {
                Cached = CurTileType;
            }
            else
            {
                Cached = TileType;
            }
            CurTileType = type;
        }

        /// <summary>
        /// Changes ownership only: TileType is set, while CurTileType and Cached are left as they
        /// are. Neutral also empties the owner set; the other types leave owners untouched, so IDs
        /// are recorded through AddOwner.
        /// </summary>
        public void SetOwner(TileType type)
        {
            spriteRenderer.sprite = cellSprites.ownedNeutral;
            spriteRenderer.color = Color.white;

            switch (type)
            {
                case TileType.Neutral:
                    ResetOwners();
                    break;

                case TileType.NormalBlue:
                    spriteRenderer.color = PlayerManager.Instance.MainPlayerSession.colour;
                    break;

                case TileType.NormalRed:
                    spriteRenderer.color = PlayerManager.Instance.GetOppoPlayerSession().colour;
                    break;

                case TileType.Contested:
                    spriteRenderer.color = Color.Lerp(PlayerManager.Instance.MainPlayerSession.colour, PlayerManager.Instance.GetOppoPlayerSession().colour, 0.5f);
                    break;

                default:
                    break;
            }

            spriteRenderer.sprite = cellSprites.ownedNeutral;
            TileType = type;
        }

        public void AddOwner(ulong ownerID)
        {
            owners.Add(ownerID);
        }

        public bool IsOwnedBy(ulong playerID)
        {
            return owners.Contains(playerID);
        }

        void ResetOwners()
        {
            owners.Clear();
        }

        /// <summary>
        /// Passing null only clears the occupant. A unit is sent to the cell position raised by its
        /// HeightOffBoard, and any trap fires on it.
        /// </summary>
        public void SetOccupyingUnit(UnitBase unit)
        {
            _occupyingUnit = unit;
            if (unit != null)
            {
                unit.MoveTo(Position + Vector3.up * unit.HeightOffBoard);

                if (trap != null)
                {
                    TriggerTrap(unit);
                }
            }
        }

        /// <summary>
        /// Sets the occupant without moving it or firing a trap.
        /// </summary>
        public void SetOccupyingUnitSneaky(UnitBase unit)
        {
            _occupyingUnit = unit;
        }

        public UnitBase GetOccupyingUnit()
        {
            return _occupyingUnit;
        }

        public void RemoveOccupyingUnit()
        {
            _occupyingUnit = null;
        }

        public bool IsThis(GameObject go)
        {
            return go == gameObject;
        }

        public bool IsThis(UnitBase unit)
        {
            // Returns true for null when the cell is empty.
            return _occupyingUnit == unit;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // An occupied cell passes any click, from any button, to the unit's controller; an
            // empty cell acts only on the left button.
            if (_occupyingUnit != null)
            {
                _occupyingUnit.Controller.OnPointerClick(eventData);
            }
            else if (eventData.button == PointerEventData.InputButton.Left)
            {
                // Attempt to attack empty area
                if (GameManager.CurState == GameState.SelectTarget)
                {
                    // Attacking an empty cell needs the selected unit to be a CardUnit, and the
                    // action message is sent only if Attack accepts the cell list.
                    if (BoardManager.Instance.IsInAttackRange(this))
                    {
                        var attackingCard = BoardManager.CurUnit as CardUnit;
                        if (attackingCard != null)
                        {
                            if (attackingCard.Attack(new List<Cell> { this }))
                            {
                                var cardActionMessage = new CardActionMessage(attackingCard, BoardManager.Instance.GetCellFromUnit(attackingCard), new List<Cell> { this }, CardActionType.Attack);
                                MessageManager.AddMessage(cardActionMessage);
                            }
                        }
                    }
                    else
                    {
                        // A click out of range cancels targeting; the state drops to Wait only on
                        // the local player's turn.
                        BoardManager.Instance.HideCurrent();
                        if (GameManager.MyTurn)
                            GameManager.ChangeState(GameState.Wait);
                    }
                }
                // Attempting to place card.
                else if (GameManager.CurState == GameState.PlaceCard)
                {
                    // This branch reads DragDropCard.CurDragCard, so a card must be dragged while
                    // in this state.
                    if (BoardManager.IsDroppable(DragDropCard.CurDragCard.Card, this, GameManager.CurPlayer.playerID))
                    {
                        GameManager.ChangeState(GameState.ConfirmPlaceCard);

                        // One confirm marker is shared through BoardManager.ConfirmCell. It is
                        // created on first use, then moved to each chosen cell and turned by the
                        // camera's yaw.
                        GameObject confirm = BoardManager.ConfirmCell;
                        if (confirm == null)
                        {
                            confirm = Instantiate(AssetManager.Instance.confirmCell);
                            BoardManager.ConfirmCell = confirm;
                        }
                        confirm.transform.position = transform.position;
                        confirm.transform.localEulerAngles = new Vector3(GameManager.cameraController.transform.localEulerAngles.y, 0, 0);

                        // Each time, the marker's child is shifted one unit forward, set to zero
                        // scale, and has its Delta initialised with 0.7.
                        Transform child = confirm.transform.GetChild(0);
                        child.GetComponent<Delta>().InitDefault(0.7f);
                        child.localPosition += Vector3.forward;
                        child.localScale = Vector3.zero;

                        // Remembered so that the confirm click can tell the chosen cell from the
                        // others.
                        BoardManager.PlacementCell = this;
                    }
                    else
                    {
                        // Deselect the current card so we can reselect
                        // a new one.
                        DragDropCard.DeselectCurrentCard();
                    }
                }
                // Confirm placement because it is ok.
                else if (GameManager.CurState == GameState.ConfirmPlaceCard)
                {
                    // A second click on the chosen cell drops the card at CurCellMouseIn. A click
                    // on any other cell returns to PlaceCard, redraws the place area and replays
                    // this cell's hover.
                    if (this == BoardManager.PlacementCell)
                    {
                        GameManager.DropCard(DragDropCard.CurDragCard, CurCellMouseIn);
                    }
                    else
                    {
                        GameManager.ChangeState(GameState.PlaceCard);
                        BoardManager.Instance.HideAllArea();
                        BoardManager.Instance.ShowPlaceArea(DragDropCard.CurDragCard.Card);
                        // OnPointerEnter does not use its argument, so null works here.
                        OnPointerEnter(null);
                    }
                }
                else
                {
                    // In any other state, a left click deselects the current card, if there is
                    // one, and the current unit.
                    if (DragDropCard.CurSelectedCard != null)
                    {
                        // Deselect the current card so we can reselect
                        // a new one.
                        DragDropCard.DeselectCurrentCard();
                    }

                    BoardManager.DeselectUnit(BoardManager.CurUnit);
                }
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            BoardManager.Instance.ShowPointerCells(this);

            // While placing, hovering a droppable cell adds the dragged card's mixed area around
            // it.
            if (GameManager.CurState == GameState.PlaceCard)
            {
                ShowUnitRadii();
            }
        }

        public void ShowUnitRadii()
        {
            if (BoardManager.IsDroppable(DragDropCard.CurDragCard.Card, this, GameManager.CurPlayer.playerID))
            {
                BoardManager.Instance.ShowMixedArea(this, DragDropCard.CurDragCard);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            BoardManager.Instance.HidePointerCells(this);
            // Leaving a droppable cell while placing removes that mixed area and redraws the plain
            // place area.
            if (GameManager.CurState == GameState.PlaceCard)
            {
                if (BoardManager.IsDroppable(DragDropCard.CurDragCard.Card, this, GameManager.CurPlayer.playerID))
                {
                    BoardManager.Instance.HideMixedArea(this, DragDropCard.CurDragCard);
                    BoardManager.Instance.ShowPlaceArea(DragDropCard.CurDragCard.Card);
                }
            }
        }
    }
}
