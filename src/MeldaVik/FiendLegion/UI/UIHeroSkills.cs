/*
 * Shows one hero's portrait, power, stats and skill list, letting an owned hero equip a skill and
 * an unowned one be hired. OnOpen registers network handlers and passes the looked-up hero to
 * SetHero, which rebuilds the skill slots from a template and sets the shared state: level,
 * ownedHero, the equipped currentSkill and the highlighted selectedSkill. Slot clicks go to
 * SelectSkill, and ConfirmSkill stores the choice on the player and sends it to the server.
 * HireHero sends a purchase and OnHeroHired applies the reply.
 */
using System.Collections.Generic;
using MeldaVik.AssetManagement;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Entity;
using MeldaVik.FiendLegion.Items;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Skill;
using MeldaVik.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MeldaVik.FiendLegion.UI
{
    public class UIHeroSkills : UIWindow
    {
        /// <summary>
        /// Clones of skillSlot made by SetHero, destroyed and rebuilt each time a hero is shown.
        /// </summary>
        private readonly List<HeroSkillSlot> slots = new List<HeroSkillSlot>();
        private Card viewedHero;
        /// <summary>
        /// 1-based index of the highlighted slot; SetHero resets it to 0 so its closing SelectSkill
        /// call is not skipped by the equality guard.
        /// </summary>
        private byte selectedSkill;
        private byte currentSkill;
        /// <summary>
        /// Card ID of the viewed hero when owned, otherwise 0; SelectSkill only enables equipping
        /// when it is above 0.
        /// </summary>
        private ushort ownedHero;
        private int level;
        public UnityEngine.UI.Button btnEquip;

        /// <summary>
        /// Template slot; SetHero activates it while cloning so the clones start active, then hides
        /// it again.
        /// </summary>
        public GameObject skillSlot;
        public PlayerExp config;

        public TextMeshProUGUI skillName;
        public TextMeshProUGUI skillDesc;

        public TextMeshProUGUI heroTitle;
        public TextMeshProUGUI heroXP;
        public TextMeshProUGUI heroLevel;
        public Image heroLevelBar;
        public Image heroDisplay;

        public TextMeshProUGUI powerName;
        public TextMeshProUGUI powerDesc;

        public TextMeshProUGUI attrHealth;
        public TextMeshProUGUI attrDamage;
        public TextMeshProUGUI attrRange;
        public TextMeshProUGUI attrDeadZone;
        public TextMeshProUGUI attrMovement;
        public TextMeshProUGUI attrTerritory;

        public GameObject hireContainer;
        public Button hireButton;
        public TextMeshProUGUI hirePriceText;

        /// <summary>
        /// Price colour saved just before it turns red, restored once the player can afford the
        /// hero again.
        /// </summary>
        private Color origPriceTextColour;

        public override void Init()
        {
            base.Init();
        }

        public override void OnOpen(object message)
        {
            base.OnOpen(message);
            AddHandlers();

            List<int> messageData = message as List<int>;
            Card heroCfg = AssetManager.Heroes[(ushort)messageData[0]];

            SetHero(heroCfg);
        }

        private void AddHandlers()
        {
            NetworkManager.AddHandler(NetworkMessageType.Hero, OnSkillSelected);
            NetworkManager.AddHandler(NetworkMessageType.Purchase, OnHeroHired);
        }

        private void RemoveHandlers()
        {
            NetworkManager.RemoveHandler(NetworkMessageType.Hero, OnSkillSelected);
            NetworkManager.RemoveHandler(NetworkMessageType.Purchase, OnHeroHired);
        }

        public void SetHero(Card hero)
        {
            viewedHero = hero;
            foreach (HeroSkillSlot slot in slots)
            {
                Destroy(slot.gameObject);
            }
            slots.Clear();
            skillSlot.SetActive(true);

            selectedSkill = 0;
            currentSkill = 1;

            TextMeshProHelper.Localize(heroTitle, hero.Name);
            heroDisplay.sprite = hero.UnitTexture;

            TextMeshProHelper.Localize(powerName, hero.power.Name);
            TextMeshProHelper.Localize(powerDesc, hero.power.Description);

            PlayerEntity player = PlayerManager.MainPlayerEntity;
            if (player.OwnsHero(hero.cardID))
            {
                HeroEntity owned = player.Heroes[hero.cardID];
                int currXP = config.GetRelativeExp(owned.XP);
                int reqXP = config.GetExpReq(config.GetLevelFromTotalExp(owned.XP));
                level = config.GetLevelFromTotalExp(owned.XP);

                ownedHero = hero.cardID;
                currentSkill = player.Heroes[ownedHero].Skill;

                // Set the UI elements
                heroLevelBar.fillAmount = (float)currXP / reqXP;
                // With currXP 30 and reqXP 100 the bar is 0.3 full and the label reads "30 / 100".
                heroXP.text = $"{currXP} / {reqXP}";

                hireContainer.SetActive(false);
            }
            else
            {
                // Unowned heroes show level 1 and an empty bar against config.expRate, and
                // ownedHero 0 keeps the equip button off.
                level = 1;
                ownedHero = 0;
                heroLevelBar.fillAmount = 0;
                heroXP.text = $"{0} / {config.expRate}";

                hireContainer.SetActive(true);
                hirePriceText.text = hero.hirePrice.ToString();

                // The colour only swaps when the button's interactable state changes, so the saved
                // colour is taken from the normal text and never overwritten with red by a repeat
                // call.
                if (player.Shards < hero.hirePrice && hireButton.interactable)
                {
                    hireButton.interactable = false;
                    origPriceTextColour = hirePriceText.color;
                    hirePriceText.color = Color.red;
                }
                else if (player.Shards >= hero.hirePrice && !hireButton.interactable)
                {
                    hireButton.interactable = true;
                    hirePriceText.color = origPriceTextColour;
                }
            }

            heroLevel.text = level.ToString();
            ////Attributes
            attrHealth.text = hero.Hp.ToString();
            // Stats come from the equipped skill, shifting the 1-based currentSkill to a 0-based
            // list index; with no skill set these labels are set to null.
            attrDamage.text = hero.skillSet?.skills[currentSkill - 1].skill.damage.ToString();
            attrRange.text = hero.skillSet?.skills[currentSkill - 1].skill.Range.ToString();
            attrDeadZone.text = hero.skillSet?.skills[currentSkill - 1].skill.Deadzone.ToString();
            attrMovement.text = hero.Move.ToString();
            attrTerritory.text = "2";

            if (hero.skillSet != null)
            {
                byte index = 0;
                // Populate skill slots

                foreach (HeroSkillSet.HeroSkill skillPack in hero.skillSet.skills)
                {
                    HeroSkillSlot slot = Instantiate(skillSlot, skillSlot.transform.parent).GetComponent<HeroSkillSlot>();
                    slots.Add(slot);
                    slot.skill = skillPack;
                    // slot is declared inside the loop, so each listener captures its own slot and
                    // selects that slot's index.
                    slot.index = ++index;
                    //set onclick listener
                    slot.button.onClick.AddListener(() =>
                    {
                        SelectSkill(slot.index);
                    });
                    slot.image.sprite = skillPack.icon;
                    // A skill needing level 5 on a level 3 hero shows the lock overlay and the
                    // label "Lv 5".
                    if (skillPack.levelRequirement > level)
                    {
                        slot.locked.SetActive(true);
                        slot.level.text = "Lv " + skillPack.levelRequirement;
                    }
                }
                //Select skill
                SelectSkill(currentSkill);
                // The equipped skill is already active, so equipping stays off; this also holds if
                // SelectSkill returned early.
                btnEquip.interactable = false;
            }

            skillSlot.SetActive(false);
        }

        public void HireHero()
        {
            // One Shards-priced item for the viewed hero, paired with a single cost entry of 1;
            // the answer arrives in OnHeroHired.
            Item item = new Item(ItemType.Hero, viewedHero.cardID, viewedHero.Name, viewedHero.hirePrice, CurrencyType.Shards);

            List<Item> items = new List<Item>
            {
                item
            };

            List<uint> costs = new List<uint>
            {
                1
            };

            NetworkManager.SendNetWorkMessage(new ItemMessage(items, costs), NetworkMessageType.Purchase);
        }

        /// <summary>
        /// Only reply code 1 is acted on: each purchased hero is added, the summed costs are taken
        /// from Shards, e.g. costs 300 and 200 remove 500, and a HeroRefreshMessage is posted
        /// afterwards.
        /// </summary>
        private void OnHeroHired(string returnData)
        {
            PurchaseReturnMessage data = JsonUtility.FromJson<PurchaseReturnMessage>(returnData);
            if (data.Code == 1)
            {
                hireContainer.SetActive(false);

                uint finalCost = 0;
                foreach (uint cost in data.Costs)
                {
                    finalCost += cost;
                }

                PlayerEntity player = PlayerManager.MainPlayerEntity;
                foreach (Item item in data.Items)
                {
                    player.AddHero(PlayerManager.GetHeroConfigFromID((ushort)item.ItemID));
                }

                player.Shards -= finalCost;
                MessagingSystem.MessageManager.AddMessage(new Messages.HeroRefreshMessage());
            }
        }

        /// <summary>
        /// Writes selectedSkill to the player's hero, sends it to the server, then moves the
        /// selected marker to the newly equipped slot; it relies on SelectSkill enabling the button
        /// only for an owned hero.
        /// </summary>
        public void ConfirmSkill()
        {
            PlayerEntity player = PlayerManager.MainPlayerEntity;
            player.Heroes[ownedHero].Skill = selectedSkill;
            currentSkill = selectedSkill;

            NetworkManager.SendNetWorkMessage(
                    new HeroInfo(3, ownedHero, 0, selectedSkill),
                    NetworkMessageType.Hero);

            btnEquip.interactable = false;
            foreach (HeroSkillSlot slot in slots)
            {
                slot.selected.SetActive(false);
            }
            HeroSkillSlot s = GetSlot(currentSkill);
            s.selected.SetActive(true);
        }

        /// <summary>
        /// Clears every button's normal colour and makes the clicked one white, shows its name and
        /// description, and shows the selected marker only if it is the equipped skill.
        /// </summary>
        public void SelectSkill(int index)
        {
            if (selectedSkill == index)
                return;
            selectedSkill = (byte)index;
            HeroSkillSlot slot = GetSlot(index);

            if (slot == null)
            {
                Debug.LogWarning("Invalid skill selected");
                return;
            }

            foreach (HeroSkillSlot s in slots) //Deselect all skills and show skill selected button
            {
                ColorBlock color = s.button.colors;
                color.normalColor = Color.clear;
                s.button.colors = color;
            }

            ColorBlock selectedColours = slot.button.colors;
            selectedColours.normalColor = Color.white;
            slot.button.colors = selectedColours;

            slot.selected.SetActive(currentSkill == index);
            //skill Desc

            TextMeshProHelper.Localize(skillName, GetSlot(index).skill.skill.Name);
            TextMeshProHelper.Localize(skillDesc, GetSlot(index).skill.skill.Description);
            // Equipping needs an owned hero, a met level requirement and a skill not already
            // equipped; an owned level 4 hero clicking a level 5 skill keeps the button off.
            btnEquip.interactable = ownedHero > 0 && slot.skill.levelRequirement <= level && currentSkill != index;
        }

        private HeroSkillSlot GetSlot(int index)
        {
            foreach (HeroSkillSlot slot in slots)
            {
                if (slot.index == index)
                {
                    return slot;
                }
            }
            return null;
        }

        public void OnSkillSelected(string returnData)
        {
            HeroReturnData data = JsonUtility.FromJson<HeroReturnData>(returnData);
        }

        /// <summary>
        /// Removing the handlers added in OnOpen stops a closed window from reacting to hero and
        /// purchase replies.
        /// </summary>
        public override void OnClose()
        {
            base.OnClose();
            RemoveHandlers();
        }
    }
}
