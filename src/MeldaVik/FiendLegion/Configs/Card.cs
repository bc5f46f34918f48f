/*
 * Holds the design data for one card as a ScriptableObject: stats, art, effects, skills and hero
 * settings. GetDescription builds the rules text from whichever skills are set. Action skills are
 * tagged [A] and trigger skills [P], and bold tags are removed for spells. GetUniqueCost folds
 * mana, tier, weight and ID into one sortable number.
 */
using System.Collections.Generic;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Skill;
using MeldaVik.Effects;
using UnityEngine;

namespace MeldaVik.FiendLegion.Configs
{
    public class Card : ScriptableObject
    {
        public CardOffset Offset;
        /// <summary>
        /// Holds position and scale offsets for the card's sprite in hand and as a unit.
        /// CardController applies UnitPos and UnitScale when it shows the sprite on a unit.
        /// </summary>
        [System.Serializable]
        public class CardOffset
        {
            public Vector2 CardPos = new Vector2(0, 0);
            public Vector2 UnitPos = new Vector2(0, 0);
            public float CardScale = 1;
            public float UnitScale = 1;
        }
        
        public ushort cardID;
        public string Name;
        public CardType Type;
        public CardDropType DropType;
        public CardDropArea DropArea;
        public CardTier tier;
        [Range(0f, 100f)]
        public byte ProbabilityWeight;

        /// <summary>
        /// For example, a tier with slotRequirement 3 gives a weight of 2.
        /// </summary>
        public byte DeckSlotWeight => (byte)(tier.slotRequirement - 1);

        [Header("Stats")]
        public byte Hp;

        [Range(0, 10)]
        public byte ManaCost;

        [Range(-1, 6)]
        public sbyte Move;

        [Range(1, 100)]
        public byte DamageMax = 100;

        [Range(1, 100)]
        public byte DamageMin = 1;

        [Range(-3, 3)]
        public sbyte Defence;

        [Range(0, 6)]
        public sbyte MoveCost = 1;

        public List<AttrType> Immunity;
        [Header("Animation")]
        public AnimationClip moveAnimation;

        [Header("Art")]
        public Sprite HandTexture;
        public Sprite DeckSprite;
        public Sprite UnitTexture;
        public Mesh unitMesh;
        
        public Material unitMaterial;

        [Header("Effects")]
        public Effect passiveEffect;
        public Effect OnBoardEffect;
        public Effect DeadEffect;


        [Tooltip("Hides spell OnBoardEffects from the opponent. Useful for deceitful spells such as Trap and Masquerade.")]
        public bool HideOnBoardFX = false;

        [Header("Skills")]
        public OperationAreaBase MoveArea;

        public SkillType DisplayRadius;
        public SkillSet skills;

        [Header("Hero")]
        public SkillBase power;
        public byte energyLimit;
        public GameObject powerEffect;
        public HeroSkillSet skillSet;

        public ushort hirePrice;


        [Header("Misc")]
        public bool CanHeal = true;
        public bool Unlocked = true;

        public string GetDescription()
        {
            string description = string.Empty;

            // The action skill is listed only when its description is non-empty. Passive skills
            // are listed whenever they are set.
            if (skills.Action && skills.Action.Description != string.Empty)
            {
                description = description + GetEmphasisedName(skills.Action.Name) + " [A]: " + skills.Action.Description + "\n";
            }


            if (skills.OnStartTurn)
            {
                description = description + GetEmphasisedName(skills.OnStartTurn.Name) + " [P]: " + skills.OnStartTurn.Description + "\n";
            }
            if (skills.OnMove)
            {
                description = description + GetEmphasisedName(skills.OnMove.Name) + " [P]: " + skills.OnMove.Description + "\n";
            }
            if (skills.OnAttacked)
            {
                description = description + GetEmphasisedName(skills.OnAttacked.Name) + " [P]: " + skills.OnAttacked.Description + "\n";
            }
            if (skills.OnDead)
            {
                description = description + GetEmphasisedName(skills.OnDead.Name) + " [P]: " + skills.OnDead.Description + "\n";
            }
            if (skills.OnBoard)
            {
                description = description + GetEmphasisedName(skills.OnBoard.Name) + " [P]: " + skills.OnBoard.Description + "\n";
            }
            // Group comes last and, unlike the other entries, adds no trailing newline.
            if (skills.Group)
            {
                description = description + GetEmphasisedName(skills.Group.Name) + " [P]: " + skills.Group.Description;
            }
            if (Type == CardType.Spell) //Skip button's bolding in deck manager
            {
                // Each pass cuts from the first opening bold tag to ten characters past the first
                // closing tag, and repeats until no opening tag remains.
                while (description.Contains("<b>"))
                {
                    var start = description.IndexOf("<b>");
                    var end = description.IndexOf("</b>") + 10;
                    description = description.Remove(start, end - start);
                }
            }

            return description;

        }

        string GetEmphasisedName(string str)
        {
            return $"<b>{str}</b>";
        }

        public float GetUniqueCost()
        {
            // Mana carries the largest weight, and the smaller terms separate cards with equal
            // mana. For example, mana 3, tier level 2, weight 50 and ID 42 give 300 + 20 + 5 +
            // 0.042 = 325.042.
            float cost = 0;
            cost += (ManaCost * 100);
            cost += (byte)(tier.level - 1) * 20;
            cost += ProbabilityWeight / 10f;
            cost += cardID / 1000f;
            return cost;
        }
    }
}
