/*
 * Handles pointer input for one card in the deck-building window, which acts as a pool card or as
 * a deck slot depending on Type. Clicks go to the shared static deckWindow, which adds, removes or
 * places cards. Inspect requests are posted as a DeckCardClickedMessage. Update slides slots
 * toward targetPos and turns a long left press on a pool card into the same message a right click
 * sends.
 */
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.UI;
using MeldaVik.MessagingSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using MeldaVik.FiendLegion.Managers;

public class CardInDeckController : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    const float ORDER_RATE = 0.8f;
    /// <summary>
    /// Seconds a pool card must be held before it counts as an inspect request, about 15 frames at
    /// 60 frames per second.
    /// </summary>
    const float HOLD_DURATION = 0.25f;

    bool hover = false;
    bool press = false;
    float pressDuration = 0;

    public int Index;
    public uint Quantity;
    public Card Card;

    public CardControllerType Type;
    public Vector3 targetPos;
    public Image efxHover = null;
    public TextMeshProUGUI label = null;


    /// <summary>
    /// Shared by every instance and used without a null check, so it must be assigned before any
    /// click or slot hover happens.
    /// </summary>
    public static UIDeckWindow deckWindow;

    public void OnEnable()
    {
        hover = false;
        pressDuration = 0;
        if (efxHover)
        {
            efxHover.CrossFadeAlpha(0, 0, false);
        }
    }

    public void Init(int index, CardControllerType type)
    {
        Index = index;
        Type = type;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // Pool cards join the deck only when they are unlocked and their DragDropCard is not
            // masked.
            if (Type == CardControllerType.Pool && Card.Unlocked && !GetComponent<DragDropCard>().masked)
            {
                deckWindow.AddCardToDeck(this);
            }
            // A filled slot drops its card on click, and an empty slot passes its own Index so the
            // window knows which position to fill.
            if (Type == CardControllerType.Slot)
            {
                if (Card != null)
                {
                    deckWindow.RemoveCardFromDeck(this);
                }
                else
                {
                    deckWindow.EnterCardDeck(this, Index);
                }
            }
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            if (Type == CardControllerType.Pool)
            {
                DeckCardClickedMessage msg = new DeckCardClickedMessage(Index, Card.cardID, CardControllerType.ModelRightClick);
                MessageManager.AddMessage(msg);
            }
        }
    }

    private void Update()
    {
        if (Type == CardControllerType.Slot)
        {
            transform.localPosition = Delta.Transition(transform.localPosition, targetPos, ORDER_RATE);

            // This runs every frame the right button is down, so hovering with it held clears the
            // slot without a separate click.
            if (hover && Input.GetMouseButton(1))
            {
                if (Card != null)
                {
                    deckWindow.RemoveCardFromDeck(this);
                }
            }
        }
        else if (Type == CardControllerType.Pool)
        {
            if (hover && Input.GetMouseButtonDown(0))
            {
                press = true;
            }
            if (Input.GetMouseButtonUp(0))
            {
                press = false;
            }

            if (press && Input.GetMouseButton(0))
            {
                pressDuration += Time.deltaTime;
                if (pressDuration >= HOLD_DURATION)
                {
                    // Clearing press makes this fire once per hold until the button is pressed
                    // over the card again.
                    DeckCardClickedMessage msg = new DeckCardClickedMessage(Index, Card.cardID, CardControllerType.ModelRightClick);
                    MessageManager.AddMessage(msg);
                    press = false;
                }
            }
            else
            {
                // Any frame without a held press resets the timer, so short taps never add up to
                // HOLD_DURATION.
                pressDuration = 0;
            }
        }
    }

    public void UpdateQuantity(uint amount)
    {
        Quantity = amount;
        TextMeshProUGUI text = GetComponent<DragDropCard>().Quantity.textMesh;
        text.text = amount.ToString();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        hover = true;
        if (Type == CardControllerType.Slot)
        {
            if (efxHover)
            {
                efxHover.CrossFadeAlpha(1, .06f, false);
            }
            // Only slots show the hover effect and report hover to the window; pool cards just
            // record hover for the hold check.
            deckWindow.OnMouseHover(this, true);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {

        hover = false;
        if (Type == CardControllerType.Slot)
        {
            if (efxHover)
            {
                efxHover.CrossFadeAlpha(0, .2f, false);
            }
            deckWindow.OnMouseHover(this, false);
        }
    }

}
