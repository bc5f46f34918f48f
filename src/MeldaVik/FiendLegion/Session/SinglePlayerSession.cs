/*
 * Runs a match between the local player and a bot. Begin creates a "Bot" GameObject holding a
 * DumbBot in the "Tutorial" mode or a BotBase otherwise, bound to FoePlayer. It then gives the
 * first turn to whichever side startOrder picks. Turns alternate without any wait: ending a turn
 * through the EndTurn override starts the bot's turn at once, and the EndTurnMessage handler gives
 * the turn back to MainPlayer. Card placement and player-status messages are handled here, and
 * DetermineGameOver closes both the game and the session.
 */
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.MessagingSystem;
using System;
using UnityEngine;

namespace MeldaVik.FiendLegion.Session
{
    public class SinglePlayerSession : GameSession
    {
        /// <summary>
        /// Created anew on each Begin call through SetupAI; it only carries the bot component.
        /// </summary>
        private GameObject bot;
        /// <summary>
        /// Left disabled after Init, and disabled again in End.
        /// </summary>
        private BotBase ai;

        public SinglePlayerSession()
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            
            // The tutorial is detected by an exact, case-sensitive match on the game mode's name.
            if (GameManager.GameMode.name == "Tutorial") 
            {
                TutorialManager.Init();
                
            }
        }

        protected override void AddHandlers()
        {
            base.AddHandlers();
            // Each EndTurnMessage is treated as the bot finishing its turn, and control returns to
            // MainPlayer.
            MessageManager.AddHandler(typeof(EndTurnMessage), new MessageManager.MessageHandler(OnBotEndTurn));
        }

        protected override void RemoveHandlers()
        {
            base.RemoveHandlers();
            MessageManager.RemoveHandler(typeof(EndTurnMessage), new MessageManager.MessageHandler(OnBotEndTurn));
        }

        private void SetupAI()
        {
            bot = new GameObject("Bot");
            if (GameManager.GameMode.name == "Tutorial") 
            {
                ai = bot.AddComponent<DumbBot>();
            }
            else 
            {
                ai = bot.AddComponent<BotBase>();
            }
            ai.Init(FoePlayer);
            // Disabled so Unity runs none of its per-frame callbacks; the bot acts only when
            // StartBotTurn calls TakeAction.
            ai.enabled = false;
        }
        
        public override void Begin()
        {
            base.Begin();
            // SetupAI must come before the opening turn, because EndTurn below immediately calls
            // StartBotTurn, which uses ai.
            SetupAI();

            if (GameManager.GameMode.name == "Tutorial") 
            {
                TutorialManager.Begin();
            }
            
            // A startOrder of 0 lets the human move first; any other value ends MainPlayer's turn
            // straight away, which hands the opening turn to the bot.
            if (MainPlayer.startOrder == 0) StartTurn(MainPlayer);
            else EndTurn(MainPlayer);
        }

        private void StartBotTurn()
        {
            Debug.Log("AI is taking action...");
            // The bot draws the game mode's cardDrawRate cards before acting.
            CardManager.DrawCards(FoePlayer, GameManager.GameMode.cardDrawRate);
            ai.TakeAction();
        }

        private bool OnBotEndTurn(Message msg)
        {
            Debug.Log("AI has finished its turn...");
            StartTurn(MainPlayer);
            return true;
        }

        protected override void EndTurn(PlayerSession player)
        {
            base.EndTurn(player);
            // Runs synchronously after the base bookkeeping, so the bot's turn starts inside the
            // same call that ended the player's turn.
            StartBotTurn();
        }

        protected override void SwitchTurn(bool isStart)
        {
            base.SwitchTurn(isStart);
            // Called on every turn switch in any mode, with the current Round.
            TutorialManager.OnChangeTurn(Round);
        }

        protected override bool OnPlaceCard(Message msg)
        {
            PlaceCardMessage message = msg as PlaceCardMessage;
            Card card = message.Card.Card;

            // SummonCard returns -1 when the card could not be placed. In that case no mana is
            // spent and no UI changes, yet the message is still reported as handled.
            int cellIndex = CardManager.Instance.SummonCard(message.Card, message.TargetCell);

            if (cellIndex != -1)
            {
                GameManager.HideManaCost();
                // The card's cost is subtracted from MainPlayer; for example, a ManaCost of 3
                // passes -3.
                GameManager.ChangeMana(MainPlayer, -card.ManaCost);

                GameManager.ChangeState(GameState.Wait);
                
                BoardManager.Instance.HideAllExceptOperable();

                // Releases any card still held by drag-and-drop, so it does not stay selected
                // after the summon.
                if (DragDropCard.CurSelectedCard)
                {
                    DragDropCard.CurSelectedCard.DropCard();
                }
                
                CardManager.UpdateMagicCards(MainPlayer);
                TutorialManager.OnPlaceCard();
            }
            
            return true;
        }

        public override void ActivateHeroPower()
        {
            MainPlayer.heroUnit.ActivatePower(-1);
        }

        protected override bool OnPlayerStatus(Message message)
        {
            PlayerStatusMessage msg = message as PlayerStatusMessage;
            PlayerStatus status = msg.Status;

            // The status is stored on the player with the message's ID before the game-over check
            // reads it.
            PlayerManager.GetPlayerFromID(msg.PlayerID).UpdateStatus(status);

            if (msg.PlayerID != MainPlayer.playerID)
            {
                switch (msg.Status)
                {
                    case PlayerStatus.Loss:
                        status = PlayerStatus.Win;
                        break;
                    case PlayerStatus.Win:
                        status = PlayerStatus.Loss;
                        break;
                    case PlayerStatus.Disconnect:
                    case PlayerStatus.Abort:
                        Debug.LogWarning("Received " + status + " in Single Player mode?");
                        break;
                }
            }

            DetermineGameOver();

            return true;
        }

        public override void End()
        {
            base.End();
            ai.enabled = false;
        }

        /// <summary>
        /// Ends the game when exactly one player is alive, or else when any player has status Win.
        /// Both paths run tutorial cleanup, the GameEnd state, EndGame and End in that order and
        /// return true. False means play goes on.
        /// </summary>
        public bool DetermineGameOver()
        {
            if (AlivePlayerCount == 1)
            {
                TutorialManager.CleanUp();
                GameManager.ChangeState(GameState.GameEnd);
                GameManager.EndGame();
                End();
                return true;
            }

            foreach (PlayerSession p in Players)
                if (p.status == PlayerStatus.Win)
                {
                    TutorialManager.CleanUp();
                    GameManager.ChangeState(GameState.GameEnd);
                    GameManager.EndGame();
                    End();
                    return true;
                }

            return false;
        }
    }
}
