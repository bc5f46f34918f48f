using System.Collections.Generic;
using System;
using UnityEngine;

namespace MeldaVik.FiendLegion.Items
{
   // This must be written in the UTF-8 character encoding for serialization etc.
   [Serializable()]
   public class Item
   {
      public ItemType Type; // Type/category
      public uint ItemID;
      public string Name;
      public uint Price;
      public CurrencyType Currency;
      public List<ItemSlot> ContentSlots;

      /// <summary>
      /// itemID is a ushort here, so IDs above 65535 cannot come through this constructor even
      /// though ItemID is a uint.
      /// </summary>
      public Item(ItemType type, ushort itemID, string name, uint price = 0, CurrencyType currency = CurrencyType.Null)
      {
         Type = type;
         ItemID = itemID;
         Name = name;
         Price = price;
         Currency = currency;
      }

      /// <summary>
      /// Adds the ItemSlots to the Item.
      /// </summary>
      /// <param name="slots"></param>
      public void AddSlots(List<ItemSlot> slots)
      {
         ContentSlots = slots;
      }

      /// <summary>
      /// Rolls one candidate per slot, in slot order. ContentSlots stays null until AddSlots runs,
      /// so calling this earlier throws.
      /// </summary>
      public List<ItemCandidate> GetContents()
      {
         List<ItemCandidate> contents = new List<ItemCandidate>();

         foreach (ItemSlot slot in ContentSlots)
         {
            ItemSet set = slot.GetItemSet();
            // A null set from GetItemSet throws here; a null candidate is added as it is.
            contents.Add(set.GetRandomItemFromSet());
         }

         return contents;
      }
   }

   [Serializable()]
   public class ItemSlot
   {
      // Every set has at least the chance to be chosen
      // Uint for weights because minimum value of 0 should exist for invalid slots etc.
      private uint SetWeight;

      public List<uint> SetWeights;
      public List<ItemSet> ItemSets;

      /// <summary>
      /// An ItemSlot that contains ItemSets and needs to be added to Items.
      /// </summary>
      /// <param name="itemSets"></param>
      /// <param name="setWeights"></param>
      public ItemSlot(List<ItemSet> itemSets, List<uint> setWeights)
      {
         this.ItemSets = itemSets;
         this.SetWeights = setWeights;

         foreach (uint weight in setWeights)
         {
            this.SetWeight += weight;
         }
      }


      public ItemSet GetItemSet()
      {
         uint previousBound = 0;
         uint lowerBound = 0;
         uint upperBound = 0;

         // "and less than the set weight, that's the drop weight above" => 0 - (SetWeight - 1)
         // Example: Set chances 25,50,25 (total) => 
         // 0-24: first set
         // 25-74: second set
         // 75-99: last set
         uint dropWeight = (uint)UnityEngine.Random.Range(0, (int)SetWeight);

         // Each set owns the half-open band from the sum of earlier weights up to that sum plus
         // its own weight; a zero weight gives an empty band that is never picked.
         for (int i = 0; i < ItemSets.Count; i++)
         {
            upperBound = previousBound + SetWeights[i];

            if ((dropWeight >= lowerBound) && (dropWeight < upperBound))
               return ItemSets[i];

            previousBound += SetWeights[i];
            lowerBound = previousBound;
         }

         // Reached when SetWeight is 0, because Range(0, 0) returns 0, or when SetWeights has more
         // entries than ItemSets.
         Debug.LogError("Random value did not satisfy any set weights: " + dropWeight);
         return null;
      }

   }

   [Serializable()]
   public class ItemSet
   {
      // Item combinations with equal weights will be perceived as 50/50 result no matter how much items are within the query
      // Item weights decide the pool sizes for each item (=> chance/probability)
      private uint ContentWeight;
      public List<ItemCandidate> Items;

      /// <summary>
      /// ItemSets store ItemCandidates and represent the content-pool for the associated ItemSlot.
      /// </summary>
      /// <param name="randomWeight"></param>
      public ItemSet(byte randomWeight = 10)
      {
         this.Items = new List<ItemCandidate>();
      }

      /// <summary>
      /// Keeps ContentWeight in step with Items; adding to Items directly skips the total.
      /// </summary>
      public void AddItem(ItemCandidate item)
      {
         this.Items.Add(item);
         this.ContentWeight += item.RandomWeight;
      }

      public void AddItems(List<ItemCandidate> items)
      {
         this.Items.AddRange(items);

         foreach (ItemCandidate item in items)
         {
            this.ContentWeight += item.RandomWeight;
         }
      }

      public ItemCandidate GetRandomItemFromSet()
      {
         uint previousBound = 0;
         uint lowerBound = 0;
         uint upperBound = 0;

         // Random.Range with int bounds excludes the max, so dropWeight runs from 0 to
         // ContentWeight - 1. Weights 10 and 30 give 0-9 to the first item and 10-39 to the
         // second.
         uint dropWeight = (uint)UnityEngine.Random.Range(0, (int)ContentWeight);

         for (int i = 0; i < Items.Count; i++)
         {
            upperBound = previousBound + Items[i].RandomWeight;

            if ((dropWeight >= lowerBound) && (dropWeight < upperBound))
               return Items[i];

            previousBound += Items[i].RandomWeight;
            lowerBound = previousBound;
         }

         Debug.LogError("Random value did not satisfy any item weights: " + dropWeight);
         return null;
      }
   }

   [Serializable()]
   public class ItemCandidate
   {
      public ItemType ItemType;
      public uint ItemID;
      public byte RandomWeight;
      public uint Quantity;

      public ItemCandidate(ItemType itemType, uint itemID, byte randomWeight = 10, uint quantity = 1)
      {
         ItemType = itemType;
         ItemID = itemID;
         RandomWeight = randomWeight;
         Quantity = quantity;
      }
   }
}
