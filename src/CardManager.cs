/*
 * Keeps the master card list and manages the main player's hand. Cards move from the front of the
 * deck into CardsInHand, and each shown card gets a pooled hand object. The static cardInHandPool
 * must stay index-aligned with MainPlayer.CardsInHand, because Reposition reads both lists by the
 * same index. Staggered timers lay out newly drawn cards one by one, and handAnimationCounter
 * keeps cards still waiting out of the layout. The masking methods turn hand cards and field units
 * on or off for input, based on mana, drop blocks and the unit's move area and action skill.
 */
using System;
using System.Collections.Generic;
using MeldaVik.AssetManagement;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.Core;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Session;
using MeldaVik.Utility;
using MeldaVik.FiendLegion.Skill;
using MeldaVik.FiendLegion.Unit;
using UnityEngine;

public class CardManager : SingletonComponent<CardManager>
{
    /// <summary>
    /// Counts drawn cards whose entry timer has not yet fired, so Reposition can leave them out of
    /// the layout.
    /// </summary>
    private static byte handAnimationCounter;
    public static CardManager Instance
    {
        get
        {
            return _Instance;
        }
        set
        {
            _Instance = value;
        }
    }

    #region Public Methods
    public void Initialize()
    {
        handAnimationCounter = 0;
    }
    public void CleanUp()
    {
        GameManager.MainPlayer.CardsInHand.Clear();
        cardInHandPool?.Clear();
    }

    #endregion

    #region Card


    #region Get Card

    public static Card GetCardFromID(ushort cardID)
    {
        return GetCardFromID(allCards, cardID);
    }

    /// <summary>
    /// This is a linear search that returns the first match. An unknown ID logs a warning and
    /// returns null, so callers get null rather than an exception.
    /// </summary>
    public static Card GetCardFromID(List<Card> cards, ushort cardID)
    {
        foreach (Card card in cards)
        {
            if (card.cardID == cardID)
                return card;
        }
        Debug.LogWarning("Card not found with ID: " + cardID);
        return null;
    }

    public List<Card> GetAllCards()
    {
        return allCards;
    }

    /// <summary>
    /// Returns a new card unit for the given card ID.
    /// </summary>
    public CardUnit AddCardUnit(ushort cardID)
    {
        CardUnit unit = new CardUnit();
        unit.Card = GetCardFromID(cardID);
        return unit;
    }
    #endregion

    #region Hand

    public void ShowCardInHand(PlayerSession player, byte amount)
    {

        // The requested amount is clamped to free hand space and to the deck size. For example, 3
        // free slots, 5 deck cards and a request of 4 give 3.
        amount = (byte)Mathf.Min(
            GameSession.MaxHandSize - player.CardsInHand.Count,
            player.CardsInDeck.Count,
            amount);

        if (amount > 0 && player.CardsInHand.Count < GameSession.MaxHandSize)
        {
            for (int i = 0; i < amount; i++)
            {

                Card card = player.CardsInDeck[0];
                player.CardsInDeck.Remove(card);
                CardUnit cardUnit = new CardUnit(card, GetAvailableCardInHand());
                cardUnit.DragDropCard.location = DragDropCard.Location.Hand;
                // The new card takes index 0 and every card already in hand shifts up by one, so
                // the newest card always has index 0.
                cardUnit.DragDropCard.CardInHandIndex = 0;
                cardUnit.DragDropCard.rayReceiver.enabled = true;
                foreach (CardUnit cardInHand in player.CardsInHand)
                {
                    cardInHand.DragDropCard.CardInHandIndex++;
                }
                player.CardsInHand.Add(cardUnit);

                handAnimationCounter++;
                // Timers are staggered at 0.1, 0.42, 0.74 seconds and so on. As each one fires,
                // its card stops being excluded and the hand is laid out again.
                TimeManager.Instance.RegisterTimer(0.1f + (0.32f) * i, () =>
                {
                    handAnimationCounter--;
                    Reposition();
                });
                if (player.DropBlocked > 0)
                {
                    cardUnit.Block(true);
                }
            }
            // Masking runs after the whole batch is added. On the player's own turn, masking
            // follows mana and blocks; otherwise every hand card is masked.
            if (GameManager.MyTurn)
            {
                MaskCards();
            }
            else
            {
                MaskCardInHand(player.CardsInHand, true);
            }
        }
    }
    public static void DrawCards(PlayerSession player, byte amount)
    {

        amount = (byte)Mathf.Min(
            GameSession.MaxHandSize - player.CardsInHand.Count,
            player.CardsInDeck.Count,
            amount);

        if (amount > 0 && player.CardsInHand.Count < GameSession.MaxHandSize)
        {
            for (int i = 0; i < amount; i++)
            {
                Card card = player.CardsInDeck[0];
                player.CardsInDeck.Remove(card);
                // This fills the data lists the same way as ShowCardInHand but creates no hand
                // object, index shift or layout timer.
                CardUnit cardUnit = new CardUnit(card, null);
                player.CardsInHand.Add(cardUnit);
                if (player.DropBlocked > 0)
                {
                    cardUnit.Block(true);
                }
            }
        }
    }
    public void HideCardInHand()
    {
        foreach (CardUnit card in GameManager.MainPlayer.CardsInHand)
        {

            card.UnitGameObject.SetActive(false);
        }
    }
    public static void MaskCards()
    {
        List<CardUnit> usable = new List<CardUnit>();
        List<CardUnit> nonUsable = new List<CardUnit>();
        foreach (CardUnit card in GameManager.MainPlayer.CardsInHand)
        {
            if (CanUse(card))
            {
                usable.Add(card);
            }
            else
            {
                nonUsable.Add(card);
            }
        }

        MaskCardInHand(usable, false);
        MaskCardInHand(nonUsable, true);
    }
    private static bool CanUse(CardUnit cardUnit)
    {
        // A card is usable only when the player can pay its mana cost and it is not drop-blocked.
        return cardUnit.Card.ManaCost <= GameManager.MainPlayer.Mana && !cardUnit.DropBlocked;
    }
    public static void MaskCardInHand(List<CardUnit> cards, bool doMask)
    {
        foreach (CardUnit unit in cards)
        {
            // Units already on the board are skipped, so only cards still in hand are masked or
            // unmasked.
            if (!unit.IsOnBoard)
            {
                DragDropCard card = unit.DragDropCard;
                card.SetMask(doMask);
                card.EndDrop();
                unit.CanMove = !doMask;
            }
        }
    }
    public void MaskUnitsInField(List<UnitBase> cards, bool active)
    {
        foreach (UnitBase card in cards)
        {
            MaskUnitInField(card, active);
        }

    }

    public void MaskUnitInField(UnitBase unit, bool active)
    {
        // A unit can move only when enabled and it has a move area. It can attack only when
        // enabled and it has an action skill.
        unit.CanMove = active && unit.MoveArea;
        unit.CanAttack = active && unit.Skills.Action;
        // Highlights change only for the main player's units; other units just get the flags.
        if (unit.playerID == GameManager.MainPlayer.playerID)
        {
            if (unit.CanMove || unit.CanAttack)
            {
                unit.HighlightOn(HighlightType.Operatable);
            }
            else
            {
                unit.HighlightOff();
            }
        }
    }
    public static void UpdateMagicCards(PlayerSession player)
    {
        foreach (CardUnit unit in BoardManager.CardUnitsOnBoard)
        {
            if (unit.playerID == player.playerID)
            {
                // NoMana flags are cleared first so the loop below sets them again from the
                // player's current mana.
                unit.NoMana = false;
            }
        }
        foreach (UnitBase unit in player.CardsInField)
        {
            // Units whose action costs more than the player's current mana lose the ability to
            // attack. Card units are flagged NoMana, and the board refreshes how each one is shown
            // as operable.
            if (unit.CanAttack && unit.ActionManaCost > player.Mana)
            {
                unit.CanAttack = false;
                if (unit is CardUnit card)
                {
                    card.NoMana = true;
                }
                BoardManager.SetOperable(unit);
            }
        }
    }
    private GameObject GetAvailableCardInHand()
    {
        GameObject cardObject = null;
        foreach (Transform card in GameManager.GameUI.deckUI.deckAnchor)
        {
            // Inactive children of the deck anchor are objects returned by RemoveCardFromHand, so
            // they are reused before a new one is made.
            if (!card.gameObject.activeSelf)
            {
                cardObject = card.gameObject;
                cardObject.SetActive(true);
                break;
            }
        }

        if (cardObject == null)
        {
            cardObject = UnityEngine.Object.Instantiate(
                AssetManager.Instance.cardModel,
                GameManager.GameUI.deckUI.deckAnchor);
            cardObject.name = "Card " + cardInHandPool.Count;
        }
        cardObject.SetLocalPosition(Vector3.zero);
        cardObject.SetLocalRotation(Vector3.zero);
        cardObject.SetLocalScale(Vector3.zero);
        // The object joins the pool at the end, matching the CardsInHand.Add done by the caller so
        // both lists keep the same order.
        cardInHandPool.Add(cardObject);
        return cardObject;
    }

    public void RemoveCardFromHand(PlayerSession player, CardUnit card)
    {
        player.CardsInHand.Remove(card);

        if (card.DragDropCard != null)
        {
            cardInHandPool.Remove(card.DragDropCard.gameObject);
            card.DragDropCard.gameObject.SetActive(false);
            // Moving the object back under the deck anchor is what lets GetAvailableCardInHand
            // find it again as a free, inactive child.
            card.DragDropCard.gameObject.transform.SetParent(GameManager.GameUI.deckUI.deckAnchor);
            card.DragDropCard.gameObject.SetPosition(Vector3.zero);
            card.DragDropCard = null;
        }
    }

    public void Resort()
    {
        for (byte i = 0; i < GameManager.MainPlayer.CardsInHand.Count; i++)
        {
            // The last card in the list gets index 0, the same order ShowCardInHand gives when it
            // adds the newest card.
            GameManager.MainPlayer.CardsInHand[i].DragDropCard.CardInHandIndex = GameManager.MainPlayer.CardsInHand.Count - (i + 1);
        }
        Reposition();
    }

    public void RemoveCardFromBotHand(PlayerSession player, CardUnit card)
    {
        player.CardsInHand.Remove(card);
    }

    public static void Reposition()
    {
        // Cards still waiting on their entry timer are the last pool entries, so subtracting the
        // counter leaves just the cards already laid out.
        int cardAmount = cardInHandPool.Count - handAnimationCounter;
        float cardSeparation = GameManager.GameUI.handCardSeparation;
        if (cardAmount > 1)
        {
            // The usable width is the screen aspect ratio times the canvas reference height, minus
            // a boundary margin.
            float maxWidth = Screen.width / (float)Screen.height *
                       GameManager.GameUI.CanvasScaler.referenceResolution.y;
            maxWidth -= GameManager.GameUI.handCardBoundary;

            // This is how much each gap must shrink to fit the row. For example, with a usable
            // width of 1720, 10 cards and a gap of 200: (2000 - 1720) / 9 is about 31.1, so the
            // gap becomes about 168.9. A result of zero or less leaves the gap unchanged.
            float newSeparation = (cardAmount * cardSeparation - maxWidth) /
                                  (cardAmount - 1);

            if (newSeparation >= maxWidth)
            {
                newSeparation = cardSeparation;
            }

            if (newSeparation > 0)
            {
                cardSeparation -= newSeparation;
            }
        }

        for (byte i = 0; i < cardAmount; i++)
        {
            // The list is walked from the back, so the last card in the list sits leftmost and
            // first in sibling order.
            int index = cardAmount - (i + 1);
            GameObject card = cardInHandPool[index];
            CardUnit cardUnit = GameManager.MainPlayer.CardsInHand[index];
            card.transform.SetParent(GameManager.GameUI.handAnchor);
            card.GetComponent<DragDropCard>().deltaHandler.SetTargetPos(
                new Vector3(
                    -(((cardAmount - 1) * cardSeparation) / 2f) + i * cardSeparation,
                    0,
                    0),
                0.7f);
            card.transform.SetSiblingIndex(i);
        }
    }

    public int SummonCard(CardUnit card, Cell cell)
    {
        int summonResult = BoardManager.Instance.PlaceCard(card, cell);
        // A negative result from PlaceCard leaves the hand untouched and is passed back to the
        // caller.
        if (summonResult >= 0)
        {
            if (DragDropCard.CurSelectedCard)
            {
                RemoveCardFromHand(GameManager.MainPlayer, card);
                DragDropCard.CurSelectedCard = null; 
            }
            Resort();
        }
        return summonResult;
    }
    #endregion

    #region Events


    public static Card GetRandomCard(CardType isNot)
    {
        Card card = null;
        // This keeps drawing from the whole list until the card is unlocked and not of the
        // excluded type.
        while (card == null)
        {
            card = allCards[UnityEngine.Random.Range(0, allCards.Count)];
            if (card.Type == isNot || !card.Unlocked)
                card = null;
        }
        return card;
    }
    public static Card GetRandomCardFromCollection(CardType isNot)
    {
        Card card = null;
        // A copy is taken so rejected options can be removed without changing the player's
        // collection. Each rejection shrinks the pool, and when it empties a fixed card ID is used
        // instead.
        List<PlayerCards> options = new List<PlayerCards>(PlayerManager.MainPlayerEntity.cards);

        while (card == null)
        {
            PlayerCards curOption = options[UnityEngine.Random.Range(0, options.Count)];
            card = curOption.Config;
            if (card.Type == isNot)
            {
                options.Remove(curOption);
                if (options.Count == 0) // prevent dead end
                {
                    card = GetCardFromID(55);
                    break;
                }
                card = null;
            }
        }
        return card;
    }
    public static Card GetRandomCardFromDeck(CardType isNot)
    {
        Card card = null;
        // This works the same way as the collection version, but draws from a copy of the current
        // player's deck sequence.
        List<Card> options = new List<Card>(GameManager.CurPlayer.CardsInDeckSequence);
        while (card == null)
        {
            card = options[UnityEngine.Random.Range(0, options.Count)];
            if (card.Type == isNot)
            {
                options.Remove(card);
                if (options.Count == 0) // prevent dead end
                {
                    card = GetCardFromID(55);
                    break;
                }
                card = null;
            }
        }
        return card;
    }

    #endregion
    #endregion

    #region Data
    /// <summary>
    /// Static fields are loaded from AssetManager when the type is first used, so
    /// AssetManager.Instance must exist by then.
    /// </summary>
    static List<Card> allCards = AssetManager.Instance.GetResource<CardList>(StaticStrings.GetFilePath(FilePath.CardList)).Cards;
    static List<GameObject> cardInHandPool = new List<GameObject>();
    public static OperationAreaBase moveArea = AssetManager.Instance.GetResource<OperationAreaBase>(StaticStrings.GetFilePath(FilePath.MoveArea));
    public static OperationAreaBase moveAreaGhost = AssetManager.Instance.GetResource<OperationAreaBase>(StaticStrings.GetFilePath(FilePath.GhostMoveArea));
    #endregion
}
