/*
 * Runs one two-player match. Initialize takes the main and opposing sessions from PlayerManager,
 * sets move points and per-player mana tables, and registers message handlers. Begin then starts a
 * TimeManager timer that drives UpdateTime and deals the opening hands. StartTurn begins a turn
 * for a given player, and EndTurn passes play to FoePlayer. Each of them increments the shared
 * turn counter, recomputes the static Round, regenerates mana, ticks TurnOperations, resets move
 * points and finishes in SwitchTurn. Static FoeHandSize and FoeDeckSize are counts of the foe's
 * cards that EndTurn advances without touching FoePlayer's lists. CleanUp removes the handlers
 * only after Initialize has run.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;
using System;

using MeldaVik.Utility;
using MeldaVik.MessagingSystem;
using MeldaVik.UI;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.FiendLegion.Skill;

// Session is higher than Manager, in regard the access level

namespace MeldaVik.FiendLegion.Session
{
   public class GameSession
   {
      /// <summary>
      /// Set only at the end of Initialize. CleanUp checks it, so a session that was never
      /// initialized does not try to unregister handlers.
      /// </summary>
      private bool initialized;
      /// <summary>
      /// Seconds elapsed since turnStartTime. UpdateTime recomputes it, and it is reset to 0
      /// whenever a turn changes.
      /// </summary>
      private float turnTimer;
      private float gameTimer;
      private float gameStartTime;
      private float turnStartTime;
      /// <summary>
      /// Created in Begin and cancelled by End or CleanUp. It is null until Begin runs, which is
      /// why both of those methods check for null.
      /// </summary>
      private Timer timer;

      /// <summary>
      /// Counts half-turns. StartTurn and EndTurn each add one, and Round is derived from this
      /// count.
      /// </summary>
      private int turn;
      public GameState CurState;
      protected List<PlayerSession> players = new List<PlayerSession>();  // Initialized only when enter a fight
      public List<PlayerSession> Players => players;

      /// <summary>
      /// Assigned in Initialize from Players[0] and Players[1], so the main session must be added
      /// first.
      /// </summary>
      protected PlayerSession MainPlayer;
      protected PlayerSession FoePlayer;

      /// <summary>
      /// These are static, so they are shared by every session. They are set after the opening
      /// hands are dealt and then advanced by EndTurn.
      /// </summary>
      public static byte FoeHandSize;
      public static byte FoeDeckSize;

      /// <summary>
      /// Two uses: in unlimited-deck mode a deck is refilled whenever it drops below this size, and
      /// it caps the foe's counted hand size.
      /// </summary>
      public static byte MaxHandSize = 5;
      /// <summary>
      /// Turn length in seconds. TurnTimePercentage and the automatic end of turn in UpdateTime
      /// both read it.
      /// </summary>
      public static byte TurnTime = 75;

      /// <summary>
      /// Must be set and non-empty before Initialize, which copies it for each player and reads its
      /// last element. RegenerateMana indexes the copy by round.
      /// </summary>
      public static byte[] ManaRegenRate;
      public static byte StartMovePoint = 6;

      public static byte MaxMana = 10;

      /// <summary>
      /// Two half-turns make one round: Round = (turn + 1) / 2 in integer division, so turns 1 and
      /// 2 give Round 1, and turn 3 gives Round 2.
      /// </summary>
      public static int Round
      {
         get;
         private set;
      }

      /// <summary>
      /// Fraction of the turn still left. With TurnTime 75 and 15 seconds elapsed, the result is
      /// (75 - 15) / 75 = 0.8. The value is not clamped, so it goes below zero once the time runs
      /// out.
      /// </summary>
      public float TurnTimePercentage => (TurnTime - (Time.realtimeSinceStartup - turnStartTime)) / TurnTime;

      // Change Shuffle Cost By Round
      public byte ShuffleCost => (byte)Mathf.Min(Round, 10);

      /// <summary>
      /// Starts from the number of players and subtracts one for each player whose IsDead is true.
      /// </summary>
      public int AlivePlayerCount
      {
         get
         {
            int result = Players.Count;
            foreach (PlayerSession player in Players)
            {
               if (player.IsDead)
                  result--;
            }
            return result;
         }
      }

      /// <summary>
      /// PlayerManager must already hold both sessions. The main session is added first, so it
      /// becomes MainPlayer.
      /// </summary>
      public virtual void Initialize()
      {
         Players.Add(PlayerManager.Instance.MainPlayerSession);
         Players.Add(PlayerManager.Instance.GetOppoPlayerSession());
         MainPlayer = Players[0];
         FoePlayer = Players[1];

         turn = 0;
         Round = 0;

         foreach (PlayerSession player in Players)
         {
            player.MovePoint = StartMovePoint;
            player.staminaLimit = StartMovePoint;
            player.ManaRegenRate = new List<byte>(ManaRegenRate);
            // Appends a copy of the last rate. For example, ManaRegenRate {1,2,3} becomes
            // {1,2,3,3}, and because RegenerateMana clamps its index to Count - 2, later rounds
            // keep getting 3.
            player.ManaRegenRate.Add(player.ManaRegenRate[player.ManaRegenRate.Count - 1]);
         }

         // Handlers are registered before the initialized flag is set, and CleanUp relies on that
         // flag to know they need removing.
         AddHandlers();
         initialized = true;
      }

      /// <summary>
      /// Requires Initialize to have run, because it reads MainPlayer and the player lists.
      /// </summary>
      public virtual void Begin()
      {
         GameManager.ChangeState(GameState.Wait);

         // The timer is kept in a field so that End and CleanUp can cancel it. UpdateTime measures
         // time from the start times set just below, not from the timer ticks.
         timer = TimeManager.Instance.RegisterTimer(1, () =>
         {
            UpdateTime();
         }, null, true);

         gameStartTime = Time.realtimeSinceStartup;
         turnStartTime = Time.realtimeSinceStartup;

         GetInitialHand();
         // Round is still 0 at this point, so ShuffleCost is 0.
         GameManager.SetShuffleAvailability(MainPlayer.Mana >= ShuffleCost);
      }

      /// <summary>
      /// RemoveHandlers must remove exactly these four message types with the same delegates, or
      /// stale handlers stay registered.
      /// </summary>
      protected virtual void AddHandlers()
      {
         MessageManager.AddHandler(typeof(PlaceCardMessage), OnPlaceCard);
         MessageManager.AddHandler(typeof(CardActionMessage), OnCardAction);
         MessageManager.AddHandler(typeof(UIButtonClickedMessage), OnUIButtonClicked);
         MessageManager.AddHandler(typeof(PlayerStatusMessage), OnPlayerStatus);
      }

      protected virtual void RemoveHandlers()
      {
         MessageManager.RemoveHandler(typeof(PlaceCardMessage), OnPlaceCard);
         MessageManager.RemoveHandler(typeof(CardActionMessage), OnCardAction);
         MessageManager.RemoveHandler(typeof(UIButtonClickedMessage), OnUIButtonClicked);
         MessageManager.RemoveHandler(typeof(PlayerStatusMessage), OnPlayerStatus);
      }

      // Player cannot be manipulated, the deck maybe not available in Dueling Mode
      private void GetInitialHand()
      {
         // A deckLimit of 0 means an unlimited deck. A non-empty sequence is doubled by appending
         // itself until it holds at least MaxHandSize cards; for example, 2 cards become 4 and
         // then 8 when MaxHandSize is 5.
         if (GameManager.GameMode.deckLimit == 0)
         {
            foreach(PlayerSession player in Players)
            {
               // An empty sequence is skipped, because doubling zero cards never reaches
               // MaxHandSize and the loop would not end.
               if(player.CardsInDeckSequence.Count > 0)
               {
                  while(player.CardsInDeckSequence.Count < MaxHandSize)
                  {
                     player.CardsInDeckSequence.AddRange(player.CardsInDeckSequence);
                  }
               }
            }
         }

         // The left-side player's deck is always shuffled first, so the order of Random calls
         // depends on the board side rather than on which player is local.
         if (GameManager.GameMode.randomiseDeckSequence)
         {
            if (MainPlayer.MySide == Side.Left)
            {
               RandomiseDeck(MainPlayer.CardsInDeckSequence);
               RandomiseDeck(FoePlayer.CardsInDeckSequence);
            }
            else
            {
               RandomiseDeck(FoePlayer.CardsInDeckSequence);
               RandomiseDeck(MainPlayer.CardsInDeckSequence);
            }
         }

         // The working deck is filled from the sequence, and then the opening hand is dealt. The
         // hand size is capped by the number of cards in the deck.
         foreach (PlayerSession player in Players)
         {
            player.CardsInDeck.AddRange(player.CardsInDeckSequence);
            GetNextCardsFromDeck(player, (byte)Mathf.Min(GameManager.GameMode.initialHandSize, player.CardsInDeck.Count));
         }

         // GetNextCardsFromDeck will get all the cards from deck if deck is not enough, otherwise use FoePlayer.CardsInDeckSequence.Count
         FoeDeckSize = (byte)FoePlayer.CardsInDeckSequence.Count;
         // The foe's hand count is read after dealing and then shown on the foe's side of the UI.
         FoeHandSize = (byte)FoePlayer.CardsInHand.Count;
         GameManager.GameUI.UpdateHandSize(FoePlayer.UISide);
      }

      // For any session, there are two players (one is playing)
      protected virtual bool OnPlaceCard(Message msg)
      {
         // The base version accepts the message and does nothing; subclasses override it.
         return true;
      }

      /// <summary>
      /// Registered only for CardActionMessage, so the cast is expected to succeed. Action types
      /// other than Move and Attack fall through and return true.
      /// </summary>
      protected virtual bool OnCardAction(Message msg)
      {
         CardActionMessage cma = msg as CardActionMessage;
         UnitBase unit = cma.Unit;

         // BoardManager.MoveCard returns the distance moved, and MoveUnit charges that distance to
         // MainPlayer's move points.
         if (cma.ActionType == CardActionType.Move)
         {
            int moveCount = BoardManager.MoveCard(cma.StartCell, cma.TargetCells[0], cma.Unit);
            MoveUnit(unit, moveCount, MainPlayer);

            GameManager.ChangeState(GameState.Wait);
            BoardManager.Instance.HideAllExceptOperable();
            BoardManager.CurUnit = null;

            // MoveUnit may apply bleeding damage, so the unit is checked after the move. A
            // surviving unit receives a synthetic left click so that it is selected again.
            if (!unit.IsDead)
            {
               PointerEventData eventData = new PointerEventData(null) { button = PointerEventData.InputButton.Left };
               unit.Controller.OnPointerClick(eventData);
            }
         }
         else if (cma.ActionType == CardActionType.Attack)
         {
            // After an attack, the unit can neither attack nor move for the rest of this turn. It
            // is deselected and taken out of the highlighted set.
            CardManager.UpdateMagicCards(MainPlayer);

            BoardManager.Instance.HideAllExceptOperable();
            BoardManager.DeselectUnit(BoardManager.CurUnit);
            unit.CanAttack = false;
            unit.CanMove = false;
            unit.HighlightOff();
            BoardManager._highlightedUnits.Remove(unit);
         }

         return true;
      }

      // General move method that update movement points and generate bleeding
      public static void MoveUnit(UnitBase unit, int distance, PlayerSession player)
      {
         // The cost is distance times MoveCost, with a negative MoveCost treated as 0. For
         // example, moving 3 cells with MoveCost 2 takes 6 points.
         player.MovePoint -= distance * Mathf.Max(unit.MoveCost, 0);   // Ensure the cost is never negative
         GameManager.UpdateMovementPoint(player, -1);

         // Bleeding damage is the sum of the Offset of every Bleeding buff, multiplied by the
         // distance. For example, buffs of 1 and 2 over 3 cells deal 9 damage, dealt through
         // OnAttacked with the unit as its own attacker.
         int bleeding = 0;
         foreach (Buff buff in unit.buffs)
         {
            if (buff.attribute.Attr == AttrType.Bleeding)
            {
               bleeding += buff.attribute.Offset * distance;
            }
         }

         // No damage is applied when nothing bleeds or when the distance is 0.
         if (bleeding > 0)
         {
            // Bleeding does not been providing by unit, but the health is still reduced accroding to attackvalue
            unit.OnAttacked(unit, bleeding);
         }
      }

      // Handling buttons in UI could be overrided every time
      protected virtual bool OnUIButtonClicked(Message msg)
      {
         // Only EndTurn, Shuffle and HeroPower are handled here. EndTurn runs without a MyTurn
         // check, while the other two require it.
         UIButtonClickedMessage bcm = msg as UIButtonClickedMessage;
         switch (bcm.Message)
         {
            case SystemMessage.EndTurn:
               // End turn is a general action every time
               EndTurn(MainPlayer);
               return true;

            case SystemMessage.Shuffle:
               // Shuffle does not needed to be manipulated
               if (GameManager.MyTurn && MainPlayer.Mana >= ShuffleCost)
               {
                  // Mana is paid first and shuffling is switched off; it stays off until StartTurn
                  // recomputes whether a shuffle is affordable.
                  DragDropCard.DeselectCurrentCard();

                  GameManager.ChangeMana(MainPlayer, -ShuffleCost);
                  GameManager.SetShuffleAvailability(false);

                  // Shuffled cards get put back into deck
                  byte currentHandSize = (byte)MainPlayer.CardsInHand.Count;
                  // Each pass reads index 0, which relies on RemoveCardFromHand taking that card
                  // out of CardsInHand. The same number of cards is drawn again afterwards.
                  for (byte i = 0; i < currentHandSize; i++)
                  {
                     MainPlayer.CardsInDeck.Add(MainPlayer.CardsInHand[0].Card);
                     CardManager.Instance.RemoveCardFromHand(MainPlayer, MainPlayer.CardsInHand[0]);
                  }

                  // New cards get drawn
                  GetNextCardsFromDeck(MainPlayer, currentHandSize);
               }
               return true;

            case SystemMessage.HeroPower:
               // The hero's energy must equal its card's energyLimit exactly. The base
               // ActivateHeroPower does nothing.
               if (MainPlayer.heroUnit.energy == MainPlayer.heroUnit.Card.energyLimit && GameManager.MyTurn)      // Check energy before use
               {
                  ActivateHeroPower();
               }
               return true;

            default:
               break;
         }

         // Returns false for buttons that are not handled. The three handled buttons return true
         // even when their conditions fail.
         return false;
      }

      /// <summary>
      /// An empty deck returns at once, without even updating the deck-size UI. The main player's
      /// cards are shown in hand, while the foe's are drawn through CardManager.DrawCards.
      /// </summary>
      private void GetNextCardsFromDeck(PlayerSession player, byte amount)
      {
         if (player.CardsInDeck.Count == 0)
            return;

         if (player == MainPlayer)
            CardManager.Instance.ShowCardInHand(player, amount);
         else
            CardManager.DrawCards(player, amount);

         GameManager.UpdateDeckSize(player);

         // In unlimited mode, a deck that falls below MaxHandSize after drawing gets another full
         // copy of the sequence appended. The deck-size UI was already updated above, so it shows
         // the count from before this refill.
         if (GameManager.GameMode.deckLimit == 0 && player.CardsInDeck.Count < MaxHandSize)
         {
            List<Card> nextDeck = new List<Card>();
            nextDeck.AddRange(player.CardsInDeckSequence);

            // The appended copy is reshuffled only when randomising is on and repeating is off.
            // With repeating on, the same order is appended again.
            if (!GameManager.GameMode.repeatDeckSequence && GameManager.GameMode.randomiseDeckSequence)
            {
               RandomiseDeck(nextDeck);
            }

            player.CardsInDeck.AddRange(nextDeck);
         }
      }

      /// <summary>
      /// Fisher–Yates shuffle done in place: each position swaps with a random index from itself to
      /// the end, since the upper bound of the int Random.Range is exclusive. An empty list is left
      /// unchanged.
      /// </summary>
      private void RandomiseDeck(List<Card> deck)
      {
         for (int i = 0, ii = deck.Count; i < ii; i++)
         {
            Card temp = deck[i];
            int random = UnityEngine.Random.Range(i, ii);
            deck[i] = deck[random];
            deck[random] = temp;
         }
      }

      private void RegenerateMana(PlayerSession player)
      {
         // The index is Round - 1, clamped to Count - 2. With the per-player table {1,2,3,3},
         // Round 1 gains 1, Round 3 gains 3, and Round 7 uses index min(6,2) = 2 and gains 3.
         // Callers increment turn first, so Round is at least 1 here.
         player.ManaIndex = Math.Min(Round - 1, player.ManaRegenRate.Count - 2);
         GameManager.ChangeMana(player, player.ManaRegenRate[player.ManaIndex]);
      }

      /// <summary>
      /// The base version ignores player status messages and returns true.
      /// </summary>
      protected virtual bool OnPlayerStatus(Message message)
      {
         return true;
      }

      /// <summary>
      /// Cancels only the timer and leaves the handlers registered. It is safe to call before
      /// Begin, because the timer may still be null.
      /// </summary>
      public virtual void End()
      {
         if (timer != null)
            timer.Cancel(false);
      }

      /// <summary>
      /// Does nothing unless Initialize has run. Otherwise it cancels the timer and unregisters all
      /// four handlers.
      /// </summary>
      public virtual void CleanUp()
      {
         if (initialized)
         {
            if (timer != null)
               timer.Cancel(false);
            RemoveHandlers();
         }
      }

      /// <summary>
      /// Begins a turn for the given player and makes that player CurPlayer. The field masking
      /// below is the reverse of what EndTurn does.
      /// </summary>
      protected virtual void StartTurn(PlayerSession player)
      {
         turn += 1;
         // Same round formula as EndTurn. For example, counter 0 becomes 1, giving Round 1; the
         // following EndTurn makes it 2, still Round 1.
         Round = Mathf.FloorToInt((turn + 1) / 2);

         // Cards are drawn from round 2 onward, or from the very first turn when the mode deals no
         // opening hand.
         if (Round > 1 || GameManager.GameMode.initialHandSize == 0)
         {
            GetNextCardsFromDeck(player, GameManager.GameMode.cardDrawRate);
         }

         // Energy is gained only from round 2 onward.
         if (Round > 1)
         {
            player.GainEnergy(GameManager.GameSettings.energyChargePerTurn);
         }

         DragDropCard.DeselectCurrentCard();

         // Ticks the player's drop block and unmasks their hand before mana is regenerated for the
         // new round.
         UpdateCardBlocks(player);
         CardManager.MaskCardInHand(player.CardsInHand, false);
         RegenerateMana(player);

         turnTimer = 0;
         turnStartTime = Time.realtimeSinceStartup;

         // Delayed and continuous operations tick once on every turn change, whether it comes from
         // StartTurn or EndTurn.
         ExecuteOperation();

         BoardManager.EndTurnDrop();

         // Both players' move points are reset at every turn change, not just the active player's.
         MainPlayer.MovePoint = MainPlayer.staminaLimit;
         FoePlayer.MovePoint = FoePlayer.staminaLimit;

         // The main player's field units get true and the foe's get false; EndTurn passes the
         // opposite values.
         CardManager.Instance.MaskUnitsInField(MainPlayer.CardsInField, true);
         CardManager.Instance.MaskUnitsInField(FoePlayer.CardsInField, false);

         // CurPlayer is set before SwitchTurn, which refreshes the movement UI for CurPlayer.
         GameManager.CurPlayer = player;

         BoardManager.Instance.OnStartTurn(true);

         CardManager.UpdateMagicCards(player);

         GameManager.ShowStartTurnImage();
         GameManager.ChangeState(GameState.Wait);
         GameManager.UpdateManaVaultAvailability();

         // Shuffling becomes available again if the player's mana covers this round's cost.
         GameManager.SetShuffleAvailability(player.Mana >= ShuffleCost);

         // Shared final steps for both kinds of turn change.
         SwitchTurn(true);
      }

      /// <summary>
      /// Hands the turn to FoePlayer. It can be triggered by the EndTurn button or by UpdateTime
      /// when the turn runs out.
      /// </summary>
      protected virtual void EndTurn(PlayerSession player)
      {
         turn += 1;
         Round = Mathf.FloorToInt((turn + 1) / 2);

         // Energy goes to FoePlayer from round 2 onward.
         if (Round > 1)
         {
            FoePlayer.GainEnergy(GameManager.GameSettings.energyChargePerTurn);
         }

         DragDropCard.DeselectCurrentCard();

         // The ending player's drop block ticks down and their hand is masked. Mana is regenerated
         // for the foe, who plays next.
         UpdateCardBlocks(player);
         CardManager.MaskCardInHand(player.CardsInHand, true);
         // Round has already been recomputed, so the foe receives the mana for the new round.
         RegenerateMana(FoePlayer);

         GameManager.CurPlayer = FoePlayer;

         turnTimer = 0;
         turnStartTime = Time.realtimeSinceStartup;

         ExecuteOperation();

         BoardManager.DeselectUnit(BoardManager.CurUnit);
         BoardManager.Instance.HideAll();

         GameManager.ChangeState(GameState.Wait);

         CardManager.Instance.MaskUnitsInField(MainPlayer.CardsInField, false);
         CardManager.Instance.MaskUnitsInField(FoePlayer.CardsInField, true);

         BoardManager.Instance.OnStartTurn(false);

         GameManager.ShowEndTurnImage();

         MainPlayer.MovePoint = MainPlayer.staminaLimit;
         FoePlayer.MovePoint = FoePlayer.staminaLimit;
         // foeamount caps the foe's draw. It stays at MaxHandSize unless the deck is limited.
         int foeamount = MaxHandSize;

         // The foe's counted hand grows only when the foe has cards left and room in hand.
         if (FoeDeckSize > 0 && FoeHandSize < MaxHandSize)
         {
            // With a limited deck, the draw is also capped by the foe's remaining deck. foeamount
            // holds the count from before the decrement, so both Min calls give the same number.
            // For example, cardDrawRate 2, FoeHandSize 4 and FoeDeckSize 10 give min(2, 1, 10) =
            // 1, so the deck becomes 9 and the hand 5.
            if (GameManager.GameMode.deckLimit > 0)
            {
               foeamount = FoeDeckSize;
               FoeDeckSize -= (byte)Mathf.Min(GameManager.GameMode.cardDrawRate, MaxHandSize - FoeHandSize, foeamount);
            }
            // In unlimited mode FoeDeckSize stays the same and only the hand count grows.
            FoeHandSize += (byte)Mathf.Min(GameManager.GameMode.cardDrawRate, MaxHandSize - FoeHandSize, foeamount);
               GameManager.UpdateFoeHandSize();
         }

         // The mana vault button is forced off before its availability is recomputed.
         GameManager.GameUI.manaVaultButton.interactable = false;
         GameManager.UpdateManaVaultAvailability();

         SwitchTurn(false);
      }

      /// <summary>
      /// Shared final steps for both turn changes: refresh CurPlayer's movement UI, clear the board
      /// highlights except operable cells, clear CurUnit, and zoom out.
      /// </summary>
      protected virtual void SwitchTurn(bool isStart)
      {
         GameManager.UpdateMovementPoint(GameManager.CurPlayer, -1);
         BoardManager.Instance.HideAllExceptOperable();
         BoardManager.CurUnit = null;
         GameManager.ZoomOut();
      }

      #region Turn Operation

      /// <summary>
      /// Pending per-turn actions that ExecuteOperation counts down. The base AddTurnOperation adds
      /// nothing, so only overrides put entries here.
      /// </summary>
      protected List<TurnOperation> TurnOperations = new List<TurnOperation>();

      /// <summary>
      /// Both timers are recomputed from real time on every call rather than accumulated, so the
      /// timer's tick rate does not affect them.
      /// </summary>
      public virtual void UpdateTime()
      {
         turnTimer = Time.realtimeSinceStartup - turnStartTime;
         gameTimer = Time.realtimeSinceStartup - gameStartTime;
         GameManager.UpdateTimer(gameTimer, turnTimer, Round);
         // GameMode.turnTime only switches the limit on or off; the limit itself is the static
         // TurnTime. Ending the turn resets turnStartTime, so this fires once each time a turn
         // runs out.
         if (GameManager.GameMode.turnTime > 0 && turnTimer >= TurnTime && GameManager.MyTurn)
         {
            EndTurn(MainPlayer);
         }
      }

      /// <summary>
      /// Counts a player's drop block down by one each turn change. For example, 2 becomes 1 and
      /// the block stays, while 1 becomes 0 and every card in hand is unblocked.
      /// </summary>
      private void UpdateCardBlocks(PlayerSession player)
      {
         // The value is clamped with Max before the byte cast, so a count already at 0 stays at 0
         // instead of wrapping round.
         player.DropBlocked = (byte)Mathf.Max(player.DropBlocked - 1, 0);
         if (player.DropBlocked == 0)
         {
            foreach (CardUnit card in player.CardsInHand)
            {
               card.Block(false);
            }
         }
      }

      /// <summary>
      /// The base version stores nothing; subclasses decide how to add entries to TurnOperations.
      /// </summary>
      public virtual void AddTurnOperation(Action operation, int leftTurn, OperationType type)
      {
      }

      /// <summary>
      /// The base version does nothing. OnUIButtonClicked calls it only when the hero's energy is
      /// full and it is the local player's turn.
      /// </summary>
      public virtual void ActivateHeroPower()
      {
      }

      /// <summary>
      /// Runs on every turn change. The loop walks backwards, so removing an entry does not skip
      /// the one after it.
      /// </summary>
      private void ExecuteOperation()
      {
         // LeftTurn must start above 0. Starting from 0, it goes negative and never meets the
         // equality test that removes the entry.
         for (int i = TurnOperations.Count - 1; i >= 0; i--)
         {
            TurnOperations[i].LeftTurn -= 1;
            // A continuous entry runs on every tick, including the one that brings it to 0, and is
            // removed after that. For example, LeftTurn 2 runs on the next two turn changes.
            if (TurnOperations[i].Type == OperationType.Continuous)
            {
               TurnOperations[i].Operation.Invoke();
               if (TurnOperations[i].LeftTurn == 0)
               {
                  TurnOperations.Remove(TurnOperations[i]);
               }
            }
            else
            {
               // Any other type runs once, on the tick that brings LeftTurn to 0. For example,
               // LeftTurn 2 runs on the second turn change.
               if (TurnOperations[i].LeftTurn == 0)
               {
                  TurnOperations[i].Operation.Invoke();
                  TurnOperations.Remove(TurnOperations[i]);
               }
            }
         }
      }

      #endregion
   }

   /// <summary>
   /// One entry in TurnOperations: an action, the number of turn changes left and how it fires.
   /// </summary>
   public class TurnOperation
   {
      /// <summary>
      /// Decremented by ExecuteOperation on each turn change, and the entry is removed when it
      /// reaches exactly 0.
      /// </summary>
      public int LeftTurn;
      public Action Operation;
      public OperationType Type;

      public TurnOperation(int leftTurn, Action operation, OperationType type)
      {
         LeftTurn = leftTurn;
         Operation = operation;
         Type = type;
      }
   }

}
