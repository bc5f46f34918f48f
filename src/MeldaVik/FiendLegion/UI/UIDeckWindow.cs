/*
 * Runs a deck-building window. It shows one page of the player's collection as pooled card models
 * filtered by tier, and a scrolling list of slots for the deck being edited, which can be a player
 * deck or one of two window-local decks sent off for gamble or disenchant. _cardsCount holds how
 * many copies of each card are still free: CountCards rebuilds it from the collection, the
 * Subtract methods take out copies already placed in decks, and AddCardToDeck and
 * RemoveCardFromDeck move single copies between it and targetDeck. Init must run before OnOpen
 * because it builds the model pool, tier filters and side panel order. Saves, deck creation,
 * gamble and disenchant are sent as network messages, and their replies are handled by
 * OnSaveDeckReturn and OnGambleReturn, which OnOpen registers and OnClose removes.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using MeldaVik.MessagingSystem;
using System;
using TMPro;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Entity;
using MeldaVik.AssetManagement;
using System.Linq;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Items;
using MeldaVik.UI;
using MeldaVik.Effects;
using MeldaVik.Utility;

namespace MeldaVik.FiendLegion.UI
{
    /// <summary>
    /// Holds all editing state for the window. targetDeck, _availableCardSlot and the pooled models
    /// must stay in step, so card moves should go through AddCardToDeck and RemoveCardFromDeck
    /// rather than editing the deck directly.
    /// </summary>
    public class UIDeckWindow : UIWindow
    {
        /// <summary>
        /// Child path under each deck slot to its quantity label. LoadCardsInDeck, SetupCardSlot,
        /// RemoveCardFromDeck and the ShowFx timer all look the label up through this path.
        /// </summary>
        [Tooltip("Card count of each slot")]
        public string DeckCardNumberPath = string.Empty;
        /// <summary>
        /// Name of the child under a card slot that SetupCardSlot hides every time a slot is
        /// created or reused.
        /// </summary>
        public string RemoveCardFxPath = "TabRemoveFX";
        /// <summary>
        /// New card slots, and deck slots created from a server reply, are placed this far to the
        /// right of their targetPos, so they start away from their resting row.
        /// </summary>
        private const int DECK_SLOT_CREATION_OFFSET_X = 200;

        /// <summary>
        /// Delta mod used for the zoomed card and the description panel in ShowDetails and
        /// HideDetails, and for the hover card's scale-up.
        /// </summary>
        private const float DELTA_MOD_CARD_ZOOM = 0.7f;
        private const float DELTA_MOD_CARD_HOVER = 0.7f;

        /// <summary>
        /// Floor for the gamble stake when it is lowered. OnOpen raises the stake from zero by this
        /// amount, so with 60 shards the stake starts at 60 and with 500 shards it starts at 100.
        /// </summary>
        private const int MIN_GAMBLE = 100;

        /// <summary>
        /// Keeps the pending hide timer so that ShowWarning can cancel it when the warning fires
        /// again.
        /// </summary>
        Timer DeckWarningTimer;

        /// <summary>
        /// Inspector-configured description of one sliding side panel. The panel, its canvas group
        /// for raycast blocking, a hidden template slot, a save or submit button, a row filter and
        /// two events.
        /// </summary>
        [System.Serializable]
        public class SidePanel
        {
            public RectTransform panel;
            public CanvasGroup canvasGroup;
            public GameObject defaultSlot;
            public Button button;
            /// <summary>
            /// CycleSidePanel only stops on panels whose row is 0. Any other value is stepped over.
            /// </summary>
            public byte row;

            /// <summary>
            /// Invoked by CycleSidePanel when this panel becomes the target.
            /// </summary>
            public UnityEngine.Events.UnityEvent openMethod;
            /// <summary>
            /// Invoked by RemoveCardFromDeck when the last card leaves targetDeck while this panel
            /// is the target.
            /// </summary>
            public UnityEngine.Events.UnityEvent emptyMethod;
        };

        /// <summary>
        /// Pairs a slot's list position and card ID with the controller on its GameObject. It is
        /// used both for card slots in the deck list and for the deck entries themselves.
        /// </summary>
        [System.Serializable]
        public class Slot
        {
            public Slot(int index, int cardID, CardInDeckController controller)
            {
                Index = index;
                CardID = cardID;
                Object = controller;
            }

            /// <summary>
            /// Set from the list count when the slot is created. It is not changed when
            /// AddCardToDeck inserts a slot ahead of it or when slots are removed.
            /// </summary>
            public int Index;
            /// <summary>
            /// Card ID that GetSlotFromID matches on. Deck-list slots use -1, and ClearSlots writes
            /// -1 before dropping a slot.
            /// </summary>
            public int CardID;
            public CardInDeckController Object;
            /// <summary>
            /// Vertical spacing of every card slot list. Init reads it from cardPanel's template
            /// slot before any slot is laid out.
            /// </summary>
            public static int Height = 0;
        }

        /// <summary>
        /// One entry per card tier, kept in cardTiers order. quantity is the number of unlocked
        /// cards in that tier when SetupFilters ran, and ShowCards uses it for the page count.
        /// </summary>
        private class CardFilter 
        {
            public UIDeckTab tab; //have tab count check Deck number
            public ushort quantity;
        }

        /// <summary>
        /// Static, so it is shared by every instance of the window. It holds exactly _cardsPerPage
        /// models built by LoadCardModels. A model's list index is its position on the page and
        /// equals its CardInDeckController.Index, which AddCardToDeck relies on to find it again.
        /// </summary>
        private static List<GameObject> _cardModelPool = new List<GameObject>();
        private List<CardFilter> cardFilters = new List<CardFilter>();
        /// <summary>
        /// Init fills this in craft, deck, card, disenchant order, and CycleSidePanel steps through
        /// that order by direction.
        /// </summary>
        private List<SidePanel> sidePanels = new List<SidePanel>();
        public SidePanel deckPanel;
        public SidePanel cardPanel;
        public SidePanel craftPanel;
        public SidePanel disenchantPanel;
        /// <summary>
        /// Panel currently in view. ModifiedDeck enables its button, OnEmptyDeck disables it, and
        /// RemoveCardFromDeck fires its emptyMethod.
        /// </summary>
        private SidePanel targetPanel;
        public List<CardTier> cardTiers = new List<CardTier>();

        public UIDeckTab deckTab;

		public RectTransform LeftPanel;

        [Tooltip("The cards are placed within this transform.")]
		public Transform CardCollection;

        [Tooltip("Warning when the cards are not enough")]
        public GameObject DeckWarning;
        [Tooltip("Total cards in deck")]
        public TextMeshProUGUI CardNumInDeck;
        public TextMeshProUGUI PageNumber;
        public TextMeshProUGUI gambleCurrencyDisplay;
        public TextMeshProUGUI disenchantShards;

        public GameObject cardPrefab;

        public Effect AddToDeckFx;

        public CustomScroll CardDeckView;
        public CustomScroll DeckDeckView;
        public CustomScroll CraftDeckView;
        public CustomScroll disenchantDeckView;

        /// <summary>
        /// Container whose Delta target decides which side panel is shown. OnOpen snaps it back to
        /// startPos, and ShowDeckList targets the origin.
        /// </summary>
        public Delta sidePanelTarget;
        /// <summary>
        /// Template slot of the active panel. Card slots are cloned from it and stacked below its
        /// local position in steps of Slot.Height.
        /// </summary>
        private GameObject refSlot;
        /// <summary>
        /// One slot per entry of _decks, in the same order. It is built once on the first open and
        /// extended when the server confirms a new deck.
        /// </summary>
        private List<UIDeckWindow.Slot> _availableDeckSlot = new List<UIDeckWindow.Slot>();
        /// <summary>
        /// Slots shown for targetDeck, in display order, ascending by GetUniqueCost. The position
        /// of a slot in this list decides its row.
        /// </summary>
        private List<UIDeckWindow.Slot> _availableCardSlot = new List<UIDeckWindow.Slot>();
        private CardInDeckController _curDeckSlot = null;
        /// <summary>
        /// Pool index of the card shown in the detail view, or -1 when none is shown. ShowDetails
        /// refuses to open a second one while this is set.
        /// </summary>
        private int _curDetailed = -1;
        /// <summary>
        /// Index into _decks of the deck being edited. -1 means the deck list is showing, or that a
        /// craft or disenchant deck is active.
        /// </summary>
        private int _curDeckIndex = -1;
        /// <summary>
        /// Deck whose slots are currently loaded. EnterCardDeck skips clearing and reloading when
        /// it is re-entering this same deck.
        /// </summary>
        private int _prevDeckIndex = -1;
        /// <summary>
        /// Scroll view that receives card slots. It stays null until the first Enter method runs,
        /// which is why UpdateScrollView checks it.
        /// </summary>
        private CustomScroll currentView;
        private bool _warningOpened = false;
        /// <summary>
        /// Mask state the zoomed card had before ShowDetails unmasked it. HideDetails restores it.
        /// </summary>
        private bool _reMask = false;
        private uint maxSlotCount;

        /// <summary>
        /// One-based page of the collection grid. ShowTab resets it, and NextPage or PreviousPage
        /// step it.
        /// </summary>
        private int _curPageNo = 1;
        /// <summary>
        /// Replaced in Init by a value chosen from the screen aspect ratio before the pool is
        /// built.
        /// </summary>
        private int _cardsPerPage = 8; 
        private byte pageAmount;
        /// <summary>
        /// Zero-based tier index. It matches tier level minus one and is the index used into
        /// cardFilters.
        /// </summary>
        private int curTier;
        /// <summary>
        /// Running shard total shown for the disenchant deck. Each card added or removed changes it
        /// by ManaCost plus tier level cubed.
        /// </summary>
        private int disenchantShardsValue = 0;

        public Button DeckSaveBtn;
        public GameObject PrevPageBtn;
        public GameObject NextPageBtn;
        public TMP_InputField DeckName;
        public GameObject doneSlider;

        public bool cyclicalSidePanel;

        /// <summary>
        /// Deck being edited. For a player deck it is the result of PlayerManager.GetCopiedDeck on
        /// the _decks entry, and OnSaveDeckReturn writes it back the same way. For the special
        /// decks it is craftDeck or disenchantDeck itself.
        /// </summary>
        private Deck targetDeck;
        /// <summary>
        /// Player's card list, taken on open and again after a gamble or disenchant reply.
        /// </summary>
        private List<PlayerCards> collection = new List<PlayerCards>();
        /// <summary>
        /// Copies of each card still free to add. Every card from CardManager.GetAllCards gets a
        /// key, so the lookups and subtractions elsewhere find an entry for those cards.
        /// </summary>
        private Dictionary<Card, uint> _cardsCount = new Dictionary<Card, uint>();
        /// <summary>
        /// Taken from MainPlayerEntity.Decks only while the list is empty, so it is read on the
        /// first open.
        /// </summary>
        private List<Deck> _decks = new List<Deck>();
        /// <summary>
        /// Window-local decks for crafting and disenchanting. OnClose empties both and marks them
        /// saved, and each Enter method raises its capacity to int.MaxValue.
        /// </summary>
        private Deck craftDeck = new Deck();
        private Deck disenchantDeck = new Deck();

        /// <summary>
        /// Single preview card under LeftPanel, reused for every slot hover.
        /// </summary>
        private GameObject _hoverCard;
        /// <summary>
        /// Last value passed to MaskAllCards. SetUpCard masks newly paged-in models while it is
        /// true, so paging during the deck list keeps the grid masked.
        /// </summary>
        private bool _allMasked;
        /// <summary>
        /// Shards staked on a gamble. UpdateGambleCurrency keeps it at or above MIN_GAMBLE when
        /// lowering and at or below the player's Shards when raising.
        /// </summary>
        private int gambleCurrency = 0;
        /// <summary>
        /// Hold-to-repeat state for the stake buttons. rate is the step per frame and 0 means no
        /// button is held, delay is the press time, and baseValue is the step given at the press.
        /// </summary>
        private float rate = 0;
        private float delay;
        private float baseValue;
        /// <summary>
        /// Each repeating frame multiplies the step by this, and repeat starts only after delayMax
        /// seconds of holding.
        /// </summary>
        private readonly float rateInc = 1.01f;
        private readonly float delayMax = 0.2f;

        [Header("Properties")]
        public float cardScale = 0.4f;
        /// <summary>
        /// Spacing between pooled models in the two-row grid laid out by SetModelPosition.
        /// </summary>
        public Vector2 cardSeperation = new Vector2(384, 472);
		/// <summary>
		/// Uniform scale target for a card in the detail view.
		/// </summary>
		public float cardScaleZoom = 360f;
        public Vector2 cardInfoOffset = new Vector2(-640, 0);
        public float cardInfoScale = 1.5f;
        public float hoverCardScale = 0.6f;
        public float hoverCardScaleInc = 0.1f;
        public Vector2 hoverCardOffset = new Vector2(808, 0);
        public Vector2 hoverCardShift = new Vector2(32, 0);

        void UpdatePageAmount()
        {
            // Renders for example "2 / 3". pageAmount is the value from the last ShowCards call.
            PageNumber.text = _curPageNo.ToString() + " / " + pageAmount;
        }

        /// <summary>
        /// Builds everything that persists across opens. The order matters: Slot.Height is set
        /// before any slot is placed, _cardsPerPage is chosen before LoadCardModels sizes the pool,
        /// and SetupFilters creates one tab per entry of cardTiers.
        /// </summary>
        public override void Init()
        {
            base.Init();

            // Static back-reference, so every CardInDeckController reports to this window.
            CardInDeckController.deckWindow = this;

            Slot.Height = (int)cardPanel.defaultSlot.GetComponent<RectTransform>().sizeDelta.y;

            sidePanels.Add(craftPanel);
            sidePanels.Add(deckPanel);
            sidePanels.Add(cardPanel);
            sidePanels.Add(disenchantPanel);
            craftDeck.Name = "Craft Deck";
            disenchantDeck.Name = "Disenchant Deck";

            // Template slots are hidden so they never show as real entries. SetupCardSlot and
            // SetupDeckSlot clone them.
            foreach (SidePanel panel in sidePanels)
                panel.defaultSlot.SetActive(false);

            targetPanel = deckPanel;
            targetPanel.canvasGroup.blocksRaycasts = true;

            // Screen ratio truncated to two decimals. For example 1920x1080 gives 1.77, so 12
            // cards; 1280x800 gives 1.6, so 10; 2560x1080 gives 2.37, so 14. All choices are even
            // because SetModelPosition splits the page into two equal rows.
            float aspectRatio = Mathf.Floor((float)Screen.width / Screen.height * 100f) / 100f;
            _cardsPerPage = 6;
            if (aspectRatio >= 1.333f)
            {
                _cardsPerPage = 8;
                if (aspectRatio >= 1.55f)
                {
                    _cardsPerPage = 10;
                    if (aspectRatio >= 1.75f)
                    {
                        _cardsPerPage = 12;
                        if (aspectRatio >= 1.98f)
                        {
                            _cardsPerPage = 14;
                        }
                    }
                }
            }

            DeckWarning.SetActive(false);

            LoadCardModels();

            // Add filters to Taskbar.
            SetupFilters();

            // Done and ShowDeckList fetch doneSlider's Delta through GetComponent, so they depend
            // on it being added here.
            Delta d = CardCollection.gameObject.AddComponent<Delta>();
            d.InitDefault(0.8f, 0.8f);

            d = doneSlider.AddComponent<Delta>();
            d.InitDefault(0.7f, 0.8f);
        }

        /// <summary>
        /// Refreshes the collection, lays out the current tier page, and restores either the deck
        /// list or the deck that was open when the window last closed.
        /// </summary>
        public override void OnOpen()
        {
            base.OnOpen();
            AddHandlers();
            //player cards
            collection.Clear();
            collection = new List<PlayerCards>(PlayerManager.Instance.GetCards());
            // Zeroes every count first, so ShowTab below lays out the page with zero counts.
            // CountCards then fills the real counts and unmasks models that have copies.
            foreach (Card card in CardManager.Instance.GetAllCards())
            {
                _cardsCount[card] = 0;
            }

            // Load decks if not loaded.
            if (_decks.Count == 0)
                _decks = PlayerManager.MainPlayerEntity.Decks;
            ShowTab(curTier);

            CountCards(collection);
            // The disenchant deck was emptied on close, so its shard total starts again from zero.
            disenchantShardsValue = 0;
            disenchantShards.text = "+" + disenchantShardsValue;

            // Stake restarts at zero and is then raised by MIN_GAMBLE, which is capped at the
            // player's shards.
            gambleCurrency = 0;
            UpdateGambleCurrency(MIN_GAMBLE);

            // Deck slots are built only on the first open. Later decks are appended by
            // OnSaveDeckReturn.
            if (_availableDeckSlot.Count == 0)
            {
                for (byte i = 0; i < _decks.Count; ++i)
                {
                    _availableDeckSlot.Add(SetupDeckSlot(i));
                }
            }

            if (_curDeckIndex == -1)
            {
                ShowDeckList();
                _prevDeckIndex = -1;
            }
            else
            {
                // OnClose cleared the card slots, so the previous-deck marker is reset to force
                // EnterCardDeck to clear and reload them.
                _prevDeckIndex = -1;
                EnterCardDeck(_curDeckSlot, _curDeckIndex);
            }

            foreach(var panel in sidePanels)
                panel.canvasGroup.blocksRaycasts = true;

            sidePanelTarget.transform.localPosition = sidePanelTarget.startPos;
        }

        /// <summary>
        /// Removes the handlers and hides all pooled models and card slots. _curDeckIndex and
        /// _curDeckSlot are kept so the next OnOpen can return to the same deck, while both special
        /// decks are emptied and marked saved.
        /// </summary>
        public override void OnClose()
        {
            base.OnClose();

            RemoveHandlers();

            for (int i = 0; i < _cardModelPool.Count; ++i)
            {
                _cardModelPool[i].SetActive(false);
            }

            ClearSlots(_availableCardSlot);
            craftDeck.Clear();
            disenchantDeck.Clear();
            craftDeck.Saved = true;
            disenchantDeck.Saved = true;
        }

        /// <summary>
        /// Deactivating a slot makes it reusable, because SetupCardSlot picks inactive children
        /// whose names contain "slot". Both scroll views are resized afterwards to match the
        /// now-empty list.
        /// </summary>
        private void ClearSlots(List<UIDeckWindow.Slot> slots)
        {
            for (int i = 0; i < slots.Count; ++i)
            {
                slots[i].CardID = -1;
                slots[i].Object.gameObject.SetActive(false);
            }
            slots.Clear();

            UpdateScrollView();
            UpdateDeckScrollView();
        }

        /// <summary>
        /// Empties the deck and its slots, then writes each pooled model's quantity and label from
        /// _cardsCount as it currently stands. Copies that were in the deck are not returned to the
        /// counts here, so callers recount afterwards.
        /// </summary>
        public void ClearDeck(Deck deck)
        {
            ClearSlots(_availableCardSlot);
            deck.Clear();
            UpdateDeckSizeDisplay();
            ModifiedDeck();
            foreach(var card in _cardModelPool)
            {
                var count = _cardsCount[card.GetComponent<CardInDeckController>().Card];
                card.GetComponent<CardInDeckController>().Quantity = count;
                var txt = card.GetComponent<DragDropCard>().Quantity.textMesh;
                txt.text = count.ToString();

                if (count != 0)
                    MaskCard(card, false);
            }
        }

        /// <summary>
        /// Destroys the shared pool through AssetManager. Because the list is static, this affects
        /// every instance.
        /// </summary>
        public override void CleanUp()
        {
            foreach(var card in _cardModelPool)
            {
                AssetManager.Instance.DestroyInstance(card);
            }
            _cardModelPool.Clear();
        }

        public override bool CanClose()
        {
            return base.CanClose();
        }

        /// <summary>
        /// DeckInfo type 1 asks the server for a new deck. The reply comes back through
        /// OnSaveDeckReturn's Type 1 branch, which adds the deck and its slot.
        /// </summary>
        public void CreateDeck()
        {
            NetworkManager.SendNetWorkMessage(new DeckInfo(1, null, 0, string.Empty), NetworkMessageType.Deck);
        }

        public void SetDeckName()
        {
            // Empty input and an unchanged name are ignored, so only a real rename marks the deck
            // modified.
            if (DeckName.text != string.Empty && targetDeck.Name != DeckName.text)
            {
                targetDeck.Name = DeckName.text;
                ModifiedDeck();
            }
        }

        /// <summary>
        /// Removes copies already in targetDeck from the free counts, then pushes every count to
        /// the pooled models. For example, owning 3 copies with 2 in the deck leaves 1 shown.
        /// </summary>
        private void SubtractCollectionFromTargetDeck()
        {
            foreach (var pc in targetDeck.Cards)
            {
                _cardsCount[targetDeck.CardMap[pc]] -= pc.Quantity;
            }

            foreach(var model in _cardModelPool)
            {
                var count = _cardsCount[model.GetComponent<CardInDeckController>().Card];
                model.GetComponent<CardInDeckController>().UpdateQuantity(count);
            }
        }

        /// <summary>
        /// Copies committed to the craft or disenchant deck are also taken out, so the same copy
        /// cannot be placed in a second destination.
        /// </summary>
        public void SubtractCollectionFromSpecialDecks()
        {
            foreach(var pc in disenchantDeck.Cards)
            {
                _cardsCount[pc.Config] -= pc.Quantity;
            }

            foreach(var pc in craftDeck.Cards)
            {
                _cardsCount[pc.Config] -= pc.Quantity;
            }

            foreach (var model in _cardModelPool)
            {
                var count = _cardsCount[model.GetComponent<CardInDeckController>().Card];
                model.GetComponent<CardInDeckController>().UpdateQuantity(count);
            }
        }

        /// <summary>
        /// Decks draw on the same collection, so for each card only the largest quantity held by
        /// any single deck is subtracted, not the sum. For example, with 4 owned, deck A holding 2
        /// and deck B holding 3, 4 - 3 = 1 copy stays free for crafting or disenchanting.
        /// </summary>
        public void SubtractCollectionFromDecks()
        {
            var deckQuantities = new Dictionary<Card, HashSet<ushort>>();

            foreach (var deck in _decks)
            {
                foreach (var pc in deck.Cards)
                {
                    if (!deckQuantities.ContainsKey(pc.Config))
                        deckQuantities.Add(pc.Config, new HashSet<ushort>());

                    deckQuantities[pc.Config].Add(pc.Quantity);
                }
            }

            foreach (var kvp in deckQuantities)
            {
                _cardsCount[kvp.Key] -= kvp.Value.Max();
            }

            foreach(var model in _cardModelPool)
            {
                var count = _cardsCount[model.GetComponent<CardInDeckController>().Card];
                model.GetComponent<CardInDeckController>().UpdateQuantity(count);
            }
        }

        /// <summary>
        /// Opens a player deck for editing. It relies on counts already rebuilt by the caller,
        /// normally through ShowDeckList or OnOpen, and then subtracts this deck and the special
        /// decks. Slots are only rebuilt when a different deck was loaded last. DiscardChanges
        /// resets _prevDeckIndex after unsaved edits so the stored deck is reloaded.
        /// </summary>
        public void EnterCardDeck(CardInDeckController deck, int deckIndex)
        {
            //Show card panel
            currentView = CardDeckView;
            targetPanel = cardPanel;
            targetPanel.canvasGroup.blocksRaycasts = true;

            bool mustLoad = false;

            if(_prevDeckIndex != deckIndex)
            {
                ClearSlots(_availableCardSlot);
                mustLoad = true;
            }

            _curDeckIndex = deckIndex;
            _prevDeckIndex = deckIndex;
            _curDeckSlot = deck;
            refSlot = cardPanel.defaultSlot;
            targetDeck = PlayerManager.GetCopiedDeck(_decks[deckIndex]);
            DeckName.text = targetDeck.Name;

            if (mustLoad)
            LoadCardsInDeck();

            SubtractCollectionFromTargetDeck();
            SubtractCollectionFromSpecialDecks();
            // Unmasks every model except those with no free copies.
            MaskAllCards(false);
            DeckSaveBtn.interactable = targetDeck.Saved ? false : true;

            // Targets the side panel container one panel height up, which brings the card panel
            // into view.
            sidePanelTarget.SetTargetPos(new Vector3(0.0f, sidePanelTarget.GetComponent<RectTransform>().rect.height), -1);
        }

        /// <summary>
        /// Always starts from a clean slot list and a fresh full count. Copies used by any player
        /// deck and by both special decks are then removed, so only spare copies can be crafted.
        /// The raised capacity means AddCardToDeck's capacity check does not limit this deck in
        /// practice.
        /// </summary>
        public void EnterCraftDeck()
        {
            currentView = CraftDeckView;
            ClearSlots(_availableCardSlot);
            _curDeckIndex = -1;
            _prevDeckIndex = -1;
            _curDeckSlot = null;
            refSlot = craftPanel.defaultSlot;
            targetDeck = craftDeck;
            craftDeck.Capacity = int.MaxValue;
            craftPanel.button.interactable = craftDeck.Saved ? false : true;

            CountCards(collection);
            LoadCardsInDeck();
            SubtractCollectionFromDecks();
            SubtractCollectionFromSpecialDecks();
            MaskAllCards(false);
        }

        /// <summary>
        /// Same preparation as EnterCraftDeck, aimed at the disenchant deck and panel.
        /// LoadCardsInDeck runs after the subtraction here, which does not change the result
        /// because it does not read the counts.
        /// </summary>
        public void EnterDisenchantDeck()
        {
            currentView = disenchantDeckView;
            ClearSlots(_availableCardSlot);
            _curDeckIndex = -1;
            _prevDeckIndex = -1;
            _curDeckSlot = null;
            refSlot = disenchantPanel.defaultSlot;
            targetDeck = disenchantDeck;
            disenchantDeck.Capacity = int.MaxValue;
            disenchantPanel.button.interactable = disenchantDeck.Saved ? false : true;

            CountCards(collection);
            SubtractCollectionFromDecks();
            SubtractCollectionFromSpecialDecks();
            LoadCardsInDeck();
            MaskAllCards(false);
        }

        /// <summary>
        /// Steps targetPanel through sidePanels by direction until a row-0 panel is reached. When
        /// cyclicalSidePanel is off, the index is clamped to the ends. When it is on, stepping past
        /// an end wraps around and first places the container two widths off on that side. For
        /// example, with four panels, index 3 plus 1 becomes 0.
        /// </summary>
        public void CycleSidePanel(int direction)
        {
            int prev = sidePanels.IndexOf(targetPanel);
            int index = prev;
            do
            {
                index += direction;

                //Cap at 0.
                if (!cyclicalSidePanel)
                {
                    index = Mathf.Max(index, 0);
                    index = Mathf.Min(index, sidePanels.Count - 1);
                }

                if (index < 0)
                {
                    index = sidePanels.Count - 1;
                    sidePanelTarget.transform.localPosition = new Vector3(-sidePanelTarget.GetComponent<RectTransform>().rect.width * 2.0f, 0, 0);
                }
                else if (index > sidePanels.Count - 1)
                {
                    index = 0;
                    sidePanelTarget.transform.localPosition = new Vector3(sidePanelTarget.GetComponent<RectTransform>().rect.width * 2.0f, 0, 0);
                }
            }
            while (sidePanels[index].row != 0);

            // Only the panel in view takes raycasts. Its openMethod runs before the container is
            // targeted at the negated panel position, which centres that panel.
            targetPanel.canvasGroup.blocksRaycasts = false;
            targetPanel = sidePanels[index];
            targetPanel.openMethod.Invoke();
            sidePanelTarget.SetTargetPos( -(targetPanel.panel.localPosition), -1);
            targetPanel.canvasGroup.blocksRaycasts = true;
        }

        /// <summary>
        /// Builds one model per page position, plus the hover preview. The preview's ray receiver
        /// is disabled so it does not take pointer input from the slots beneath it.
        /// </summary>
        void LoadCardModels()
        {
            for (int i = 0; i < _cardsPerPage; i++)
            {
                AddCardModel(i);
            }

            _hoverCard = Instantiate(cardPrefab);
            _hoverCard.name = "card_hover";
            _hoverCard.GetComponent<DragDropCard>().rayReceiver.enabled = false;
            _hoverCard.transform.SetParent(LeftPanel);
            _hoverCard.transform.localScale = Vector3.one * hoverCardScale;
            _hoverCard.SetActive(false);
        }

        /// <summary>
        /// Lays models out in two centred rows of halfCards each. For example, with 8 per page and
        /// a spacing of 384x472, index 5 goes to row 1, column 1, at x = -(3*384)/2 + 384 = -192
        /// and y = 0.5*472 - 472 = -236.
        /// </summary>
        void SetModelPosition(int index, GameObject go)
        {
            const byte rows = 2;
            byte row = 0;
            int halfCards = _cardsPerPage / rows;
            if (index>= halfCards)
            {
                row = 1;
                index -= halfCards;
            }
            Vector3 position = new Vector3(-(((halfCards) - 1) * cardSeperation.x) / 2 + (index * cardSeperation.x), (((rows) - 1) / 2.0f * cardSeperation.y) - (row * cardSeperation.y), 0);
            go.SetLocalPosition(position);
        }

        /// <summary>
        /// Creates a pooled model named by its index, parented under CardCollection at cardScale,
        /// and marks its controller as Pool type with that index.
        /// </summary>
        void AddCardModel(int index)
        {
            GameObject cardModel = Instantiate(cardPrefab);

            cardModel.name = "card_" + index.ToString("D2");
            cardModel.transform.localScale *= 1.18f;
            SetModelPosition(index, cardModel);

            cardModel.SetActive(false);
            cardModel.transform.SetParent(CardCollection);
            cardModel.transform.localScale = Vector3.one * cardScale;
            if (cardModel.GetComponent<CardInDeckController>() == null)
                cardModel.AddComponent<CardInDeckController>();
            cardModel.GetComponent<CardInDeckController>().Index = index;
            cardModel.GetComponent<CardInDeckController>().Type = CardControllerType.Pool;

            _cardModelPool.Add(cardModel);
        }

        /// <summary>
        /// Registers the same method groups that RemoveHandlers later unregisters. The pair must
        /// stay matched, or stale handlers keep firing after close.
        /// </summary>
        void AddHandlers()
        {
            MessageManager.AddHandler(typeof(DeckCardClickedMessage), OnCardClicked);
            MessageManager.AddHandler(typeof(MaskClickedMessage), OnMaskClicked);
            MessageManager.AddHandler(typeof(UIButtonClickedMessage), OnSaveDeckWarning);

            //networked event
			NetworkManager.AddHandler(NetworkMessageType.Deck, OnSaveDeckReturn);
            NetworkManager.AddHandler(NetworkMessageType.Gamble, OnGambleReturn);
        }

        void RemoveHandlers()
        {
            // Remove DeckCardClickedMessage handler
            MessageManager.RemoveHandler(typeof(DeckCardClickedMessage), OnCardClicked);
            MessageManager.RemoveHandler(typeof(MaskClickedMessage), OnMaskClicked);
            MessageManager.RemoveHandler(typeof(UIButtonClickedMessage), OnSaveDeckWarning);

            //networked event
            NetworkManager.RemoveHandler(NetworkMessageType.Deck, OnSaveDeckReturn);
            NetworkManager.RemoveHandler(NetworkMessageType.Gamble, OnGambleReturn);
        }

        /// <summary>
        /// Handles the unsaved-changes prompt. Accept saves and Decline discards, and both then
        /// close this window and open UIManager's target window. Any other button message is
        /// ignored.
        /// </summary>
        private bool OnSaveDeckWarning(Message msg)
        {
            var eMsg = msg as UIButtonClickedMessage;
            if (eMsg.Message == SystemMessage.Accept)
            {
                SaveCardToDeck();
            }
            else if (eMsg.Message == SystemMessage.Decline)
            {
                DiscardChanges();
            }
            else
                return true;

            _warningOpened = false;
            CloseWindow();
            UIManager.OpenTargetWindow();
            return true;
        }

        /// <summary>
        /// Any click on a mask closes the open detail view, if there is one.
        /// </summary>
        private bool OnMaskClicked(Message msg)
        {
            HideDetails();
            return true;
        }

        /// <summary>
        /// Places the preview at LeftPanel's x and the hovered slot's y, offset by hoverCardOffset
        /// minus hoverCardShift. After InitDefault, its Delta target is moved back by the shift and
        /// scaled up by hoverCardScaleInc, so the preview ends hoverCardShift further along and
        /// slightly larger.
        /// </summary>
        public void OnMouseHover(CardInDeckController slot, bool active)
        {
            var hoverCard = _hoverCard;
            if (active)
            {
                hoverCard.transform.position = new Vector3(LeftPanel.position.x, slot.transform.position.y, 0);
                hoverCard.transform.localPosition += new Vector3(hoverCardOffset.x, hoverCardOffset.y, 0);
                hoverCard.transform.localPosition -= new Vector3(hoverCardShift.x, hoverCardShift.y, 0);
                hoverCard.transform.localScale = Vector3.one * hoverCardScale;
               
                SetupHoverCard(slot.Card, hoverCard);

                var d = hoverCard.GetComponent<DragDropCard>().deltaHandler;
                d.InitDefault(0.8f, 0.8f);
                d.targetPos += new Vector3(hoverCardShift.x, hoverCardShift.y, 0);
                d.SetTargetScale(Vector3.one * (hoverCardScale + hoverCardScaleInc), DELTA_MOD_CARD_ZOOM);
            }
            else
            {
                hoverCard.SetActive(false);
            }
        }

        /// <summary>
        /// A Slot click stores the message index as the current deck, reloads slots and recounts. A
        /// right-click on a model opens the detail view for that pool index.
        /// </summary>
        private bool OnCardClicked(Message msg)
        {
            var eMsg = msg as DeckCardClickedMessage;

            if (eMsg.Type == CardControllerType.Slot)
            {
                _curDeckIndex = eMsg.Index;
                LoadCardsInDeck();
                CountCards(collection);
                ShowTab(curTier);
            }
            else if (eMsg.Type == CardControllerType.ModelRightClick)
            {
                ShowDetails(eMsg.Index);
            }

            return true;
        }

        /// <summary>
        /// Stores the card under StaticStrings.SelectedCard before loading the description window,
        /// then moves the model into that window, remembers its mask state and unmasks it. The
        /// description panel starts at the card's position with zero scale and is targeted toward
        /// cardInfoOffset at cardInfoScale, while the card is targeted to the centre at
        /// cardScaleZoom.
        /// </summary>
        private void ShowDetails(int index)
        {
            if (_curDetailed != -1)
                return;


            var cardModel = _cardModelPool[index];
            var dcard = cardModel.GetComponent<DragDropCard>();


            // Load Card UI.
            DataManager.SaveData(StaticStrings.SelectedCard, cardModel.GetComponent<CardInDeckController>().Card);
            UIWindow window = UIManager.Instance.LoadAndOpenWindow(StaticStrings.UIPrefab + LocalizationManager.SystemLanguage + "/" + StaticStrings.GetFilePath(FilePath.UI_CardDescription), null);


            _curDetailed = index;
            // The model is raised to the last sibling before it is reparented into the description
            // window.
            cardModel.transform.SetSiblingIndex(cardModel.transform.parent.transform.childCount - 1);
            cardModel.transform.SetParent(window.transform);

            _reMask = dcard.masked;
            MaskCard(cardModel, false);

            CardDescriptionPanel desc = window as CardDescriptionPanel;
            if (desc)
            {
                Delta wDelta = desc.panel.GetComponent<Delta>();
                if (wDelta == null)
                {
                    wDelta = desc.panel.gameObject.AddComponent<Delta>();
                }

                desc.panel.transform.localPosition = cardModel.transform.localPosition;
                desc.panel.transform.localScale = Vector3.zero;
                wDelta.InitDefault(DELTA_MOD_CARD_ZOOM, DELTA_MOD_CARD_ZOOM);
                wDelta.SetTargetPos(new Vector3() + new Vector3(cardInfoOffset.x, cardInfoOffset.y), DELTA_MOD_CARD_ZOOM);
                wDelta.SetTargetScale(Vector3.one * cardInfoScale, DELTA_MOD_CARD_ZOOM);
            }

            dcard.rayReceiver.enabled = false;
            dcard.SetCardEffects(false);

            dcard.deltaHandler.SetTargetPos(Vector3.zero, DELTA_MOD_CARD_ZOOM);
            dcard.deltaHandler.SetTargetScale(Vector3.one * cardScaleZoom, DELTA_MOD_CARD_ZOOM);
        }

        /// <summary>
        /// Undoes ShowDetails in reverse: restores the mask, moves the model back under
        /// CardCollection, closes the description window and re-enables input before resetting the
        /// Delta targets. It does nothing while _warningOpened is set.
        /// </summary>
        private void HideDetails()
        {
            if (_curDetailed == -1)
                return;

            if (_warningOpened)
            {
                return;
            }

            var cardModel = _cardModelPool[_curDetailed];
            var dcard = cardModel.GetComponent<DragDropCard>();

            MaskCard(cardModel, _reMask);

            _curDetailed = -1;
            cardModel.transform.SetParent(CardCollection);
            UIManager.Instance.CloseWindow("CardDescription");

            dcard.rayReceiver.enabled = true;

            dcard.deltaHandler.ResetTargetPos(DELTA_MOD_CARD_ZOOM);
            dcard.deltaHandler.ResetTargetScale(DELTA_MOD_CARD_ZOOM);
        }

        public static void BlurCardModels(GameObject card, bool doMask)
        {
        }

        void MaskCard(GameObject card, bool doMask)
        {
            if (card != null)
            {
                card.GetComponent<DragDropCard>().SetMask(doMask);
            }
        }

        /// <summary>
        /// _allMasked records the request as given, even though models with zero free copies stay
        /// masked on an unmask.
        /// </summary>
        void MaskAllCards(bool doMask)
        {
            foreach (var card in _cardModelPool)
            {
                if (doMask == false && card.GetComponent<CardInDeckController>().Quantity == 0)
                {
                    // If unmasking and no copies are left, leave it masked.
                    card.GetComponent<DragDropCard>().SetMask(!doMask);
                    continue;
                }
                card.GetComponent<DragDropCard>().SetMask(doMask);
            }
            _allMasked = doMask;
        }

        /// <summary>
        /// Moves one copy of a pooled card into targetDeck. A card is refused when Size plus its
        /// DeckSlotWeight would exceed Capacity - 1. For example, with capacity 30 and weight 1,
        /// size 28 is accepted and size 29 shows the warning. An existing slot for the card is
        /// scrolled into view and its quantity raised. Otherwise a new slot is made and placed by
        /// unique cost.
        /// </summary>
        public void AddCardToDeck(CardInDeckController card)
        {
            if (targetDeck.Size + card.Card.DeckSlotWeight > targetDeck.Capacity -1)
            {
                ShowWarning();
                return;
            }

            Slot slot = null;
            bool found = false;
            // Check if card exists.
            for (int i = 0; i < _availableCardSlot.Count; ++i)
            {
                slot = _availableCardSlot[i];
                if (slot.Object.Card.cardID == card.Card.cardID)
                {
                    // Scrolls so that row i is visible. If the content sits past the row's top it
                    // is moved to i * Height, and if the row's bottom is below the view it is
                    // moved so that the bottom aligns with the view's lower edge.
                    if (currentView.targetWindow.localPosition.y > (i) * Slot.Height)
                    {
                        currentView.SetContentPos(new Vector2(0, (i) * Slot.Height));
                    }

                    if (currentView.targetWindow.localPosition.y < ((i+1) * Slot.Height) - currentView.GetComponent<RectTransform>().rect.size.y)
                    {
                        currentView.SetContentPos(new Vector2(0, ((i + 1) * Slot.Height) - currentView.GetComponent<RectTransform>().rect.size.y));
                    }

                    slot.Object.Quantity++;
                    found = true;
                    break;
                }
            }

            if (found == false)
            {
                slot = SetupCardSlot(card.Card);

                bool placed = false;
                for (int i = 0; i < _availableCardSlot.Count; ++i)
                {
                    // A new slot goes before the first slot with a strictly higher unique cost, so
                    // cards of equal cost keep their arrival order. Every slot's targetPos is then
                    // recomputed from its new list position.
                    if (card.Card.GetUniqueCost() < _availableCardSlot[i].Object.Card.GetUniqueCost())
                    {
                        _availableCardSlot.Insert(i, slot);
                        UpdateScrollView();

						slot.Object.transform.localPosition = new Vector3(refSlot.transform.localPosition.x, refSlot.transform.localPosition.y + i * -Slot.Height, 0);
                        slot.Object.transform.localPosition += new Vector3(DECK_SLOT_CREATION_OFFSET_X, 0, 0);
                        placed = true;

                        if (currentView.targetWindow.localPosition.y > (i) * Slot.Height)
                        {
                            currentView.SetContentPos(new Vector2(0, (i) * Slot.Height));
                        }

                        if (currentView.targetWindow.localPosition.y < ((i + 1) * Slot.Height) - currentView.GetComponent<RectTransform>().rect.size.y)
                        {
                            currentView.SetContentPos(new Vector2(0, ((i + 1) * Slot.Height) - currentView.GetComponent<RectTransform>().rect.size.y));
                        }

                        // Update targetposition of all slots.
                        for (int q = 0; q < _availableCardSlot.Count; ++q)
                        {
                            _availableCardSlot[q].Object.targetPos = new Vector3(refSlot.transform.localPosition.x, refSlot.transform.localPosition.y + q * -Slot.Height, 0);
                        }

                        break;
                    }
                }

                // If card cost is the largest value, put it at the back.
                if (!placed)
                {
                    _availableCardSlot.Add(slot);
                    UpdateScrollView();
                    currentView.verticalScrollbar.value = 0f;
                }
            }

			targetDeck.AddCard(card.Card, 1);
            UpdateDeckSizeDisplay();

			// The free count drops by one, and the pool model's quantity mirrors it. The model is
			// masked once the count reaches zero.
			_cardsCount[slot.Object.Card] -= 1;
            card.Quantity = _cardsCount[slot.Object.Card];

            if (targetDeck == disenchantDeck)
            {
                // Shard value per copy is ManaCost plus tier level cubed. For example, mana 3 at
                // tier 2 adds 3 + 8 = 11.
                disenchantShardsValue += card.Card.ManaCost + (int)Mathf.Pow(card.Card.tier.level, 3);
                disenchantShards.text = "+" + disenchantShardsValue;
            }
            
            ModifiedDeck();
            ShowFx(_cardModelPool[card.Index], slot);
            var quantityText = _cardModelPool[card.Index].GetComponent<DragDropCard>().Quantity.textMesh;
			quantityText.text = card.Quantity.ToString();
			if (_cardsCount[card.Card] == 0)
			{
				MaskCard(_cardModelPool[card.Index], true);
			}
        }

        /// <summary>
        /// Takes one copy out of the deck slot's controller, not a pool model. At zero the slot is
        /// hidden, which frees it for reuse, then removed, and the remaining slots are retargeted
        /// upward. Otherwise only its label changes. The deck data, the free count and the
        /// disenchant total are then adjusted in the opposite direction from AddCardToDeck.
        /// </summary>
        public void RemoveCardFromDeck(CardInDeckController slot)
        {
            for (int i = 0; i < _availableCardSlot.Count; ++i)
            {
                if (slot == _availableCardSlot[i].Object)
                {
                    _availableCardSlot[i].Object.Quantity--;
                    // If all cards run out, remove it, else update the number of cards.
                    if (_availableCardSlot[i].Object.Quantity == 0)
                    {
                        _availableCardSlot[i].Object.gameObject.SetActive(false);

                        _availableCardSlot.RemoveAt(i);
                        OnMouseHover(slot, false);
                        // Update targetposition of all slots.
                        for (int q = 0; q < _availableCardSlot.Count; ++q)
                        {
                            _availableCardSlot[q].Object.targetPos = new Vector3(refSlot.transform.localPosition.x, refSlot.transform.localPosition.y + q * -Slot.Height, 0);
                        }
                        break;
                    }
                    else
                    {
                        GameObjectHelper.GetChildComponent<TextMeshProUGUI>(slot.gameObject, DeckCardNumberPath).text = _availableCardSlot[i].Object.Quantity.ToString();
                    }
                }
            }

            ModifiedDeck();

            UpdateScrollView();
			targetDeck.RemoveCard(slot.Card, 1);
            UpdateDeckSizeDisplay();
			_cardsCount[slot.Card] += 1;

            if (targetDeck == disenchantDeck)
            {
                disenchantShardsValue -= slot.Card.ManaCost + (int)Mathf.Pow(slot.Card.tier.level, 3);
                disenchantShards.text = "+" + disenchantShardsValue;
            }

            // Removing the last card runs the active panel's emptyMethod.
            if (targetDeck.Cards.Count == 0)
                targetPanel.emptyMethod.Invoke();

            // Only a pooled model currently bound to this card is refreshed. If no model holds the
            // card, only the count changes.
            GameObject card = GetCardModelFromID(slot.Card.cardID);
            if (card != null)
            {
                MaskCard(card, false);
                var count = _cardsCount[slot.Card];
                card.GetComponent<CardInDeckController>().Quantity = count;
                card.GetComponent<DragDropCard>().SetQuantity(count);
            }
        }

        /// <summary>
        /// Content height equals slot count times Slot.Height. For example, 12 slots with a height
        /// of 64 give 768.
        /// </summary>
        private void UpdateScrollView()
        {
            if(currentView)
                currentView.SetSize(new Vector2(0, _availableCardSlot.Count * Slot.Height));
        }

        void UpdateDeckScrollView()
        {
            DeckDeckView.SetSize(new Vector2(0, _availableDeckSlot.Count * deckPanel.defaultSlot.GetComponent<RectTransform>().sizeDelta.y));
        }

        /// <summary>
        /// Lights the slot's highlight in the card's tier colour and plays AddToDeckFx from the
        /// pool model to the slot's centre. The centre is targetPos minus half a row, converted to
        /// world space through refSlot. Shortly before the effect's Duration ends, a timer shows
        /// the slot image, hides the highlight and writes the current quantity.
        /// </summary>
        void ShowFx(GameObject card, Slot slot)
        {
            DragDropCard dragDrop = card.GetComponent<DragDropCard>();
            GameObject slotGameObject = slot.Object.gameObject;
  
            //For some reason this has to be here to not bug the efx
            dragDrop.efxAddToDeck.gameObject.SetActive(true);
            dragDrop.efxAddToDeck.gameObject.SetActive(false);

            Vector3 initialCardSlotPos = slotGameObject.transform.position;
            GameObject fx = slotGameObject.GetChild("TabHighlightFX2");
            var main = fx.GetComponentInChildren<ParticleSystem>(true).main;
            main.startColor = slot.Object.Card.tier.colour;
            slotGameObject.GetChild("TabHighlightFX2").SetActive(true);          

            Vector3 startPos = card.transform.position;
            Vector3 endPos = refSlot.transform.TransformPoint(slot.Object.targetPos - new Vector3(0, Slot.Height/2.0f, 0));
            MovementInfo info = new MovementInfo(startPos, endPos, Quaternion.identity);
            var effectInst = FXManager.Instance.AddEffectToPlay(AddToDeckFx, null, false, info);

            // Change fx color.
            var particles = effectInst.Instance.GetComponentInChildren<ParticleSystem>(true);
            main = particles.main;
            main.startColor = slot.Object.Card.tier.colour;

            TimeManager.Instance.RegisterTimer(AddToDeckFx.Duration - 0.1f, () =>
            {
                slotGameObject.GetChild("CardImage").SetActive(true);
                slotGameObject.GetChild("TabHighlightFX2").SetActive(false);
                var text = slotGameObject.GetChildComponent<TextMeshProUGUI>(DeckCardNumberPath);
                text.text = slot.Object.Quantity.ToString();
            }, null, false, false, null);
        }

        /// <summary>
        /// Linear search over the pool by card ID, active or not. It returns null when no model is
        /// bound to that ID.
        /// </summary>
        GameObject GetCardModelFromID(int id)
        {
            for (int i = 0; i < _cardModelPool.Count; ++i)
            {
                if (_cardModelPool[i].GetComponent<CardInDeckController>().Card.cardID == id)
                {
                    return _cardModelPool[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Searches only the card slots. Deck-list slots are never in this list.
        /// </summary>
        Slot GetSlotFromID(int id)
        {
            for (int i = 0; i < _availableCardSlot.Count; ++i)
            {
                if (_availableCardSlot[i].CardID == id)
                {
                    return _availableCardSlot[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Switch from card deck to deck list
        /// </summary>
        public void ShowDeckList()
        {
            sidePanelTarget.SetTargetPos(new Vector3(0, 0), -1);
            cardPanel.canvasGroup.blocksRaycasts = false;
            targetPanel = deckPanel;

            UpdateDeckScrollView();

            _curDeckIndex = -1;
            var d = doneSlider.GetComponent<Delta>();
            d.ResetTargetPos(-1);

            CountCards(collection);
            MaskAllCards(true);
        }

        /// <summary>
        /// Sorts the deck's cards by unique cost, which gives the same order AddCardToDeck keeps.
        /// It then reuses or creates one slot per card ID, skipping zero quantities. Slots are set
        /// straight onto their targetPos, with no slide-in offset.
        /// </summary>
        void LoadCardsInDeck()
        {
            targetDeck.Cards.Sort((x, y) => targetDeck.CardMap[x].GetUniqueCost().CompareTo(targetDeck.CardMap[y].GetUniqueCost()));
            UpdateDeckSizeDisplay();

            Slot slot = null;
            // Instantiate cards in the list.
            foreach (var card in targetDeck.Cards)
            {
                if (card.Quantity == 0)
                    continue;
                slot = GetSlotFromID(card.Config.cardID);
                if (slot == null)
                {
                    slot = SetupCardSlot(targetDeck.CardMap[card]);
                    _availableCardSlot.Add(slot);
                }

                // Update slot UI.
                slot.Object.Quantity = card.Quantity;
                slot.Object.gameObject.GetChildComponent<TextMeshProUGUI>(DeckCardNumberPath).text = slot.Object.Quantity.ToString();
                slot.Object.transform.localPosition = slot.Object.targetPos;
            }
            UpdateScrollView();

        }

        /// <summary>
        /// Only the first edit after a save changes anything. It marks the deck unsaved and enables
        /// the active panel's button.
        /// </summary>
        void ModifiedDeck()
        {
            if (targetDeck.Saved)
            {
                targetDeck.Saved = false;
                targetPanel.button.interactable = true;
            }
        }

        /// <summary>
        /// Switching tier always returns to page 1. The next button shows only when there is more
        /// than one page, so for example 20 cards at 8 per page give 3 pages and the button shows.
        /// </summary>
        public void ShowTab(int type)
        {
            _curPageNo = 1;
            curTier = type;
            HighlightTab(curTier, true);
            ShowCards(type);

            PrevPageBtn.SetActive(false);
            NextPageBtn.SetActive(!(_curPageNo >= pageAmount));
        }

        /// <summary>
        /// Clears every tab's highlight and then activates the one for tier. tier must be a valid
        /// index into cardFilters.
        /// </summary>
        void HighlightTab(int tier, bool on)
        {
            foreach (CardFilter filter in cardFilters)
            {
                if (filter.tab != null) // due to the Toggle's Awake and Start method issue,the first time may be null if never unlocked
                    filter.tab.Deactivate();
            }

            cardFilters[tier].tab.Activate();         
        }

        /// <summary>
        /// Rebuilds the free counts from scratch. Only unlocked cards contribute, and repeated
        /// entries for the same card are summed. Models with copies are unmasked, but models at
        /// zero are not re-masked here.
        /// </summary>
        void CountCards(List<PlayerCards> cards)
        {
            foreach (Card card in CardManager.Instance.GetAllCards())
            {
                _cardsCount[card] = 0;
            }
            for (int i = 0; i < cards.Count; ++i)
			{
                if(cards[i].Config.Unlocked) // if not unlocked deflaut card num =0
				    _cardsCount[cards[i].Config] += cards[i].Quantity;
			}
			foreach (var card in _cardModelPool)
			{
				var count = _cardsCount[card.GetComponent<CardInDeckController>().Card];
                card.GetComponent<CardInDeckController>().UpdateQuantity(count);
				if (count != 0)
				{
					MaskCard(card, false);
				}
			}
        }

        /// <summary>
        /// Walks every card in ascending unique cost and keeps unlocked cards whose tier level is
        /// type + 1. It skips the first firstCard of these and fills up to _cardsPerPage models,
        /// then hides the rest. For example, page 2 at 8 per page skips 8 matches and shows the 9th
        /// to 16th.
        /// </summary>
        void ShowCards(int type)
        {
            int firstCard = _cardsPerPage * (_curPageNo - 1);
            int counter = 0;
            int uCount = 0; //unique card count
            int index = 0;

            IOrderedEnumerable<KeyValuePair<Card, uint>> sortedDict = from entry in _cardsCount orderby entry.Key.GetUniqueCost() ascending select entry;
            foreach (KeyValuePair<Card, uint> card in sortedDict)
            {
                if (index < _cardsPerPage)
                {
                    if (uCount < _cardsCount.Count)
                    {
                        if (card.Key.Unlocked == true && card.Key.tier.level == type + 1)
                        {
                            if (counter >= firstCard)
                            {
                                SetUpCard(card.Key, index, card.Value);
                                ++index;
                            }
                            ++counter;
                            ++uCount;
                        }
                        else //deck does not take locked card
                        {
                            ++uCount;
                            continue;
                        }
                    }
                }
                else
                    break;
            }
            // Page count comes from the filter's unlocked count. For example, 19 cards at 8 per
            // page gives ceil(2.375) = 3.
            pageAmount = (byte)Mathf.Ceil((float)cardFilters[type].quantity / _cardsPerPage);

            UpdatePageAmount();
            for (; index < _cardsPerPage; ++index)
            {
                _cardModelPool[index].SetActive(false);
            }
        }

        /// <summary>
        /// No bounds check is made. Staying in range relies on the next button being hidden on the
        /// last page, and on the previous button being hidden on page 1 in PreviousPage.
        /// </summary>
        public void NextPage()
        {
            _curPageNo++;
            ShowCards(curTier);

            PrevPageBtn.SetActive(true);
            NextPageBtn.SetActive(!(_curPageNo >= pageAmount));
        }

        public void PreviousPage()
        {
            _curPageNo--;  
            ShowCards(curTier);

            NextPageBtn.SetActive(true);
            PrevPageBtn.SetActive(!(_curPageNo <= 1));
        }

        void SetupHoverCard(Card card, GameObject hoverCard)
        {
            // A null card leaves the preview exactly as it was.
            if (card != null)
            {
                hoverCard.GetComponent<DragDropCard>().SetCard(card);
                hoverCard.SetActive(true);
            }
        }

        /// <summary>
        /// Binds a pooled model to a card, count and page position, and resets its rotation and
        /// Delta. Unlocked cards are masked when no copies are free or while _allMasked is set, and
        /// show their count. Locked cards hide their stats and show the lock.
        /// </summary>
        void SetUpCard(Card card, int index, uint cardNum)
        {
			SetModelPosition(index, _cardModelPool[index]);
            _cardModelPool[index].GetComponent<CardInDeckController>().Index = index;
            _cardModelPool[index].GetComponent<CardInDeckController>().Card = card;

            _cardModelPool[index].GetComponent<CardInDeckController>().Quantity = cardNum;
            var cardModel = _cardModelPool[index];
            cardModel.transform.eulerAngles = Vector3.zero;
            var dcard = cardModel.GetComponent<DragDropCard>();

			var d = dcard.deltaHandler;
			d.InitDefault(0.8f, 0.8f);

            cardModel.SetActive(true);

            dcard.SetCard(card);
        
			// Check if card is unlocked.
			if (card.Unlocked)
			{
                var slotController = cardModel.GetComponent<CardInDeckController>();
                slotController.Card = card;

                MaskCard(cardModel, cardNum == 0 || _allMasked);
				dcard.Quantity.SetActive(true);
				dcard.Quantity.textMesh.text = cardNum.ToString();				
				dcard.Mana.SetActive(true);
				dcard.Lock.SetActive(false);
			}
			else
			{
				dcard.Quantity.SetActive(false);
				dcard.Attack.SetActive(false);
				dcard.Life.SetActive(false);
				dcard.Mana.SetActive(false);
				dcard.Lock.SetActive(true);
			}
        }

        /// <summary>
        /// Reuses the first inactive child of currentView.targetWindow whose name contains "slot",
        /// or else clones refSlot beside it. The slot's row is the current list count. Its
        /// targetPos is that row and it starts DECK_SLOT_CREATION_OFFSET_X to the right, with a
        /// quantity of 1, which AddCardToDeck counts as the first copy and LoadCardsInDeck
        /// overwrites.
        /// </summary>
        Slot SetupCardSlot(Card card)
        {
            GameObject go = null;
            foreach(Transform child in currentView.targetWindow)
            {
                if (!child.gameObject.activeSelf && child.name.Contains("slot"))
                {
                    go = child.gameObject;
                    break;
                }
            }

            if (go == null)
                go = GameObject.Instantiate(refSlot, refSlot.transform.parent);


            // Setup UI
            go.name = "card_slot_" + _availableCardSlot.Count.ToString("D2");
            go.SetActive(true);

            Slot slot = new Slot(_availableCardSlot.Count, card.cardID, go.GetComponent<CardInDeckController>());
            slot.Object.Init(0, CardControllerType.Slot);

            slot.Object.transform.localPosition = refSlot.transform.localPosition + new Vector3(0, -Slot.Height * _availableCardSlot.Count, 0);
            slot.Object.targetPos = slot.Object.transform.localPosition;
            slot.Object.transform.localPosition += new Vector3(DECK_SLOT_CREATION_OFFSET_X, 0, 0);

            slot.Object.Card = card;
            slot.Object.Quantity = 1;

            // Set attributes here.
            var slotObject = slot.Object.gameObject;
            slotObject.GetChildComponent<TextMeshProUGUI>("CardImage/ManaCost").text = card.ManaCost.ToString();
            slotObject.GetChildComponent<TextMeshProUGUI>(DeckCardNumberPath).text = slot.Object.Quantity.ToString();
            Image cardFrameImage = slotObject.GetChildComponent<Image>("CardImage");
            cardFrameImage.sprite = card.tier.deckSlotFrame;
            var tabImage = slotObject.GetChild("CardTabImage");
            tabImage.GetComponent<Image>().sprite = card.DeckSprite;

            slotObject.GetChild(RemoveCardFxPath).SetActive(false);
            
            return slot;
        }


        /// <summary>
        /// Same reuse-or-clone pattern for the deck list, with one row per deck index. A deck with
        /// no name gets "Deck N" from its zero-based index, which is written back into _decks.
        /// </summary>
        Slot SetupDeckSlot(int index)
        {
            GameObject go = null;
            foreach (Transform child in DeckDeckView.targetWindow)
            {
                if (!child.gameObject.activeSelf && child.name.Contains("slot"))
                {
                    go = child.gameObject;
                    break;
                }
            }

            if (go == null)
                go = GameObject.Instantiate(deckPanel.defaultSlot, deckPanel.defaultSlot.transform.parent);

            // Setup UI
            go.name = "deck_slot_" + index.ToString("D2");
            go.SetActive(true);

            Slot slot = new Slot(index, -1, go.GetComponent<CardInDeckController>());
            slot.Object.Init(0, CardControllerType.Slot);

            slot.Object.transform.localPosition = deckPanel.defaultSlot.transform.localPosition + new Vector3(0, -deckPanel.defaultSlot.GetComponent<RectTransform>().sizeDelta.y * index, 0);
            slot.Object.targetPos = slot.Object.transform.localPosition;

            slot.Object.Card = null;
            slot.Object.Index = index;

            slot.Object.gameObject.GetComponent<UIDeckSlot>().UpdateSize(_decks[index].Size, _decks[index].Capacity);

            if (_decks[index].Name == null || _decks[index].Name == string.Empty)
            {
                _decks[index].Name = "Deck " + (index);
                slot.Object.label.text = _decks[index].Name;
            }
            else
                slot.Object.label.text = _decks[index].Name;

                
            return slot;
        }

        /// <summary>
        /// Counts unlocked cards into tier level minus one, so tier levels are expected to run from
        /// 1 to cardTiers.Count. It then clones one tab per tier wired to ShowTab and hides the
        /// template tab.
        /// </summary>
        void SetupFilters()
        {

            // Count the number of unlocked cards in each tier.
            HashSet<Card>[] unlockedCards = new HashSet<Card>[cardTiers.Count];
            for (ushort i = 0; i < unlockedCards.Length; ++i)
            {
                unlockedCards[i] = new HashSet<Card>();
            }

            ICollection<Card> cards = CardManager.Instance.GetAllCards();


            foreach (Card c in cards)
            {
                if (c.Unlocked)
                    unlockedCards[c.tier.level - 1].Add(c);
            }

            // Setup filter UI.
            foreach (CardTier tier in cardTiers)
            {
                UIDeckTab tab = Instantiate(deckTab, deckTab.transform.parent);
                tab.onPress += ShowTab;
                tab.Init(tier);

                CardFilter filter = new CardFilter();
                filter.quantity = (ushort)unlockedCards[tier.level -1].Count;
                filter.tab = tab;
                cardFilters.Add(filter);
            }

            deckTab.gameObject.SetActive(false);
        }

        /// <summary>
        /// With unsaved changes it targets doneSlider to x = -658 instead of leaving. Otherwise it
        /// returns to the deck list.
        /// </summary>
        public void Done()
        {
            if (targetDeck.Saved == false)
            {
                var d = doneSlider.GetComponent<Delta>();
                d.SetTargetPos(new Vector3(-658.0f, 0, 0), -1);
            }
            else
            {
                ShowDeckList();
            }
        }

        /// <summary>
        /// An empty deck has nothing to submit, so it is marked saved and the active panel's button
        /// is disabled.
        /// </summary>
        public void OnEmptyDeck()
		{
			targetPanel.button.interactable = false;
            targetDeck.Saved = true;
		}

        /// <summary>
        /// Refuses when crafting would leave fewer than 10 cards. For example, 25 owned and 16 in
        /// the craft deck gives 25 &lt; 26, so it is refused. Otherwise it sends one item per
        /// displayed slot with parallel quantities, followed by a shards currency item for the
        /// stake. This relies on _availableCardSlot showing the craft deck. The button stays
        /// disabled until the reply.
        /// </summary>
        public void Gamble()
        {
            if(PlayerManager.MainPlayerEntity.CollectionSize < craftDeck.Size + 10)
            {
                string message = "Your collection cannot have fewer than 10 cards.";
                UIManager.Instance.LoadAndOpenWindow(StaticStrings.UIPrefab + LocalizationManager.SystemLanguage + "/" + StaticStrings.GetFilePath(FilePath.UI_ConfirmPanel), new PopupArgs(message, PopupArgs.ACCEPT));
                return;
            }

            var items = new List<Item>();
            var quantities = new List<uint>();

            // Loop in craft deck to get item.
            foreach(var card in _availableCardSlot)
            {
                items.Add(new Item(ItemType.Card, card.Object.Card.cardID, card.Object.Card.Name, 0, CurrencyType.Null));
                quantities.Add(card.Object.Quantity);
            }
            items.Add(new Item(ItemType.Currency, (int)CurrencyType.Shards, string.Empty, 0, CurrencyType.Null));
            quantities.Add((uint)gambleCurrency);

            NetworkManager.SendNetWorkMessage(new GambleMessage(GambleMessage.GAMBLE, items, quantities), NetworkMessageType.Gamble);
            craftPanel.button.interactable = false;
        }

        /// <summary>
        /// The pack popup shows the returned items for any code. On a gamble result the crafted
        /// cards are removed from the player, the craft deck is emptied, counts are rebuilt with
        /// every deck subtracted, and the stake is paid. The follow-up
        /// UpdateGambleCurrency(-gambleCurrency) then clamps the stake back to MIN_GAMBLE, so 250
        /// becomes max(0, 100) = 100.
        /// </summary>
        void OnGambleReturn(string data)
        {
            var gMsg = JsonUtility.FromJson<GambleReturnMessage>(data);

            UIPackOpenPanel popup = UIManager.Instance.LoadAndOpenWindow(StaticStrings.UIPrefab + LocalizationManager.SystemLanguage + "/" + StaticStrings.GetFilePath(FilePath.UI_PackPanel),null) as UIPackOpenPanel;
            popup.ReceiveItems(gMsg.Items, gMsg.Quantities, 0.5f);

            // SUCCESS
            if (gMsg.Code == GambleMessage.GAMBLE)
            {
                // Clear deck in scrollview and data.
                PlayerManager.RemoveCards(craftDeck.Cards);
                ClearDeck(craftDeck);
                craftDeck.Saved = true;

                collection.Clear();
                collection = new List<PlayerCards>(PlayerManager.Instance.GetCards());

                CountCards(collection);
                SubtractCollectionFromDecks();
                SubtractCollectionFromSpecialDecks();

                PlayerManager.MainPlayerEntity.Shards -= (uint)gambleCurrency;
                UpdateGambleCurrency(-gambleCurrency);
                return;
            }
            else if (gMsg.Code == GambleMessage.DISENCHANT)
            {
                // Clear disenchant deck in scrollview and data.
                PlayerManager.RemoveCards(disenchantDeck.Cards);
                ClearDeck(disenchantDeck);
                disenchantDeck.Saved = true;
                collection = new List<PlayerCards>(PlayerManager.Instance.GetCards());
                disenchantShardsValue = 0;
                disenchantShards.text = "+" + disenchantShardsValue;
            }
        }

        /// <summary>
        /// Same collection guard and item list as Gamble, using the disenchant deck's slots and
        /// without a currency item.
        /// </summary>
        public void Disenchant()
        {
            if (PlayerManager.MainPlayerEntity.CollectionSize < disenchantDeck.Size + 10)
            {
                string message = "Your collection cannot have fewer than 10 cards.";
                UIManager.Instance.LoadAndOpenWindow(StaticStrings.UIPrefab + LocalizationManager.SystemLanguage + "/" + StaticStrings.GetFilePath(FilePath.UI_ConfirmPanel), new PopupArgs(message, PopupArgs.ACCEPT));
                return;
            }

            var items = new List<Item>();
            var quantities = new List<uint>();

            // Loop in disenchant deck to get item.
            foreach (var card in _availableCardSlot)
            {
                items.Add(new Item(ItemType.Card, card.Object.Card.cardID, card.Object.Card.Name, 0, CurrencyType.Null));
                quantities.Add(card.Object.Quantity);
            }

            NetworkManager.SendNetWorkMessage(new GambleMessage(GambleMessage.DISENCHANT, items, quantities), NetworkMessageType.Gamble);
            disenchantPanel.button.interactable = false;
        }

        /// <summary>
        /// DeckInfo type 2 submits each card ID and quantity of targetDeck under its DeckID and
        /// name. The reply is handled by OnSaveDeckReturn's Type 2 branch.
        /// </summary>
        public void SaveCardToDeck()
        {
			var cardDataList = new List<CardData>();
			foreach (var card in targetDeck.Cards)
			{
                var cardData = new CardData(card.Config.cardID, card.Quantity);
				cardDataList.Add(cardData);
			}
            NetworkManager.SendNetWorkMessage(new DeckInfo(2, cardDataList, targetDeck.DeckID, targetDeck.Name), NetworkMessageType.Deck);
        }

        /// <summary>
        /// A negative code only logs. Type 1 adds the new deck to the player and appends a slot for
        /// it. Type 2 writes targetDeck back into _decks at _curDeckIndex and updates the deck's
        /// slot. Both must still refer to the saved deck when the reply arrives, and ShowDeckList
        /// resets _curDeckIndex only after they are used.
        /// </summary>
        void OnSaveDeckReturn(string data)
        {
            var drMsg = JsonUtility.FromJson<DeckReturnData>(data);
			if(drMsg.Code < 0)
			{
				Debug.LogError("There was a problem with the server");
				return;
			}	
            
            if(drMsg.Type == 1)
            {
				PlayerManager.MainPlayerEntity.AddDeck(drMsg.Decks[0].DeckID, drMsg.Decks[0].Name);
                var slot = SetupDeckSlot(_availableDeckSlot.Count);
                slot.Object.transform.localPosition += new Vector3(DECK_SLOT_CREATION_OFFSET_X, 0, 0);
                _availableDeckSlot.Add(slot);

                UpdateDeckScrollView();
                DeckDeckView.verticalScrollbar.value = 0f;
				Debug.Log("Created deck successfully");
            }
            else if(drMsg.Type == 2)
            {
                targetDeck.Saved = true;
                DeckSaveBtn.interactable = false;
                _decks[_curDeckIndex] = PlayerManager.GetCopiedDeck(targetDeck);
                // When the saved deck is the player's chosen deck, the chosen deck is rebuilt from
                // the same ID.
                if (PlayerManager.MainPlayerEntity.ChosenDeck.DeckID == _decks[_curDeckIndex].DeckID)
                {
                    // This deck is active, update this chosen deck.
                    PlayerManager.Instance.SetDeckFromID(_decks[_curDeckIndex].DeckID);
                }

                _curDeckSlot.label.text = targetDeck.Name;
                _curDeckSlot.gameObject.GetComponent<UIDeckSlot>().UpdateSize(targetDeck.Size, targetDeck.Capacity);
                ShowDeckList();
				Debug.Log("Saved deck successfully");
            }
        }

        /// <summary>
        /// After unsaved edits, the loaded-deck marker is reset so the next EnterCardDeck reloads
        /// the stored deck instead of keeping the edited slots.
        /// </summary>
        public void DiscardChanges()
        {
            if (targetDeck.Saved == false)
            {
                _prevDeckIndex = -1;
            }

            ShowDeckList();
        }

        public override bool CloseWindow()
        {
            return base.CloseWindow();
        }

        /// <summary>
        /// Cancelling the earlier timer makes repeated warnings stay visible 2.4 seconds from the
        /// latest one.
        /// </summary>
        private void ShowWarning()
        {
            if (DeckWarningTimer != null)
            {
                DeckWarningTimer.Cancel();
                DeckWarning.SetActive(false);
            }

            DeckWarning.SetActive(true);
            DeckWarningTimer = TimeManager.Instance.RegisterTimer(2.4f, () =>
            {
                DeckWarning.SetActive(false);
            });
        }

        private void UpdateDeckSizeDisplay()
        {
			// Shows size over capacity, for example "18/30". For the special decks the capacity
			// shown is int.MaxValue.
			CardNumInDeck.text = targetDeck.Size + "/" + targetDeck.Capacity;
        }

        /// <summary>
        /// Button press: remembers the step and the press time. Update starts repeating once
        /// delayMax has passed.
        /// </summary>
        public void GambleCurrencyDown(int value)
        {
            rate = value;
            delay = Time.time;
            baseValue = value;
        }

        /// <summary>
        /// On release, a step still equal to baseValue means repeat never started, so exactly one
        /// step is applied. The repeat stops in either case.
        /// </summary>
        public void GambleCurrencyUp()
        {
            if (rate == baseValue)
            {
                UpdateGambleCurrency((int)rate);
            }
            rate = 0;
        }

        /// <summary>
        /// While a stake button is held past 0.2 seconds, each frame multiplies the step by 1.01
        /// and applies its floor. For example, a step of 10 adds 10 per frame and reaches about 20
        /// after 70 frames.
        /// </summary>
        void Update()
        {
            if (rate == 0.0f)
                return;

            if (Time.time - delay < delayMax)
                return;

            rate *= rateInc;
            UpdateGambleCurrency((int)Mathf.Floor(rate));
        }

        /// <summary>
        /// Lowering clamps at MIN_GAMBLE and raising caps at the player's shards. Zero only
        /// refreshes the text. For example, at 150 with 120 shards, +50 gives 120.
        /// </summary>
        void UpdateGambleCurrency(int value)
        {
            if(value < 0)
            {
                gambleCurrency = Mathf.Max(gambleCurrency + value, MIN_GAMBLE);
            }
            else if(value > 0)
            {
                gambleCurrency = Mathf.Min(gambleCurrency + value, (int)PlayerManager.MainPlayerEntity.Shards);
            }
            gambleCurrencyDisplay.text = UIManager.GetReadableNumber(gambleCurrency);
        }
	}
}
