/*
 * Floating status panel beside a unit that lists its buffs. UpdatePopup rebuilds the slot rows
 * from a buff list, merges stacked copies into one row, and grows the slot pool and panel height
 * as needed. ShowPopup then places the panel beside the unit on the side facing the screen centre
 * and raises the fade target. Update eases the canvas alpha toward that target each frame. Start
 * records the resting local position that ShowPopup offsets from.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Skill;
using Camera = UnityEngine.Camera;

namespace MeldaVik.UI
{
    public class UIUnitPopup : MonoBehaviour
    {
        private const int POPUP_FADE_SPEED = 12;
        /// <summary>
        /// Screen-space y range of the unit used to scale the vertical offset; 793 maps to 0 and
        /// 240 maps to 1.
        /// </summary>
        private const int POS_WTSP_Y_MAX = 793;
        private const int POS_WTSP_Y_MIN = 240;
        /// <summary>
        /// Panel height for one row; each further row adds POPUP_HEIGHT_INC.
        /// </summary>
        private const int POPUP_HEIGHT_BASE = 92;
        private const int POPUP_HEIGHT_INC = 50;

        private Vector3 origPos;
        private Vector3 wtsp;
        private float alphaTarget;
        private float yOffset;

        public CanvasGroup canvas;
        public RectTransform panel;
        public List<UIUnitPopupSlot> uiPopupSlots;

        private void Start()
        {
            origPos = transform.localPosition;

            canvas.alpha = 0;
            alphaTarget = 0;
        }

        void Update()
        {
            // Closes a fixed share of the gap per second: going from 0 toward 1 at 60 fps, the
            // first frame moves 12/60 = 0.2.
            canvas.alpha -= (canvas.alpha - alphaTarget) * POPUP_FADE_SPEED * Time.deltaTime;
        }

        public void ShowPopup()
        {
            alphaTarget = 1;
            wtsp = Camera.main.WorldToScreenPoint(transform.parent.position);
            // Starts at 1 and drops by one per active slot, so one row gives 0 and three rows give
            // -2.
            yOffset = 1;
            foreach (UIUnitPopupSlot popupSlot in uiPopupSlots)
            {
                if (popupSlot.gameObject.activeSelf)
                {
                    yOffset -= 1;
                }
            }

            // Units on the right half of the screen get the panel on their left, and the reverse.
            int direction = wtsp.x > Screen.width / 2 ? -1 : 1;
            // For example, wtsp.y 516.5 gives (516.5-793)/(240-793) = 0.5; y values outside the
            // range extrapolate beyond 0..1.
            float offset = (wtsp.y - POS_WTSP_Y_MAX) / (POS_WTSP_Y_MIN - POS_WTSP_Y_MAX);
            // The horizontal shift grows with panel width, so a 208-wide panel moves 0.8 + 2 = 2.8
            // units. Vertically, three rows with offset 0.5 raise the panel by 2·0.5 = 1 unit.
            transform.localPosition = (origPos + new Vector3((0.8f + (panel.rect.width - 8) / 100) * direction, -yOffset * offset, 0));
        }

        public void HidePopup()
        {
            alphaTarget = 0;
        }

        public void AlignToCamera(Transform t)
        {
            // Only the x rotation is copied from t; y and z keep this object's own values.
            Vector3 angle = transform.localEulerAngles;
            angle.x = t.localEulerAngles.x;
            transform.localEulerAngles = angle;
        }

        /// <summary>
        /// Clones the first slot, so the list must hold at least one. Each copy is placed one unit
        /// lower per existing slot and named slot_01, slot_02 and so on from the count.
        /// </summary>
        public UIUnitPopupSlot AddSlot()
        {
            UIUnitPopupSlot newPopupSlot = Instantiate(uiPopupSlots[0], uiPopupSlots[0].transform.parent);
            newPopupSlot.transform.localPosition -= new Vector3(0, uiPopupSlots.Count, 0);
            newPopupSlot.name = "slot_" + uiPopupSlots.Count.ToString("D2");
            uiPopupSlots.Add(newPopupSlot);

            return newPopupSlot;
        }

        public void UpdatePopup(List<Buff> buffs)
        {
            foreach (UIUnitPopupSlot popupSlot in uiPopupSlots)
            {
                popupSlot.gameObject.SetActive(false);
            }

            int numberOfBuffs = buffs.Count;
            if (numberOfBuffs > 0)
            {
                int index, offset;
                string cTitle, cDescription, cDuration, sign;
                List<Buff> buffCounted = new List<Buff>();
                Color cColour = Color.white;
                ChangeAttribute attr;
                // Counts skipped duplicate buffs so that index packs the shown rows without gaps.
                byte doubleCounter = 0;
                for (int i = 0; i < numberOfBuffs; i++)
                {
                    bool shouldContinue = false;
                    foreach (Buff b in buffCounted)
                    {
                        // A buff that matches an already-shown stack by attribute name and
                        // remaining duration has been folded into that row's count.
                        if (b.attribute.name == buffs[i].attribute.name
                        && b.duration == buffs[i].duration)
                        {
                            doubleCounter++;
                            shouldContinue = true;
                            break;
                        }
                    }

                    if (shouldContinue)
                    {
                        continue;
                    }

                    // Index rises by at most one per shown buff, so a single AddSlot below keeps
                    // it in range.
                    index = i - doubleCounter;
                    attr = buffs[i].attribute;
                    // Falls back to attr.name when Name is empty.
                    if (attr.Name == string.Empty)
                    {
                        cTitle = attr.name;
                    }
                    else
                    {
                        cTitle = attr.Name;
                    }

                    byte count = Buff.CountBuffs(buffs, buffs[i]);
                    if (count > 1)
                    {
                        // Only stacked buffs are recorded, so their later copies are skipped.
                        buffCounted.Add(buffs[i]);
                        cTitle += " (" + count + ")";
                    }

                    if (attr.StatusType == StatusType.Buff)
                    {
                        cColour = Color.green;
                    }
                    else if (attr.StatusType == StatusType.Debuff)
                    {
                        cColour = Color.red;
                    }
                    else
                    {
                        cColour = Color.yellow;
                    }

                    sign = string.Empty;
                    offset = 0;
                    // Flat offsets scale linearly with stack size (offset 5, count 3 gives +15);
                    // otherwise a ratio compounds (ratio 2, count 3 gives x8, truncated to int).
                    if (attr.Offset != 0)
                    {
                        offset = attr.Offset * count;
                        if (attr.Offset > 0)
                        {
                            sign = "+";
                        }
                    }
                    else if (attr.Ratio != 1)
                    {
                        offset = (int)Mathf.Pow(attr.Ratio, count);
                        sign = "x";
                    }
                    // attr.description receives the sign as {0} and the amount as {1}.
                    cDescription = string.Format(attr.description, sign, offset);

                    if (attr.DescriptionOverride.Length > 0)
                    {
                        cDescription = attr.DescriptionOverride;
                    }

                    if (index >= uiPopupSlots.Count)
                    {
                        AddSlot();
                    }

                    cDuration = string.Empty;
                    if (attr.Turns > 0)
                    {
                        // Remaining duration is rounded up and shown as, for example, 3T, only for
                        // attributes that have turns.
                        cDuration = Mathf.CeilToInt(buffs[i].duration) + "T";
                    }
                    uiPopupSlots[index].UpdateSlot(cTitle, cDuration, cDescription, cColour);
                    uiPopupSlots[index].gameObject.SetActive(true);
                }
                // Height comes from the number of shown rows: three rows give 92 + 50·2 = 192.
                panel.sizeDelta = new Vector2(panel.rect.width, POPUP_HEIGHT_BASE + POPUP_HEIGHT_INC * (numberOfBuffs - doubleCounter - 1));
            }
        }
    }
}
