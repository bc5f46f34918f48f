/*
 * Drives the pack shop window. Coin-priced card-pack buttons are enabled or turned red from the
 * player's coins, and store product slots are filled from shop refresh messages. When a pack is
 * bought, a purchase request goes to the server, and the reply opens the pack panel with its items
 * and a tier effect. Coupon codes follow the same reply path. Real-money products are handed to
 * PurchaseManager. All message and network handlers live only between OnOpen and OnClose, and
 * _packType carries the chosen pack from the request to its reply.
 */
using System.Collections.Generic;
using MeldaVik.AssetManagement;
using MeldaVik.FiendLegion.Entity;
using MeldaVik.FiendLegion.Items;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.MessagingSystem;
using MeldaVik.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MeldaVik.FiendLegion.UI
{
    public class UIPackShopWindow : UIWindow
    {
        /// <summary>
        /// Pack type of the latest request, set by PurchaseCardPack or ShowGemConfirmPanel. It is
        /// read when Accept arrives and again when the purchase reply picks its effect, so a newer
        /// request in between changes both.
        /// </summary>
        private byte _packType;

        [Header("Properties")]
        public float itemDelay = 0.5f;
        public TMP_InputField couponField;

        /// <summary>
        /// When true, PurchaseCardPack only opens a yes/no popup, and the request is sent later
        /// from OnUIButtonClicked on Accept.
        /// </summary>
        public bool requireConfirmation;
        public Transform content;

        public List<GameObject> panels;
        /// <summary>
        /// Filled once in Awake in the same order as panels, so ShowPanel's index refers to the
        /// same panel in both lists.
        /// </summary>
        private List<Vector3> panelStartPositions = new List<Vector3>();

        #region Effects
        public GameObject efxTier1;
        public GameObject efxTier2;
        public GameObject efxTier3;
        #endregion

        private PlayerEntity _player;

        [System.Serializable]
        public class ItemCardPack
        {
            public Button button;
            public TextMeshProUGUI buttonText;
            public ushort value;
            /// <summary>
            /// Black means "not captured yet". Because it is not serialized, it starts black on
            /// every load.
            /// </summary>
            [System.NonSerialized] public Color origColour = Color.black;

            public void SetValue(ushort amount)
            {
                this.value = amount;
                buttonText.text = amount.ToString();
            }

            /// <summary>
            /// The first call saves the label's current colour as origColour. If that call passes
            /// black, meaning the unset origColour, the label keeps its own colour. Example:
            /// CheckValues with enough coins passes origColour, which is black, so the label is
            /// unchanged. A later red call turns it red, and the next origColour call restores it.
            /// </summary>
            public void SetColour(Color colour)
            {
                if (origColour == Color.black)
                {
                    if (colour == origColour) colour = buttonText.color;
                    origColour = buttonText.color;
                }

                buttonText.color = colour;
            }
        }

        [System.Serializable]
        public class ShopItem
        {
            public byte index;
            public TextMeshProUGUI name;
            public TextMeshProUGUI desc;
            public TextMeshProUGUI price;
            public Button button;
        }

        public List<ItemCardPack> cardPacks;
        public List<ShopItem> shopItems;

        /// <summary>
        /// Runs once, before any OnOpen. It caches the main player for CheckValues and writes each
        /// pack price onto its button.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _player = PlayerManager.MainPlayerEntity;

            // DataManager.CardCoinCost needs at least as many entries as cardPacks.
            for (byte i = 0; i < cardPacks.Count; ++i)
            {
                cardPacks[i].SetValue(DataManager.CardCoinCost[i]);
            }

            foreach (var panel in panels)
            {
                panelStartPositions.Add(panel.transform.localPosition);
            }
        }

        /// <summary>
        /// Refreshes affordability first, then registers five handlers that OnClose removes.
        /// </summary>
        public override void OnOpen()
        {
            base.OnOpen();

            CheckValues();

            // The refresh handler is added before the cached PurchaseManager.shopData entries are
            // posted, so those entries fill the product slots each time the window opens.
            MessageManager.AddHandler(typeof(ShopRefreshMessage), OnShopRefresh);
            foreach (ShopRefreshMessage packMessage in PurchaseManager.shopData)
            {
                MessageManager.AddMessage(packMessage);
            }

            NetworkManager.AddHandler(NetworkMessageType.Purchase, OnPurchaseReturn);
            NetworkManager.AddHandler(NetworkMessageType.Coupon, OnCouponReturn);

            MessageManager.AddHandler(typeof(UIButtonClickedMessage), OnUIButtonClicked);
            MessageManager.AddHandler(typeof(CurrencyChangedMessage), OnCurrencyChanged);
        }
        /// <summary>
        /// For each pack, cost greater than coins disables the button and shows red. Otherwise the
        /// button is enabled and the label returns to its saved colour. Example: 80 coins with a
        /// cost of 100 gives disabled and red.
        /// </summary>
        void CheckValues()
        {
            for (byte i = 0; i < cardPacks.Count; ++i)
            {
                cardPacks[i].button.interactable = _player.Coins >= DataManager.CardCoinCost[i];

                if (_player.Coins < DataManager.CardCoinCost[i])
                {
                    cardPacks[i].SetColour(Color.red);
                }
                else
                {
                    cardPacks[i].SetColour(cardPacks[i].origColour);
                }
            }
        }


        /// <summary>
        /// Handles only SystemMessage.Accept. Any Accept while this window is open sends a purchase
        /// for the current _packType. It always returns true.
        /// </summary>
        bool OnUIButtonClicked(Message msg)
        {
            UIButtonClickedMessage message = msg as UIButtonClickedMessage;
            switch (message.Message)
            {
                case SystemMessage.Accept:
                    // One CardPack item whose id is _packType, paired with a one-element list
                    // holding 1.
                    var itemInfo = new List<Item> { new Item(ItemType.CardPack, _packType, string.Empty, 0, CurrencyType.Null) };
                    NetworkManager.SendNetWorkMessage(new ItemMessage(itemInfo, new List<uint> { 1 }), NetworkMessageType.Purchase);
                    break;
            }
            return true;
        }


        /// <summary>
        /// Removes exactly the handlers OnOpen added, so replies and currency changes after closing
        /// no longer reach this window.
        /// </summary>
        public override void OnClose()
        {
            base.OnClose();

            NetworkManager.RemoveHandler(NetworkMessageType.Purchase, OnPurchaseReturn);
            NetworkManager.RemoveHandler(NetworkMessageType.Coupon, OnCouponReturn);

            MessageManager.RemoveHandler(typeof(UIButtonClickedMessage), OnUIButtonClicked);
            MessageManager.RemoveHandler(typeof(CurrencyChangedMessage), OnCurrencyChanged);
            MessageManager.RemoveHandler(typeof(ShopRefreshMessage), OnShopRefresh);
        }

        /// <summary>
        /// The id is cast to byte, so values above 255 wrap.
        /// </summary>
        public void PurchaseCardPack(int id)
        {
            _packType = (byte)id;
            if (requireConfirmation)
            {
                UIManager.Instance.LoadAndOpenWindow(string.Concat(StaticStrings.UIPrefab, LocalizationManager.SystemLanguage, "/", StaticStrings.GetFilePath(FilePath.UI_ConfirmPanel)), new PopupArgs("Confirm purchase?", PopupArgs.YESNO));
            }
            else
            {
                var itemInfo = new List<Item> { new Item(ItemType.CardPack, _packType, string.Empty, 0, CurrencyType.Null) };
                NetworkManager.SendNetWorkMessage(new ItemMessage(itemInfo, new List<uint> { 1 }), NetworkMessageType.Purchase);
            }
        }

        /// <summary>
        /// Opens the popup before storing the type. Accept then sends a CardPack purchase with this
        /// type, the same as PurchaseCardPack.
        /// </summary>
        public void ShowGemConfirmPanel(int type)
        {
            UIManager.Instance.LoadAndOpenWindow(string.Concat(StaticStrings.UIPrefab, LocalizationManager.SystemLanguage, "/", StaticStrings.GetFilePath(FilePath.UI_ConfirmPanel)), new PopupArgs("Confirm purchase?", PopupArgs.YESNO));
            _packType = (byte)type;
        }



        /// <summary>
        /// Parses the reply, deducts the total cost from the cached main player's coins, and opens
        /// the pack panel with the reply's items.
        /// </summary>
        void OnPurchaseReturn(string data)
        {
            PurchaseReturnMessage packMessage = JsonUtility.FromJson<PurchaseReturnMessage>(data);
            PlayerEntity playerEntity = PlayerManager.MainPlayerEntity;
            uint totalCost = 0;


            // Example: Costs of [100, 50] deduct 150 coins.
            foreach (uint indivCost in packMessage.Costs)
            {
                totalCost += indivCost;
            }
            playerEntity.Coins -= totalCost;

            UIPackOpenPanel openState = UIManager.Instance.LoadAndOpenWindow(string.Concat(StaticStrings.UIPrefab, LocalizationManager.SystemLanguage, "/", StaticStrings.GetFilePath(FilePath.UI_PackPanel)), null) as UIPackOpenPanel;

            // Only types 1 to 3 show an opening effect. Any other type opens the panel without
            // one.
            switch (_packType)
            {
                case 1:
                    openState.DisplayOpenEffects(efxTier1);
                    break;
                case 2:
                    openState.DisplayOpenEffects(efxTier2);
                    break;
                case 3:
                    openState.DisplayOpenEffects(efxTier3);
                    break;
                default:
                    break;
            }

            openState.ReceiveItems(packMessage.Items, packMessage.Quantities, itemDelay);
        }

        /// <summary>
        /// A Code of zero or less shows the reply's Message in an accept-only popup. A positive
        /// Code opens the pack panel with the tier-3 effect and the coupon's items.
        /// </summary>
        void OnCouponReturn(string data)
        {
            CouponReturnMessage packMessage = JsonUtility.FromJson<CouponReturnMessage>(data);

            if (packMessage.Code <= 0)
            {
                UIManager.Instance.LoadAndOpenWindow(string.Concat(StaticStrings.UIPrefab, LocalizationManager.SystemLanguage, "/", StaticStrings.GetFilePath(FilePath.UI_ConfirmPanel)), new PopupArgs(packMessage.Message, PopupArgs.ACCEPT));
            }
            else
            {
                UIPackOpenPanel openState = UIManager.Instance.LoadAndOpenWindow(string.Concat(StaticStrings.UIPrefab, LocalizationManager.SystemLanguage, "/", StaticStrings.GetFilePath(FilePath.UI_PackPanel)), null) as UIPackOpenPanel;

                openState.DisplayOpenEffects(efxTier3);
                openState.ReceiveItems(packMessage.Items, packMessage.Quantities, itemDelay);

            }
        }

        public void SubmitCoupon()
        {
            NetworkManager.SendNetWorkMessage(new CouponMessage(couponField.text), NetworkMessageType.Coupon);
        }

        /// <summary>
        /// Scrolls content so the chosen panel's saved start height lines up. Example: a start y of
        /// -1000 sets content y to 1000 + 270 + 268 = 1538, and x and z are kept.
        /// </summary>
        public void ShowPanel(int index)
        {
            Vector3 pos = content.transform.localPosition;
            pos.y = -panelStartPositions[index].y + 270f + 268f;
            content.transform.localPosition = pos;
        }

        /// <summary>
        /// Unregistered players get a popup and nothing is bought. Otherwise index selects the
        /// product id from PurchaseManager.itemID.
        /// </summary>
        public void SpendThatHardEarnedCash(int index)
        {
            if (!PlayerManager.MainPlayerEntity.registered)
            {
                UIManager.Instance.LoadAndOpenWindow(string.Concat(StaticStrings.UIPrefab, LocalizationManager.SystemLanguage, "/", StaticStrings.GetFilePath(FilePath.UI_ConfirmPanel)), new PopupArgs("You must register your account in order to spend your hard-earned cash.", PopupArgs.ACCEPT));
                return;
            }

            PurchaseManager.BuyProductID(PurchaseManager.itemID[index]);
        }

        /// <summary>
        /// The message's index picks the slot in shopItems, so it must be within that list.
        /// </summary>
        bool OnShopRefresh(Message message)
        {
            ShopRefreshMessage refreshMessage = message as ShopRefreshMessage;

            var shopItem = shopItems[refreshMessage.index];
            shopItem.name.text = refreshMessage.name;
            // Unity's object check skips the description when no text is assigned.
            if (shopItem.desc)
            {
                shopItem.desc.text = refreshMessage.desc;
            }
            shopItem.price.text = refreshMessage.price;
            return true;
        }

        /// <summary>
        /// Only coin changes re-run CheckValues, because pack prices are in coins.
        /// </summary>
        bool OnCurrencyChanged(Message message)
        {
            CurrencyChangedMessage currencyChanged = message as CurrencyChangedMessage;

            switch (currencyChanged.CurrencyType)
            {
                case CurrencyType.Coins:
                    CheckValues();
                    break;
            }
            return true;
        }
    }
}
