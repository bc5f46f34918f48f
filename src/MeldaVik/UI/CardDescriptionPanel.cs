/*
 * Fills a card detail window from the card stored in DataManager under SelectedCard. It first
 * hides every stat row, each row being the parent object of its text field. It then chooses which
 * rows to show from the card's drop type, move value and action skill. SetAffects lists who the
 * action affects.
 */
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using TMPro;
using UnityEngine;

namespace MeldaVik.UI
{
    public class CardDescriptionPanel : UIWindow
    {
        private Delta deltaHandler;
        public Transform panel;

        public TextMeshProUGUI AtkRange;
        public TextMeshProUGUI DeadZone;
        public TextMeshProUGUI Movement;
        public TextMeshProUGUI FriendlyFire;
        public TextMeshProUGUI EffectArea;
        public TextMeshProUGUI DropArea;
        public override void OnOpen()
        {
            base.OnOpen();
            // This expects the stored value to be a Card. Any other value becomes null after the
            // cast, and the next property access fails.
            var card = DataManager.GetData(StaticStrings.SelectedCard) as Card;

            AtkRange.transform.parent.gameObject.SetActive(false);
            DeadZone.transform.parent.gameObject.SetActive(false);
            Movement.transform.parent.gameObject.SetActive(false);
            FriendlyFire.transform.parent.gameObject.SetActive(false);
            EffectArea.transform.parent.gameObject.SetActive(false);
            DropArea.transform.parent.gameObject.SetActive(false);
            // The drop-area text is chosen here for every card, but that row is shown only in the
            // target branch, for spells in the auto branch, and for any other drop type.
            if (card.DropArea == CardDropArea.EnemyTerritory)
            {
                DropArea.text = "Enenmy Territory";
            }
            else if (card.DropArea == CardDropArea.EntireBoard)
            {
                DropArea.text = "Entire Board";
            }
            else
            {
                DropArea.text = "Your Territory";
            }
            // Target cards read skills.Action without a presence check, so they must have an
            // action skill.
            if (card.DropType == CardDropType.Target)
            {
                SetAffects(card);
                EffectArea.transform.parent.gameObject.SetActive(true);
                DropArea.transform.parent.gameObject.SetActive(true);
                // Shows 1 + 3·R·(R+1) for action range R. The product R·(R+1) is always even, so
                // halving it is exact. Example: R = 2 gives 2·3/2·6 + 1 = 19, and R = 1 gives 7.
                EffectArea.text = (1 + card.skills.Action.Range*(card.skills.Action.Range + 1)/2 * 6).ToString();
            }
            else if (card.DropType == CardDropType.Auto)
            {
                // The movement row is visible only for Move ≥ 0, but its text is still written
                // below for negative values.
                if (card.Move >= 0)
                {
                    Movement.transform.parent.gameObject.SetActive(true);
                }
                if (card.Type == CardType.Spell)
                {
                    DropArea.transform.parent.gameObject.SetActive(true);
                    // Spells always show Your Territory here, replacing the text chosen above.
                    DropArea.text = "Your Territory";
                }
                // The attack range, dead zone and affects rows appear only when the Action skill
                // passes this check. The dead zone row appears only when Deadzone is above 0.
                if (card.skills.Action)
                {
                    AtkRange.transform.parent.gameObject.SetActive(true);
                    if (card.skills.Action.Deadzone > 0)
                    {
                        DeadZone.transform.parent.gameObject.SetActive(true);
                        DeadZone.text = card.skills.Action.Deadzone.ToString();
                    }
                    AtkRange.text = card.skills.Action.Range.ToString();
                    SetAffects(card);
                }
                Movement.text = card.Move.ToString();
            }
            else
            {
                DropArea.transform.parent.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Builds a comma-separated list of the targets the action affects, in a fixed order:
        /// Allies, Enemies, Self. Self is added when either AffectsSelf or SelfOperation is set.
        /// When no flag is set, the list holds only N/A.
        /// </summary>
        public void SetAffects(Card card)
        {
            FriendlyFire.transform.parent.gameObject.SetActive(true);
            var affects = new System.Collections.Generic.List<string>();
            if (card.skills.Action.AffectsAllies)
            {
                affects.Add("Allies");
            }
            if (card.skills.Action.AffectsEnemies)
            {
                affects.Add("Enemies");
            }
            if (card.skills.Action.AffectsSelf || card.skills.Action.SelfOperation)
            {
                affects.Add("Self");
            }
            if (affects.Count == 0)
            {
                affects.Add("N/A");
            }
            FriendlyFire.text = string.Join(", ", affects.ToArray());
        }
    }
}
