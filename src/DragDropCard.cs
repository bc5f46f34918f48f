/*
 * Drives one card's UI in the hand or deck view: SetCard fills the visuals from card data and
 * SetCardUnit links the in-game unit. Pointer, click and number-key input then become hovering,
 * selecting or dragging that card onto the board. A drag or selection records itself in the static
 * CurDragCard and CurSelectedCard, which every card checks so only one card acts at a time, and
 * placement itself is handed to GameManager and BoardManager. Scale and position go through the
 * Delta component added in Awake, while Update eases a darkening mask toward the target set by
 * SetMask.
 */
using MeldaVik.AssetManagement;
using TMPro;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Configs;

using MeldaVik.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DragDropCard : DragDropItem, IPointerEnterHandler, IPointerExitHandler
{
    #region Components Info
    [System.Serializable]
    public class ImageText
    {
        public Image image;
        public TextMeshProUGUI textMesh;

        public void SetActive(bool value)
        {
            image.gameObject.SetActive(value);
        }
    }

    [System.Serializable]
    public class TierComponents
    {
        public ParticleSystem efxHighlight;
    }

    public enum Location
    {
        Hand = 0,
        Deck = 1,
    }
    #endregion

    #region Consts
    /// <summary>
    /// Serves both as the Delta rates passed in Awake and as the per-frame rate for easing the mask
    /// alpha in Update.
    /// </summary>
    const float MASK_RATE = 0.8f;
    const float DELTA_MOD_HOVER_DECK = 0.6f;
    const float DELTA_MOD_HOVER_HAND = 0.7f;
    public const float DELTA_MOD_PRESS_HAND = 0.7f;
    #endregion

    #region Members
    public int CardInHandIndex { get; set; }

    CardUnit _card;
    TierComponents currentTier;
    bool _isDrag;

    // state
    bool selected;
	/// <summary>
	/// maskAlpha is the darkness actually applied, from 0 (white) to 1 (black), and maskAlphaTarget
	/// is where it is heading. prevAlpha holds the target from before the last SetMask call, so
	/// SelectCard can restore it on deselect.
	/// </summary>
	float maskAlpha;
	float maskAlphaTarget;
	float prevAlpha;


    /// <summary>
    /// A single arrow instance shared by every card, created by the first DrawDropArrow call.
    /// </summary>
    static GameObject _arrow = null;
    #endregion

    #region Attributes
    /// <summary>
    /// Shared across all cards. It is set while a hand card is being dragged or placed and cleared
    /// by EndDrop. Hover handlers ignore input while it is non-null.
    /// </summary>
    public static CardUnit CurDragCard;
    public static DragDropCard CurSelectedCard;

    [System.NonSerialized]
    public bool masked;
    #endregion

    #region Markers
    public Location location = Location.Deck;

    #endregion

    #region Properties
    [Header("Properties")]
    public int hoverOffset = 160;
    public float hoverScale = 1.6f;
    public float handScale = 0.4f;
    #endregion

    #region Hardware
    [Header("Card Display")]
    public Material imageMaterial;
    public Image rayReceiver;
    public Image cardBase;
    public Image artwork;
    public CanvasTint canvasTint;
    public Material lockedMaterial;
    public Sprite attackIcon;
    public Sprite healIcon;

    [Header("Card Info")]
    public TextMeshProUGUI title;
    public TextMeshProUGUI desc;
    public ImageText Attack;
    public ImageText Life;
    public ImageText Mana;
    public ImageText Quantity;
    public ImageText Lock;
    public Image skillCost;

    [Header("Rarity")]
    public TierComponents[] tierComponents;
    public ParticleSystem efxAddToDeck;
    public ParticleSystem efxUnlock;
    public ParticleSystem efxBlock;

    [System.NonSerialized]
    public Delta deltaHandler;
    #endregion

    #region Miscellaneous
    /// <summary>
    /// Saves the old target in prevAlpha before changing it. With enable, the card eases to half
    /// darkness; at maskAlpha 0.5, Update tints it mid-grey.
    /// </summary>
    public void SetMask(bool enable)
    {
        prevAlpha = maskAlphaTarget;
        maskAlphaTarget = enable ? 0.5f : 0f;
        masked = enable;
    }
    #endregion

    #region Builtin functions
    void Awake()
    {
        // Awake runs before OnEnable, so deltaHandler already exists when OnEnable resets its
        // targets.
        deltaHandler = gameObject.AddComponent<Delta>();
        deltaHandler.Init(Vector3.zero, Vector3.one * handScale, MASK_RATE, MASK_RATE);
    }

    private void OnEnable()
    {
        selected = false;
        deltaHandler.ResetTargetPos();
        deltaHandler.ResetTargetScale();
    }

    void Update()
    {
        // Recomputed every frame from maskAlphaTarget through Delta.Transition, so mask changes
        // fade in rather than snap.
        maskAlpha = Delta.Transition(maskAlpha, maskAlphaTarget, MASK_RATE);
        canvasTint.color = Color.Lerp(Color.white, Color.black, maskAlpha);
        cardBase.color = Color.Lerp(Color.white, Color.black, maskAlpha);
        artwork.color = Color.Lerp(Color.white, Color.black, maskAlpha);

        if (_card != null)
        {
            // Maps the hand slot to a number key: CardInHandIndex 0 uses key 1, and index 2 uses
            // key 3.
            int keyCode = (int)KeyCode.Alpha1;
            keyCode += CardInHandIndex;

            // Key presses reuse the drag handlers with null event data, which passes the
            // left-button check in OnBeginDrag.
            if (Input.GetKeyDown((KeyCode)keyCode))
                OnBeginDrag(null);
            if (Input.GetKey((KeyCode)keyCode))
            {
                // With Shift held, every frame begins and immediately ends a drag. The card is
                // dropped on whatever cell is under the pointer without waiting for the key to be
                // released.
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    OnBeginDrag(null);
                    OnEndDrag(null);
                }
                OnDrag(null);
            }
            if (Input.GetKeyUp((KeyCode)keyCode))
                OnEndDrag(null);
        }
    }
    #endregion

    #region Functionality
    public void SetCardUnit(CardUnit unit)
    {
        _card = unit;
    }

    public void SetCard(Card card)
    {
        SetTier(card.tier);
        title.Localize(card.Name);
        desc.Localize(card.GetDescription());

        if (card.Type == CardType.Spell)
            cardBase.sprite = card.tier.spellCardFrame;
        else
            cardBase.sprite = card.tier.unitCardFrame;
        artwork.sprite = card.HandTexture;
        artwork.transform.localPosition = card.Offset.CardPos;
        artwork.transform.localScale = Vector3.one * card.Offset.CardScale;

        // Mana pips sit under the skillCost template's parent. Clones are added only when there
        // are too few children; then every child is hidden and the first manaCost are shown. For
        // example, cost 3 with one existing child creates two clones and shows children 0 to 2,
        // and a later cost-1 card reuses them and shows only child 0. With no action or zero cost,
        // the pips stay hidden.
        Transform cardCost = skillCost.transform.parent;
        cardCost.gameObject.SetActive(false);
        int attack = 0;
        if (card.skills.Action != null)
        {
            attack = card.skills.Action.damage;
            if (card.skills.Action.manaCost > 0)
            {
                cardCost.gameObject.SetActive(true);
                int missing = card.skills.Action.manaCost - cardCost.childCount;
                for (int i = 0; i < missing; i++)
                    Instantiate(skillCost, cardCost);

                foreach (Transform child in cardCost)
                    child.gameObject.SetActive(false);

                for (int i = 0; i < card.skills.Action.manaCost; i++)
                    cardCost.GetChild(i).gameObject.SetActive(true);
            }
        }

        // Only the magnitude is shown and the sign picks the icon: damage -2 shows "2" with the
        // heal icon, and 0 hides the field.
        Attack.textMesh.text = Mathf.Abs(attack).ToString();
        Mana.textMesh.text = card.ManaCost.ToString();
        Life.textMesh.text = card.Hp.ToString();

        Attack.SetActive(attack != 0);
        Life.SetActive(card.Hp > 0);
        if (attack > 0)
            Attack.image.sprite = this.attackIcon;
        else
            Attack.image.sprite = this.healIcon;
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        if (eventData != null && eventData.button != PointerEventData.InputButton.Left) // Only left
            return;

        // Dragging starts only for a hand card, on the local player's turn, whose unit can still
        // move. Any other selected card is deselected first, so the statics then point at this
        // one.
        if (location == Location.Hand
            && GameManager.MyTurn
            && _card.CanMove)
        {
            DeselectCurrentCard();
            BoardManager.DeselectUnit(BoardManager.CurUnit);

            GameManager.ShowManaCost(_card.Card.ManaCost);
            BoardManager.Instance.ShowPlaceArea(_card.Card);

            TutorialManager.OnSelectCard(true);

            // Drops the hover pose so the card returns to its slot before placement begins.
            Exit();
            _isDrag = true;
            CurDragCard = _card;
            CurSelectedCard = this;
            if (Cell.CurCellMouseIn)
                Cell.CurCellMouseIn.ShowUnitRadii();

            GameManager.ChangeState(GameState.PlaceCard);
        }
    }

    public override void OnDrag(PointerEventData eventData)
    {
    }

    public override void OnDrop(PointerEventData eventData)
    {
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        if (_isDrag)
        {
            _isDrag = false;
            // GameManager decides the placement using the cell under the pointer, which may be
            // null. CurDragCard stays set until EndDrop runs.
            GameManager.DropCard(_card, Cell.CurCellMouseIn);
        }
    }

    /// <summary>
    /// Clears the drag flag and the shared CurDragCard; both DropCard and deselection end up here.
    /// </summary>
    public void EndDrop()
    {
        _isDrag = false;
        CurDragCard = null;
    }

    public void DropCard()
    {
        EndDrop();
    }

    #region Shake it

    public void OnPointerExit(PointerEventData eventData)
    {
        // A selected card has rayReceiver disabled, so exit events are ignored while it sits at
        // the display anchor.
        if (!rayReceiver.enabled)
            return;

        currentTier.efxHighlight.gameObject.SetActive(false);
        if (location == Location.Deck)
        {
            deltaHandler.ResetTargetScale(DELTA_MOD_HOVER_DECK);
            return;
        }

        if (_card == null)
            return;

        // While any card is being dragged, hand cards keep their current pose.
        if (CurDragCard != null)
            return;

        Exit();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (location == Location.Deck)
        {
            currentTier.efxHighlight.gameObject.SetActive(true);
            deltaHandler.SetTargetScale(deltaHandler.startScale * 1.05f, DELTA_MOD_HOVER_DECK);
            return;
        }

        if (_card == null)
            return;

        if (CurDragCard != null)
            return;

        // Raises the card by hoverOffset and enlarges it by hoverScale (1.6 times its start scale
        // by default). It then moves last among its siblings so it draws on top; Exit restores the
        // sibling index from CardInHandIndex.
        if (!_isDrag)
        {
            deltaHandler.targetPos.y = hoverOffset;
            deltaHandler.posDeltaMod = DELTA_MOD_HOVER_HAND;
            deltaHandler.SetTargetScale(deltaHandler.startScale * hoverScale, DELTA_MOD_HOVER_HAND);
            transform.SetSiblingIndex(transform.parent.transform.childCount - 1);

            if (_card.CanMove)
                SetCardEffects(true);
        }
    }

    #endregion

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left) // Only left
            return;

        // A click that ends a drag does not also toggle selection.
        if (_isDrag)
            return;

        if (location == Location.Hand)
        {
            SelectCard(!selected);
        }
    }

    public void SelectCard(bool select)
    {
        // Keeps only one card selected: the previous one is deselected first and runs its own
        // deselect branch before this card takes over.
        if (CurSelectedCard != this && CurSelectedCard != null)
            CurSelectedCard.SelectCard(false);

        selected = select;

        TutorialManager.OnSelectCard(select);

        if (selected)
        {
            transform.SetParent(GameManager.GameUI.cardUnitDisplayAnchor);
            deltaHandler.SetTargetPos(GameManager.GameUI.cardUnitDisplayOffset, DELTA_MOD_HOVER_HAND);
            deltaHandler.SetTargetScale(Vector3.one * GameManager.GameUI.cardUnitDisplaySize, DELTA_MOD_HOVER_HAND);
        }
        else
        {
            transform.SetParent(GameManager.GameUI.handAnchor);
            CardManager.Reposition();
            deltaHandler.ResetTargetScale(DELTA_MOD_HOVER_HAND);
        }

        if (selected)
        {
            CurSelectedCard = this;
            SetCardEffects(false);
            SetMask(false);

            BoardManager.DeselectUnit(BoardManager.CurUnit);
            // Only a movable unit enters PlaceCard with CurDragCard set; otherwise the card is
            // just shown enlarged.
            if (_card.CanMove)
            {
                GameManager.ShowManaCost(_card.Card.ManaCost);
                BoardManager.Instance.ShowPlaceArea(_card.Card);

                CurDragCard = _card;
                GameManager.ChangeState(GameState.PlaceCard);
            }
            // Disabling rayReceiver stops pointer exit from shrinking the enlarged card.
            rayReceiver.enabled = false;
        }
        else
        {
            // Restores the mask target that SetMask(false) saved on selection, so a card masked at
            // 0.5 returns to 0.5.
            maskAlphaTarget = prevAlpha;
            CurSelectedCard = null;
            BoardManager.Instance.HideAllExceptOperable();
            GameManager.HideManaCost();
            EndDrop();
            GameManager.ChangeState(GameState.Wait);
            rayReceiver.enabled = true;
        }
    }

    public static void DeselectCurrentCard()
    {
        if (CurSelectedCard != null)
            CurSelectedCard.SelectCard(false);
    }

    public void Exit()
    {
        SetCardEffects(false);
        deltaHandler.targetPos.y = 0;
        deltaHandler.posDeltaMod = DELTA_MOD_HOVER_HAND;
        deltaHandler.ResetTargetScale(DELTA_MOD_HOVER_HAND);
        transform.SetSiblingIndex(CardInHandIndex);
    }

    public void DrawDropArrow(Vector3 origin)
    {
        // The arrow is loaded once through AssetManager and reused. Each call stretches it from
        // origin to the pointer's world-space point.
        if (_arrow == null)
            _arrow = AssetManager.Instance.GetInstance(StaticStrings.UIPrefab + StaticStrings.GetFilePath(FilePath.UI_Arrow));

        Vector3 moved = CameraHelper.GetPointerPositionInWorldSpace(Camera.main, "Scene").point;
        UIArrow uiArrow = _arrow.GetComponent<UIArrow>();
        uiArrow.SetPosition(origin, moved);
    }

    public static void HideDrawArrow()
    {
        // Does nothing until a first DrawDropArrow call has created the arrow.
        if (_arrow != null)
        {
            UIArrow uiArrow = _arrow.GetComponent<UIArrow>();
            uiArrow.Hide();
        }
    }
    
    public void SetCardEffects(bool enable)
    {
        currentTier.efxHighlight.gameObject.SetActive(enable);
    }

    public void SetQuantity(uint value)
    {
        Quantity.textMesh.text = value.ToString();
    }

    public void SetTier(CardTier tier)
    {
        if (currentTier == null)
            currentTier = tierComponents[0];

        // Tier level counts from 1, so level 1 selects tierComponents[0]. Level must therefore lie
        // between 1 and the array length.
        currentTier = tierComponents[tier.level - 1];
    }
    #endregion
}
