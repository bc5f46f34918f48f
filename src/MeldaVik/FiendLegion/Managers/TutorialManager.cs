/*
 * Runs a scripted tutorial match as a state machine kept in the static phase field, which gameplay
 * code moves forward by calling the public On* hooks as turns change and the player selects,
 * places, drags, moves and uses skills. Each hook branches on phase, limits which board cells
 * accept clicks by switching their colliders, places highlight markers and shows or hides prompt
 * objects on the tutorial UI. Prompts appear after short delays through TimeManager timers, and
 * the latest handle is kept in activeTimer so the next step can cancel it. Init must run first;
 * CleanUp undoes it.
 */
using MeldaVik.FiendLegion.Managers;
using MeldaVik.MessagingSystem;
using MeldaVik.Utility;
using MeldaVik.UI;
using System;
using System.Collections.Generic;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Unit;
using UnityEngine;

namespace MeldaVik.FiendLegion.Managers
{
    public class TutorialManager : MonoBehaviour
    {
        /// <summary>
        /// Tutorial step. It is -1 while inactive and 0 after Init. It moves 0→2 on placing a card,
        /// 2→3 on a skill, 3→4 on placing a card, 4→5 on a mask click, 5→6→7 on skills, 7→8 on
        /// placing a card and 8→9 on the player's turn change, then goes up by one on every later
        /// turn change.
        /// </summary>
        private static int phase = -1;
        /// <summary>
        /// Handle of the most recent delayed prompt. Later steps call Cancel on it so a stale
        /// prompt does not appear after the player has already moved on.
        /// </summary>
        private static Timer activeTimer;
        /// <summary>
        /// Opened by the one-second timers in OnChangeTurn and closed by OnMaskClicked. The zoomed
        /// card and its info panel are reparented under it in between.
        /// </summary>
        private static UIWindow maskWindow;

        /// <summary>
        /// Every marker made by HighlightCell, so that ClearHighlights can destroy them all at
        /// once. Most hooks clear it before placing new markers.
        /// </summary>
        static List<GameObject> cellHighlights = new List<GameObject>();

        /// <summary>
        /// Registers the mask handler before phase leaves -1, so no phase-specific branch can run
        /// before the handler is in place.
        /// </summary>
        public static void Init()
        {
            AddHandlers();
            phase = 0;
        }

        /// <summary>
        /// After this, phase is -1 and every phase-specific branch is skipped. The ClearHighlights
        /// calls at the top of some hooks still run.
        /// </summary>
        public static void CleanUp()
        {
            RemoveHandlers();
            phase = -1;
        }

        static void AddHandlers()
        {
            MessageManager.AddHandler(typeof(MaskClickedMessage), OnMaskClicked);
        }

        static void RemoveHandlers()
        {
            MessageManager.RemoveHandler(typeof(MaskClickedMessage), OnMaskClicked);
        }

        /// <summary>
        /// Both the maximum and the current HP of the opponent hero are set to 3.
        /// </summary>
        public static void Begin()
        {
            GameManager.OpponentPlayer.heroUnit.MaxHp = 3;
            GameManager.OpponentPlayer.heroUnit.Hp = 3;
        }

        /// <summary>
        /// Called on each turn change with the round number. While the tutorial is active, the mana
        /// vault button is disabled every turn. Phases 0, 2 and 4 each present one hand card the
        /// same way. The card is frozen at once. After 1.0 s it is zoomed to the origin and shown
        /// with its info panel inside a newly opened mask window. Phases 0 and 2 then show that
        /// panel 0.4 s later, at 1.4 s.
        /// </summary>
        public static void OnChangeTurn(int round)
        {
            if (phase >= 0)
            {
                GameManager.GameUI.manaVaultButton.interactable = false;
            }
            if (phase == 0)
            {
                // End turn and help stay off until a later step turns the end turn button back on.
                GameManager.GameUI.endTurnUI.button.enabled = false;
                GameManager.GameUI.optionsUI.help.interactable = false;
                if (GameManager.MyTurn)
                {
                    // Only the first card in hand is used. The hand is expected to hold at least
                    // one card here.
                    var card = GameManager.MainPlayer.CardsInHand[0].DragDropCard;
                    // Both the delta handler and the drag component are switched off, so the card
                    // can be neither moved nor dragged until the timer or the mask click turns
                    // them back on.
                    card.deltaHandler.enabled = false;
                    card.enabled = false;
                    BoardManager.BlueTower.CanMove = false;
                    TimeManager.Instance.RegisterTimer(1.0f, () =>
                    {
                        card.deltaHandler.enabled = true;
                        card.deltaHandler.SetTargetPos(new Vector3(0, 0), -1.0f);
                        card.deltaHandler.SetTargetScale(Vector3.one * GameManager.GameUI.tutorialUI.cardZoomScale, -1.0f);
                        maskWindow = UIManager.Instance.LoadAndOpenWindow(UIManager.Instance.maskUI);
                        // Reparenting keeps the card and its info panel inside the mask window's
                        // hierarchy. OnMaskClicked closes the window and calls
                        // CardManager.Reposition afterwards.
                        card.transform.SetParent(maskWindow.transform);
                        GameManager.GameUI.tutorialUI.villagerInfo.transform.SetParent(maskWindow.transform);
                        GameManager.GameUI.tutorialUI.villagerInfo.transform.localPosition = Vector3.zero;
                        GameManager.GameUI.tutorialUI.villagerInfo.transform.localScale = Vector3.one * 1.6f;
                        
                    });
                    TimeManager.Instance.RegisterTimer(1.4f, () =>
                    {
                        GameManager.GameUI.tutorialUI.villagerInfo.gameObject.SetActive(true);
                    });
                }
            }
            else if (phase == 2)
            {
                // Cancels the end-turn prompt that OnPlaceCard scheduled in phase 2.
                activeTimer.Cancel();
                GameManager.GameUI.tutorialUI.endTurn.SetActive(false);
                if (GameManager.MyTurn)
                {
                    GameManager.GameUI.endTurnUI.button.enabled = false;
                    var card = GameManager.MainPlayer.CardsInHand[0].DragDropCard;
                    card.deltaHandler.enabled = false;
                    card.enabled = false;
                    // Every unit the player has in the field is frozen while the new card is
                    // presented. OnMaskClicked frees only field index 1 again.
                    foreach (var unit in GameManager.MainPlayer.CardsInField)
                    {
                        unit.CanMove = false;
                    }
                    TimeManager.Instance.RegisterTimer(1.0f, () =>
                    {
                        card.deltaHandler.enabled = true;
                        card.deltaHandler.SetTargetPos(new Vector3(0, 0), -1.0f);
                        card.deltaHandler.SetTargetScale(Vector3.one * GameManager.GameUI.tutorialUI.cardZoomScale, -1.0f);
                        maskWindow = UIManager.Instance.LoadAndOpenWindow(UIManager.Instance.maskUI);
                        card.transform.SetParent(maskWindow.transform);
                        GameManager.GameUI.tutorialUI.healerInfo.transform.SetParent(maskWindow.transform);
                        GameManager.GameUI.tutorialUI.healerInfo.transform.localPosition = Vector3.zero;
                        GameManager.GameUI.tutorialUI.healerInfo.transform.localScale = Vector3.one * 1.6f;

                    });
                    TimeManager.Instance.RegisterTimer(1.4f, () =>
                    {
                        GameManager.GameUI.tutorialUI.healerInfo.gameObject.SetActive(true);
                    });
                }
            }
            else if (phase == 4)
            {
                activeTimer.Cancel();
                GameManager.GameUI.tutorialUI.endTurnAgain.SetActive(false);
                if (GameManager.MyTurn)
                {
                    GameManager.GameUI.endTurnUI.button.enabled = false;
                    var card = GameManager.MainPlayer.CardsInHand[0].DragDropCard;
                    card.deltaHandler.enabled = false;
                    card.enabled = false;
                    BoardManager.BlueTower.CanMove = false;
                    // All cells stop taking clicks until OnSelectCard enables cell 51 later in the
                    // tutorial.
                    ToggleAllCells(false);
                    // Attacking is also blocked. OnMaskClicked in phase 4 gives attack back only
                    // to field index 1 and to the unit on cell 51.
                    foreach (var unit in GameManager.MainPlayer.CardsInField)
                    {
                        unit.CanMove = false;
                        unit.CanAttack = false;
                    }
                    TimeManager.Instance.RegisterTimer(1.0f, () =>
                    {
                        card.deltaHandler.enabled = true;
                        card.deltaHandler.SetTargetPos(Vector3.zero, -1.0f);
                        card.deltaHandler.SetTargetScale(Vector3.one * GameManager.GameUI.tutorialUI.cardZoomScale, -1.0f);
                        maskWindow = UIManager.Instance.LoadAndOpenWindow(UIManager.Instance.maskUI);
                        card.transform.SetParent(maskWindow.transform);
                        GameManager.GameUI.tutorialUI.axemanInfo.transform.SetParent(maskWindow.transform);
                        GameManager.GameUI.tutorialUI.axemanInfo.transform.localPosition = Vector3.zero;
                        GameManager.GameUI.tutorialUI.axemanInfo.transform.localScale = Vector3.one * 1.6f;
                    });
                    TimeManager.Instance.RegisterTimer(1.4f, () =>
                    {
                    });
                }
            }
            else if (phase == 8)
            {
                activeTimer.Cancel();
                GameManager.GameUI.tutorialUI.endTurnAgain.SetActive(false);
                if (GameManager.MyTurn)
                {
                    // Reopens every cell for the free-play finish after the scripted steps.
                    ToggleAllCells(true);
                    activeTimer = TimeManager.Instance.RegisterTimer(0.7f, () =>
                    {
                        GameManager.GameUI.tutorialUI.finishOpponent.SetActive(true);
                    });
                    // The phase is set to 9 only on the player's own turn. Because this is an
                    // else-if chain, the same call cannot also reach the phase >= 9 branch. The
                    // next turn change hides finishOpponent.
                    phase = 9;
                }
            }
            else if (phase >= 9)
            {
                GameManager.GameUI.tutorialUI.finishOpponent.SetActive(false);
                // From phase 9 on, each turn change hides the finish prompt and increments phase.
                // No branch here shows it again.
                phase++;
            }
        }

        /// <summary>
        /// Called when a hand card is selected. It always hides the select-card prompt and clears
        /// the markers. In phases 0, 3 and 7 it disables every cell and then enables and highlights
        /// exactly one target cell: 41, 51 and 43 in turn.
        /// </summary>
        public static void OnSelectCard(bool select)
        {
            GameManager.GameUI.tutorialUI.selectCard.SetActive(false);
            ClearHighlights();
            if (phase == 0)
            {
                // Cancels the select-card prompt that was scheduled earlier, for example by
                // OnMaskClicked in phase 0.
                activeTimer.Cancel();
                // This must come before EnableCells, because EnableCells only turns colliders on
                // and never turns the others off.
                ToggleAllCells(false);
                List<int> cellsToEnable = new List<int>();
                cellsToEnable.Add(41);
                EnableCells(cellsToEnable);
                HighlightCell(41);
                activeTimer = TimeManager.Instance.RegisterTimer(0.5f, () =>
                {
                    GameManager.GameUI.tutorialUI.placeCard.SetActive(true);
                });
            }
            else if (phase == 3)
            {
                activeTimer.Cancel();
                ToggleAllCells(false);
                List<int> cellsToEnable = new List<int>();
                cellsToEnable.Add(51);
                EnableCells(cellsToEnable);
                HighlightCell(51);
            }
            else if (phase == 7)
            {
                activeTimer.Cancel();
                ToggleAllCells(false);
                List<int> cellsToEnable = new List<int>();
                cellsToEnable.Add(43);
                EnableCells(cellsToEnable);
                HighlightCell(43);
                GameManager.GameUI.tutorialUI.axemanCanAttack.SetActive(true);
            }
        }

        /// <summary>
        /// Only phases 5 and 6 react. A unit with card ID 68 turns off the mesh collider of
        /// opponent field index 2 and marks cell 43. A unit with card ID 7 shows the mana-cost
        /// prompt and marks cell 52. Any other unit only has its prompts and markers cleared.
        /// </summary>
        public static void OnSelectUnit(UnitBase unit)
        {
            if (phase == 5 || phase == 6)
            {
                GameManager.GameUI.tutorialUI.healOrAttack.SetActive(false);
                GameManager.GameUI.tutorialUI.magicCostMana.SetActive(false);
                ClearHighlights();
                if (unit.Card.cardID == 68)
                {
                    GameManager.OpponentPlayer.CardsInField[2].Controller.meshCollider.enabled = false;
                    HighlightCell(43);
                }
                else if (unit.Card.cardID == 7)
                {
                    GameManager.GameUI.tutorialUI.magicCostMana.SetActive(true);
                    HighlightCell(52);
                }
            }
        }

        /// <summary>
        /// Called after a card is placed on the board. Phase 0 moves straight to 2 and schedules
        /// the mana vault step. Phases 3 and 7 advance to 4 and 8. Phase 2 stays where it is and
        /// only enables ending the turn.
        /// </summary>
        public static void OnPlaceCard()
        {
            ClearHighlights();
            if (phase == 0)
            {
                activeTimer.Cancel();
                GameManager.GameUI.tutorialUI.placeCard.SetActive(false);
                // The phase changes to 2 before this timer fires 0.5 s later. It turns the mana
                // vault button back on and makes the five listed cells clickable, on top of
                // whatever OnSelectCard left enabled.
                activeTimer = TimeManager.Instance.RegisterTimer(0.5f, () =>
                {
                    GameManager.GameUI.tutorialUI.manaVaults.SetActive(true);
                    GameManager.GameUI.manaVaultButton.interactable = true;
                    HighlightCell(19);
                    HighlightCell(28);
                    HighlightCell(38);
                    HighlightCell(47);
                    HighlightCell(57);
                    List<int> cellsToEnable = new List<int>();
                    cellsToEnable.Add(19);
                    cellsToEnable.Add(28);
                    cellsToEnable.Add(38);
                    cellsToEnable.Add(47);
                    cellsToEnable.Add(57);
                    EnableCells(cellsToEnable);
                });
                phase = 2;
            }
            else if (phase == 2)
            {
                GameManager.GameUI.tutorialUI.manaVaults.SetActive(false);
                activeTimer = TimeManager.Instance.RegisterTimer(0.5f, () =>
                {
                    GameManager.GameUI.tutorialUI.endTurn.SetActive(true);
                });
                // OnChangeTurn in phase 2 disables the button again once the turn changes.
                GameManager.GameUI.endTurnUI.button.enabled = true;
            }
            else if (phase == 3)
            {
                phase = 4;
                activeTimer = TimeManager.Instance.RegisterTimer(0.5f, () =>
                {
                    GameManager.GameUI.tutorialUI.endTurnAgain.SetActive(true);
                });
                GameManager.GameUI.endTurnUI.button.enabled = true;
            }
            else if (phase == 7)
            {
                GameManager.GameUI.tutorialUI.axemanCanAttack.SetActive(false);
                // Restores the collider of opponent field index 1, making that unit targetable
                // again.
                GameManager.OpponentPlayer.CardsInField[1].Controller.meshCollider.enabled = true;
                phase = 8;
            }
        }

        /// <summary>
        /// Called when a unit starts being dragged. In phase 2 only cells 41 and 52 accept a drop,
        /// and the prompt changes from drag-to-move to movement-cost.
        /// </summary>
        public static void OnDragUnit()
        {
            if (phase == 2)
            {
                ToggleAllCells(false);
                List<int> cellsToEnable = new List<int>();
                cellsToEnable.Add(41);
                cellsToEnable.Add(52);
                EnableCells(cellsToEnable);
                GameManager.GameUI.tutorialUI.dragToMove.SetActive(false);
                GameManager.GameUI.tutorialUI.movementCost.SetActive(true);
            }
            else if (phase == 3)
            {
                GameManager.GameUI.tutorialUI.moveHero.SetActive(false);
            }
        }

        /// <summary>
        /// Called after a unit finishes moving. Phase 2 opens the whole board and asks for a skill
        /// target. Phases 3 and 7 make the first hand card usable again and show the select-card
        /// prompt after 0.7 s.
        /// </summary>
        public static void OnMovedUnit()
        {
            ClearHighlights();
            if (phase == 2)
            {
                activeTimer.Cancel();
                ToggleAllCells(true);
                GameManager.GameUI.tutorialUI.dragToMove.SetActive(false);
                GameManager.GameUI.tutorialUI.selectTarget.SetActive(true);
            }
            else if (phase == 3)
            {
                GameManager.GameUI.tutorialUI.moveHero.SetActive(false);
                activeTimer.Cancel();
                var card = GameManager.MainPlayer.CardsInHand[0].DragDropCard;
                // Undoes the zoom applied in OnChangeTurn and re-enables dragging that was turned
                // off there.
                card.deltaHandler.ResetTargetScale();
                card.enabled = true;

                activeTimer = TimeManager.Instance.RegisterTimer(0.7f, () =>
                {
                    GameManager.GameUI.tutorialUI.selectCard.SetActive(true);
                });
            }
            else if (phase == 7)
            {
                activeTimer.Cancel();
                GameManager.GameUI.tutorialUI.moveHeroAgain.SetActive(false);
                var card = GameManager.MainPlayer.CardsInHand[0].DragDropCard;
                card.deltaHandler.ResetTargetScale();
                card.enabled = true;

                activeTimer = TimeManager.Instance.RegisterTimer(0.7f, () =>
                {
                    GameManager.GameUI.tutorialUI.selectCard.SetActive(true);
                });
            }
        }

        /// <summary>
        /// Called after a unit performs a skill. Phase 2 moves to 3 and lets the tower move to
        /// cells 39 or 40. Phases 5 and 6 count one skill each, so the second skill reaches 7.
        /// Example: phase 5 goes to 6 with no branch, then a second call goes to 7 and opens cell
        /// 41. Phase 8 only re-enables ending the turn.
        /// </summary>
        public static void OnPerformedSkill(UnitBase unit)
        {
            ClearHighlights();
            if (phase == 2)
            {
                GameManager.GameUI.tutorialUI.selectTarget.SetActive(false);
                BoardManager.BlueTower.CanMove = true;
                ToggleAllCells(false);
                List<int> cellsToEnable = new List<int>();
                cellsToEnable.Add(39);
                cellsToEnable.Add(40);
                EnableCells(cellsToEnable);
                phase = 3;
                GameManager.GameUI.tutorialUI.movementCost.SetActive(false);
                activeTimer = TimeManager.Instance.RegisterTimer(1.2f, () =>
                {
                    GameManager.GameUI.tutorialUI.moveHero.SetActive(true);
                    HighlightCell(40);
                });
            }
            else if (phase == 5 || phase == 6)
            {
                GameManager.GameUI.tutorialUI.magicCostMana.SetActive(false);
                phase++;
                if (phase == 7)
                {
                    BoardManager.BlueTower.CanMove = true;
                    ToggleAllCells(false);
                    List<int> cellsToEnable = new List<int>();
                    cellsToEnable.Add(41);
                    EnableCells(cellsToEnable);
                    activeTimer = TimeManager.Instance.RegisterTimer(0.8f, () =>
                    {
                        GameManager.GameUI.tutorialUI.moveHeroAgain.SetActive(true);
                        HighlightCell(41);
                    });
                }
            }
            else if (phase == 8)
            {
                activeTimer.Cancel();
                activeTimer = TimeManager.Instance.RegisterTimer(0.8f, () =>
                {
                    GameManager.GameUI.tutorialUI.endTurnAgain.SetActive(true);
                });
                GameManager.GameUI.endTurnUI.button.enabled = true;
            }
        }

        /// <summary>
        /// Registered by Init for MaskClickedMessage. In phases 0, 2 and 4 it closes the mask
        /// window from OnChangeTurn, repositions the hand and unzooms the card, then starts that
        /// phase's next prompt. It returns true for every message.
        /// </summary>
        static bool OnMaskClicked(Message msg)
        {
            if (phase == 0)
            {
                CardManager.Reposition();
                UIManager.Instance.CloseWindow(maskWindow);
                var card = GameManager.MainPlayer.CardsInHand[0].DragDropCard;
                card.deltaHandler.ResetTargetScale();
                // In phase 0 only, the card is made draggable again. In phases 2 and 4 it stays
                // disabled until OnMovedUnit re-enables it.
                card.enabled = true;
                GameManager.GameUI.tutorialUI.villagerInfo.gameObject.SetActive(false);
                activeTimer = TimeManager.Instance.RegisterTimer(0.7f, () =>
                {
                    GameManager.GameUI.tutorialUI.selectCard.SetActive(true);
                });
            }
            else if (phase == 2)
            {
                CardManager.Reposition();
                UIManager.Instance.CloseWindow(maskWindow);
                var card = GameManager.MainPlayer.CardsInHand[0].DragDropCard;
                card.deltaHandler.ResetTargetScale();
                GameManager.GameUI.tutorialUI.healerInfo.gameObject.SetActive(false);
                // Only field index 1 may move again. The other units stay frozen from
                // OnChangeTurn.
                GameManager.MainPlayer.CardsInField[1].CanMove = true;
                activeTimer = TimeManager.Instance.RegisterTimer(0.7f, () =>
                {
                    GameManager.GameUI.tutorialUI.dragToMove.SetActive(true);
                    HighlightCell(52);
                });
            }
            else if (phase == 4)
            {
                CardManager.Reposition();
                UIManager.Instance.CloseWindow(maskWindow);
                var card = GameManager.MainPlayer.CardsInHand[0].DragDropCard;
                card.deltaHandler.ResetTargetScale();
                GameManager.MainPlayer.CardsInField[1].CanAttack = true;
                // The cell map must hold a unit on cell 51 at this point, since GetOccupyingUnit
                // is dereferenced directly.
                BoardManager.cellMap[51].GetOccupyingUnit().CanAttack = true;
                GameManager.GameUI.tutorialUI.healOrAttack.SetActive(true);
                BoardManager.DeselectUnit(BoardManager.CurUnit);
                // Phase 5 begins the two-skill step counted by OnPerformedSkill.
                phase = 5;
            }
            return true;
        }

        /// <summary>
        /// Only adds cells to the clickable set. Callers that want exactly these cells call
        /// ToggleAllCells(false) first.
        /// </summary>
        public static void EnableCells(List<int> cellsToEnable)
        {
            foreach (var cellIndex in cellsToEnable)
            {
                BoardManager.cellMap[cellIndex].GetComponent<Collider>().enabled = true;
            }
        }

        /// <summary>
        /// Switches the collider of every board cell on or off at once. It is the blanket reset
        /// before EnableCells narrows the set.
        /// </summary>
        public static void ToggleAllCells(bool value)
        {
            foreach (var cell in BoardManager.Cells) {
                cell.GetComponent<Collider>().enabled = value;
            }
        }

        /// <summary>
        /// Places a new marker instance at the cell's world position each time. Two calls on the
        /// same cell give two markers, and both are destroyed by ClearHighlights.
        /// </summary>
        public static void HighlightCell(int cellIndex)
        {
            var highlight = UnityEngine.Object.Instantiate(UIManager.Instance.cellHighlight);
            highlight.transform.position = BoardManager.cellMap[cellIndex].transform.position;
            cellHighlights.Add(highlight);
        }

        /// <summary>
        /// Destroys every tracked marker and then empties the list, so later clears never touch
        /// objects that were already destroyed.
        /// </summary>
        public static void ClearHighlights()
        {
            foreach (var highlight in cellHighlights)
            {
                Destroy(highlight);
            }
            cellHighlights.Clear();
        }
    }
}
