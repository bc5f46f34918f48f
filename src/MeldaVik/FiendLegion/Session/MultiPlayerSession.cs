/*
 * Runs a networked match. The base session applies the local player's actions, and this class then
 * sends them to the server as JSON structs. Server messages about the foe's moves, attacks, hero
 * power and turn ends arrive through NetworkManager's handler registry and are applied to the
 * board. There are two handler groups. AddHandlers covers status and game over and follows the
 * base session's lifecycle. The game-action handlers are added in Begin and removed in CleanUp.
 * Turns pass back and forth: EndTurn notifies the server, and the server's EndTurn message starts
 * the local player's turn.
 */
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Unit;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MeldaVik.FiendLegion.Session
{
    public class MultiPlayerSession : GameSession
    {
        public MultiPlayerSession() { }

        /// <summary>
        /// These are registered next to the base handlers and undone in RemoveHandlers.
        /// </summary>
        protected override void AddHandlers()
        {
            base.AddHandlers();
            NetworkManager.AddHandler(NetworkMessageType.PlayerStatus, OnPlayerStatus);
            NetworkManager.AddHandler(NetworkMessageType.GameOver, OnGameOver);
        }

        protected override void RemoveHandlers()
        {
            base.RemoveHandlers();
            NetworkManager.RemoveHandler(NetworkMessageType.PlayerStatus, OnPlayerStatus);
            NetworkManager.RemoveHandler(NetworkMessageType.GameOver, OnGameOver);
        }

        /// <summary>
        /// Called only from Begin; CleanUp removes these again.
        /// </summary>
        private void AddGameHandlers()
        {   //handle network messages from server
            NetworkManager.AddHandler(NetworkMessageType.GameMoveCard, OnCardMove);
            NetworkManager.AddHandler(NetworkMessageType.EndTurn, OnEndTurn);
            NetworkManager.AddHandler(NetworkMessageType.GameAttack, OnAttack);
            NetworkManager.AddHandler(NetworkMessageType.HeroPower, OnHeroPower);
        }

        private void RemoveGameHandlers()
        {
            NetworkManager.RemoveHandler(NetworkMessageType.GameMoveCard, OnCardMove);
            NetworkManager.RemoveHandler(NetworkMessageType.EndTurn, OnEndTurn);
            NetworkManager.RemoveHandler(NetworkMessageType.GameAttack, OnAttack);
            NetworkManager.RemoveHandler(NetworkMessageType.HeroPower, OnHeroPower);
        }

        /// <summary>
        /// The game handlers are registered after the base setup; a main-player startOrder other
        /// than 0 ends that player's turn right away, which also sends EndTurn to the server.
        /// </summary>
        public override void Begin()
        {
            base.Begin();
            AddGameHandlers();
            if (MainPlayer.startOrder != 0)
            {
                EndTurn(this.MainPlayer);
            }
            // Sets the message of the foe side's hero-power button to None.
            GameManager.GameUI.sideUI[this.FoePlayer.UISide].heroPowerButton.GetComponent<UI.UIButton>().Message = SystemMessage.None;
        }

        protected override bool OnUIButtonClicked(MessagingSystem.Message msg)
        {
            return base.OnUIButtonClicked(msg);
        }

        #region GAME ACTION LISTENER
        /// <summary>
        /// The base class handles the action locally first. A move sends type 0 with the start cell
        /// and only the first target cell, while an attack sends every target cell index. Other
        /// action types are not sent.
        /// </summary>
        protected override bool OnCardAction(MessagingSystem.Message msg)
        {
            base.OnCardAction(msg);
            CardActionMessage cam = msg as CardActionMessage;
            if (cam.ActionType == CardActionType.Move)
            {
                NetworkManager.SendNetWorkMessage(new CardMoveInfo(0, cam.StartCell.Index, cam.TargetCells[0].Index, cam.Unit.Card.cardID), NetworkMessageType.GameMoveCard);
            }
            else if (cam.ActionType == CardActionType.Attack)
            {
                List<int> targets = new List<int>();
                foreach(Cell cell in cam.TargetCells)
                {
                    targets.Add(cell.Index);
                }
                NetworkManager.SendNetWorkMessage(new AttackInfo(cam.StartCell.Index, targets, cam.Unit.Card.cardID), NetworkMessageType.GameAttack);
            }
            return true;
        }

        protected override bool OnPlaceCard(MessagingSystem.Message msg)
        {
            PlaceCardMessage pcm = msg as PlaceCardMessage;
            Card cardConfig = pcm.Card.Card;

            // SummonCard returns -1 on failure, and in that case nothing is charged or sent.
            int cellIndex = CardManager.Instance.SummonCard(pcm.Card, pcm.TargetCell);
            if (cellIndex != -1)
            {
                GameManager.HideManaCost();
                GameManager.ChangeMana(MainPlayer, -cardConfig.ManaCost);
                GameManager.ChangeState(GameState.Wait);
                BoardManager.Instance.HideAllExceptOperable();
                if(DragDropCard.CurSelectedCard)
                {
                    DragDropCard.CurSelectedCard.DropCard();
                }
                CardManager.UpdateMagicCards(MainPlayer);
                // A FromCell of -1 marks a placement from the hand, which OnCardMove checks for on
                // the receiving side.
                NetworkManager.SendNetWorkMessage(new CardMoveInfo(0, -1, cellIndex, cardConfig.cardID), NetworkMessageType.GameMoveCard);
            }
            return true;
        }
        /// <summary>
        /// A FromCell of -1 places the foe's card and deducts its mana cost; any other value moves
        /// the unit already on that cell.
        /// </summary>
        private void OnCardMove(string data)
        {
            CardMoveReturnData cardMoveData = JsonUtility.FromJson<CardMoveReturnData>(data);
            if(cardMoveData.FromCell == -1)
            {
                CardUnit unit = BoardManager.Instance.PlaceCard(cardMoveData.CardID, cardMoveData.ToCell);
                FoePlayer.Mana -= CardManager.GetCardFromID(cardMoveData.CardID).ManaCost;
                GameManager.UpdateMana(FoePlayer);
                // Card ID 47 does not reduce the foe's hand size.
                if (cardMoveData.CardID != 47)
                {
                    FoeHandSize--;
                    GameManager.UpdateFoeHandSize();
                }
            }
            else
            {
                // The unit is taken from the source cell before MoveCard runs, and the step count
                // MoveCard returns is passed to MoveUnit.
                UnitBase unit = BoardManager.cellMap[cardMoveData.FromCell].GetOccupyingUnit();
                int moveCount = BoardManager.MoveCard(cardMoveData.FromCell, cardMoveData.ToCell);
                MoveUnit(unit, moveCount, FoePlayer);
                BoardManager.Instance.HideAllArea();
                BoardManager.Instance.HideCurrent();
            }
        }
        private void OnAttack(string data)
        {
            AttackReturnData attackData = JsonUtility.FromJson<AttackReturnData>(data);
            BoardManager.Instance.AttackUnit(attackData.FromCell, attackData.ToCells);
        }

        /// <summary>
        /// The owner is matched by player ID against both players; an unknown ID is only logged,
        /// and no power is activated.
        /// </summary>
        private void OnHeroPower(string data)
        {
            HeroPowerReturnData heroPowerData = JsonUtility.FromJson<HeroPowerReturnData>(data);
            if(heroPowerData.PlayerID == MainPlayer.playerID)
            {
                MainPlayer.heroUnit.ActivatePower(heroPowerData.CellID);
            }
            else if(heroPowerData.PlayerID == FoePlayer.playerID)
            {
                FoePlayer.heroUnit.ActivatePower(heroPowerData.CellID);
            }
            else
            {
                Debug.LogError("Could not find a player with ID " + heroPowerData.PlayerID + " (Main.ID = " + MainPlayer.playerID + ", Foe.ID = " + FoePlayer.playerID + ")");
            }
        }


        /// <summary>
        /// Sends cell -1 and does not activate anything locally; activation happens when the
        /// server's HeroPower message reaches OnHeroPower.
        /// </summary>
        public override void ActivateHeroPower()
        {
            NetworkManager.SendNetWorkMessage(new HeroPowerInfo(MainPlayer.playerID, -1), NetworkMessageType.HeroPower);
        }
        #endregion GAME ACTION LISTENER

        /// <summary>
        /// The base turn end runs locally before the server is notified.
        /// </summary>
        protected override void EndTurn(PlayerSession player)
        {
            base.EndTurn(player);
            NetworkManager.SendNetWorkMessage(new EndTurnInfo(), NetworkMessageType.EndTurn);
        }


        /// <summary>
        /// The payload is ignored, and any EndTurn message from the server starts the main player's
        /// turn.
        /// </summary>
        private void OnEndTurn(string data)
        {
            StartTurn(MainPlayer);
        }
        /// <summary>
        /// Only the main player's own status changes are forwarded, as a byte.
        /// </summary>
        protected override bool OnPlayerStatus(MessagingSystem.Message message)
        {
            PlayerStatusMessage psm = message as PlayerStatusMessage;
            if (psm.PlayerID == this.MainPlayer.playerID)
            {
                NetworkManager.SendNetWorkMessage(new PlayerStatusInfo((byte)psm.Status), NetworkMessageType.PlayerStatus);
            }
            return true;
        }
        private void OnPlayerStatus(string data)
        {
            PlayerStatusReturnData retData = JsonUtility.FromJson<PlayerStatusReturnData>(data);
            // The byte from the server is cast back to PlayerStatus and applied to the player
            // found by ID.
            PlayerStatus status = (PlayerStatus)(retData.Status);
            PlayerManager.GetPlayerFromID(retData.PlayerID).UpdateStatus(status);
        }

        private void OnGameOver(string data)
        {
            // The state changes to GameEnd first; EndGame and End run only while the game manager
            // still reports being in a game.
            GameManager.ChangeState(GameState.GameEnd);
            if (GameManager.InGame)
            {
                GameManager.EndGame();
                End();
            }
        }

        /// <summary>
        /// Builds the operation and appends it to TurnOperations; the base implementation is not
        /// called.
        /// </summary>
        public override void AddTurnOperation(Action operation, int leftTurn, OperationType type)
        {
            TurnOperation newOp = new TurnOperation(leftTurn, operation, type);
            TurnOperations.Add(newOp);
        }

        public override void CleanUp()
        {
            base.CleanUp();
            // The game-action handlers are removed after the base cleanup, which pairs them with
            // their registration in Begin.
            RemoveGameHandlers();
        }
    }

    /// <summary>
    /// Sent through JsonUtility, so field names become the JSON keys; Type 0 is used for both moves
    /// and placements.
    /// </summary>
    public struct CardMoveInfo
    {
        public byte Type;
        public int FromCell;
        public int ToCell;
        public ushort CardID;

        public CardMoveInfo(byte type, int fromCell, int toCell, ushort cardID)
        {
            Type = type;
            FromCell = fromCell;
            ToCell = toCell;
            CardID = cardID;
        }
    }
    public struct AttackInfo
    {
        public int FromCell;
        public List<int> ToCells;
        public ushort CardID;
        public AttackInfo(int fromCell, List<int> toCells, ushort cardID)
        {
            FromCell = fromCell;
            ToCells = toCells;
            CardID = cardID;
        }
    }
    public struct HeroPowerInfo
    {
        public ulong PlayerID;
        public short CellID;

        public HeroPowerInfo(ulong playerID, short cellID)
        {
            PlayerID = playerID;
            CellID = cellID;
        }
    }
    public struct PlayerStatusInfo
    {
        public byte Status;

        public PlayerStatusInfo(byte status)
        {
            Status = status;
        }
    }
}
