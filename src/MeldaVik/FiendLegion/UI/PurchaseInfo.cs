/*
 * Plain data holders. PurchaseInfo pairs a purchase type with an item id and a quantity. PackInfo
 * pairs a type and a currency with a purchase return string. Each constructor copies its arguments
 * into the matching fields.
 */
using MeldaVik.FiendLegion.Miscs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MeldaVik.FiendLegion.UI
{
    public struct PurchaseInfo
    {
        public int PurchaseType;
        public int ItemID;
        public int Quantity;

        public PurchaseInfo(int purchaseType, int itemID, int quantity) 
        {
            this.PurchaseType = purchaseType;
            this.ItemID = itemID;
            this.Quantity = quantity;
        }
    }

    public class PackInfo
    {
        public int Type;
        public int Currency;
        public string PurchaseReturn;

        public PackInfo(int type, int currency, string purchaseReturn)
        {
            Type = type;
            Currency = currency;
            PurchaseReturn = purchaseReturn;    
        }
    }
}
