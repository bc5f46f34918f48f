/*
 * Builds one colour slot for each PlayerColour value by cloning a template slot under the
 * template's parent, giving each clone its enum value and its colour from PlayerManager. On
 * opening, the slot that matches the main player's colour is highlighted and all the others are
 * unhighlighted. Init must run before OnOpen, or the slot list is empty.
 */
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using System.Collections.Generic;
using MeldaVik.UI;
using UnityEngine;
using System;

namespace MeldaVik.FiendLegion.UI
{
    public class UIColourPopup : UIWindow
    {
        public UIColourSlot colourSlot;
        private List<UIColourSlot> colourSlots = new List<UIColourSlot>();

        public override void Init()
        {
            base.Init();
            // Casting the index to PlayerColour assumes the enum values run from 0 to count−1
            // without gaps.
            for (int i = 0; i < Enum.GetNames(typeof(PlayerColour)).Length; i++)
            {
                UIColourSlot slot = Instantiate<UIColourSlot>(colourSlot, colourSlot.transform.parent);
                slot.SetColour((PlayerColour)i, PlayerManager.GetColour((PlayerColour)i));
                colourSlots.Add(slot);
            }
            // The template is hidden after cloning, so only the clones show.
            colourSlot.gameObject.SetActive(false);
        }

        public override void OnOpen(object message)
        {
            base.OnOpen(message);
            foreach (var slot in colourSlots)
            {
                if (slot.playerColour == PlayerManager.MainPlayerEntity.colour)
                {
                    slot.highlight.gameObject.SetActive(true);
                }
                else
                {
                    slot.highlight.gameObject.SetActive(false);
                }
            }
        }
    }
}
