using System.Collections.Generic;
using Billing;
using MeldaVik.AssetManagement;
using MeldaVik.FiendLegion.Items;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.UI;
using MeldaVik.UI;

namespace MeldaVik.FiendLegion.Managers
{
    // The project's side of the store: the real-money products as the billing service lists them, and buying one.
    // A paid product's coins are asked of the game server, whose Purchase answer the shop applies; an unpaid one grants nothing.
    public static class PurchaseManager
    {
        public static readonly List<string> itemID = new List<string>();
        public static readonly List<ShopRefreshMessage> shopData = new List<ShopRefreshMessage>();
        private static readonly Dictionary<string, uint> _coins = new Dictionary<string, uint> { { "coins.small", 1000 }, { "coins.large", 6000 } };

        static PurchaseManager()
        {
            foreach (BillingProduct product in BillingService.Products)
            {
                shopData.Add(new ShopRefreshMessage((byte)itemID.Count, product.Title, product.Description, product.Price));
                itemID.Add(product.ID);
            }
        }

        public static void BuyProductID(string productID)
        {
            if (!BillingService.Purchase(productID))
            {
                UIManager.Instance.LoadAndOpenWindow(StaticStrings.UIPrefab + LocalizationManager.SystemLanguage + "/" + StaticStrings.GetFilePath(FilePath.UI_ConfirmPanel), new PopupArgs("The payment was not completed: nothing was bought.", PopupArgs.ACCEPT));
                return;
            }

            List<Item> items = new List<Item> { new Item(ItemType.Currency, (ushort)CurrencyType.Coins, productID) };
            NetworkManager.SendNetWorkMessage(new ItemMessage(items, new List<uint> { _coins[productID] }), NetworkMessageType.Purchase);
        }
    }
}
