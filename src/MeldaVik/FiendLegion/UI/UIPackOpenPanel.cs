/*
 * Shows the contents of an opened pack. Items are credited to the main player straight away, and
 * after a delay shards and cards fly in from far out, shrinking into a centred row. ReceiveItems
 * does the crediting and starts the timer that calls DisplayReceivedItems; DisplayOpenEffects adds
 * an optional effect under the panel. The first mask click while the timer runs skips the wait,
 * and the next one removes the mask and closes the window. OnClose unregisters the click handler
 * and destroys every spawned item and the effect.
 */
using MeldaVik.AssetManagement;
using MeldaVik.Effects;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Entity;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Items;
using MeldaVik.MessagingSystem;
using MeldaVik.UI;
using MeldaVik.Utility;

using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Message = MeldaVik.MessagingSystem.Message;

namespace MeldaVik.FiendLegion.UI
{
    public class UIPackOpenPanel : UIWindow
    {
        /// <summary>
        /// Effect prefab attached to each displayed card of tier 3.
        /// </summary>
        public Effect               efxTier3Card = null;
        public GameObject           cardPrefab   = null;
        public GameObject           shardPrefab  = null;

        [Header("Properties")]
        public float                itemScaleStart         = 2.8f;
        public float                itemScaleEnd           = 0.7f;
        public int                  itemSeparation         = 480;
        public int                  itemSeparationStartScale = 16;

        /// <summary>
        /// Every spawned item is kept here so OnClose can destroy it.
        /// </summary>
        private List<GameObject>    itemObjects = new List<GameObject>();
        private GameObject          openEffect  = null;

        /// <summary>
        /// Set by ReceiveItems and read by OnMaskClicked, so ReceiveItems needs to have run before
        /// the mask is clicked.
        /// </summary>
        private Timer               displayTimer;

        public override void OnOpen()
        {
            base.OnOpen();
            // The mask-click handler exists only while the window is open; OnClose removes it.
            MessageManager.AddHandler(typeof(MaskClickedMessage), OnMaskClicked);
        }

        public override void OnClose()
        {
            base.OnClose();

            MessageManager.RemoveHandler(typeof(MaskClickedMessage), OnMaskClicked);
            // Items are destroyed through AssetManager and the list is cleared, so a reopened
            // panel starts empty.
            foreach (GameObject item in itemObjects)
            {
                AssetManager.Instance.DestroyInstance(item);
            }
            itemObjects.Clear();

            if (openEffect != null)
            {
                Destroy(openEffect);
            }
        }

        public void ReceiveItems(List<Item> items, List<uint> quantities, float delay)
        {
            var player = PlayerManager.MainPlayerEntity;
            // quantities runs parallel to items: quantities[i] is the amount of items[i].
            for (int i = 0; i < items.Count; ++i)
            {
                // Currencies other than coins and shards fall through both checks and are not
                // credited.
                if (items[i].Type == ItemType.Currency)
                {
                    if (items[i].ItemID == (uint)CurrencyType.Coins)
                    {
                        player.Coins += quantities[i];
                    }
                    else if (items[i].ItemID == (uint)CurrencyType.Shards)
                    {
                        player.Shards += quantities[i];
                    }
                }
                else if (items[i].Type == ItemType.Card)
                {
                    var cards = new List<PlayerCards>();
                    // Each card goes to AddCards as a one-entry list, with its ID and quantity
                    // cast to ushort.
                    cards.Add(new PlayerCards(CardManager.GetCardFromID((ushort)items[i].ItemID), (ushort)quantities[i]));
                    PlayerManager.AddCards(cards);
                }
            }

            // The player is credited now; only the display waits for delay, and an early mask
            // click can run it sooner through Cancel.
            displayTimer = TimeManager.Instance.RegisterTimer(delay,
                                                        () => DisplayReceivedItems(items, quantities));
        }

        private void DisplayReceivedItems(List<Item> items, List<uint> quantities)
        {
            Delta delta = null;
            GameObject itemObject = null;
            
            for (int i = 0; i < items.Count; ++i)
            {
                // Positions centre the row on x = 0: with 3 items and itemSeparation 480, x =
                // -480, 0 and 480. The index counts every item, so a coin entry skipped below
                // leaves a gap in the row.
                Vector3 targetPos = new Vector3(-((items.Count - 1) * itemSeparation / 2) + i * itemSeparation, 0, 0);

                if (items[i].Type == ItemType.Currency)
                {
                    // Among currencies only shards get a visual; coins and others skip to the next
                    // item.
                    if (items[i].ItemID == (uint)CurrencyType.Shards)
                    {
                        // Add shard prefab
                        itemObject = Instantiate(shardPrefab);
                        itemObjects.Add(itemObject);
                        // Hook delta component
                        delta = itemObject.AddComponent<Delta>();
                        GameObjectHelper.SetLayer(itemObject, "ActionUI");
                        TextMeshProUGUI text = GameObjectHelper.GetChildComponent<TextMeshProUGUI>(itemObject, "Text");
                        text.text = quantities[i].ToString();
                    }
                    else
                        continue;
                }
                else if (items[i].Type == ItemType.Card)
                {
                    // Add card prefab
                    Card card = CardManager.GetCardFromID((ushort)items[i].ItemID);
                    itemObject = Instantiate(cardPrefab);
                    GameObjectHelper.SetLayer(itemObject, "ActionUI");

                    // Check for valid cards
                    if (card != null)
                    {
                        DragDropCard cardComponent = itemObject.GetComponent<DragDropCard>();
                        cardComponent.SetCard(card);

                        // The quantity badge shows only for stacks above one.
                        if (quantities[i] > 1)
                        {
                            cardComponent.Quantity.SetActive(true);
                            cardComponent.Quantity.textMesh.text = quantities[i].ToString();
                        }
                    }
                    else
                        Debug.LogWarning("Received an invalid card with an ItemID of " + items[i].ItemID);

                    itemObjects.Add(itemObject);

                    // Hook delta component
                    delta = itemObject.GetComponent<DragDropCard>().deltaHandler;

                    // The tier check needs a resolved card; the effect is spawned as a child so it
                    // moves and scales with the card.
                    if (card != null && card.tier.level == 3)
                    {
                        Instantiate(efxTier3Card.Prefab, itemObject.transform);
                    }

                    itemObject.GetComponent<DragDropCard>().rayReceiver.enabled = false;
                }

                itemObject.transform.SetParent(transform);
                // Worked start values: an item headed for x = 480 starts at x = 7680 (480 × 16)
                // with scale 2.8, and Delta moves it to x = 480 and scale 0.7, with 0.8 passed to
                // both calls.
                itemObject.transform.localPosition = targetPos * itemSeparationStartScale;
                itemObject.transform.localScale = Vector3.one * itemScaleStart;

                delta.SetTargetPos(targetPos, 0.8f);
                delta.SetTargetScale(Vector3.one * itemScaleEnd, 0.8f);
            }
        }

        public void DisplayOpenEffects(GameObject effect)
        {
            // The effect is parented to the panel and kept so OnClose can destroy it.
            openEffect = Instantiate(effect, transform);
        }

        private bool OnMaskClicked(Message msg)
        {
            // While the display timer still runs, the click cancels it with its callback so the
            // items appear at once, and returns false without closing.
            if (!displayTimer.IsDone)
            {
                displayTimer.Cancel(useCallback: true);

                return false;
            }

            // Once the items are shown, a click removes the mask and camera effects, closes the
            // panel and returns true.
            UIManager.SetMask(false);
            UIManager.SetCameraEffects(false);
            UIManager.Instance.CloseWindow(this);

            return true;
        }
    }
}
