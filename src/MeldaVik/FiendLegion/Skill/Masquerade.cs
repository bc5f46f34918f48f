/*
 * Disguises target units as one randomly drawn spell card from the deck; a single card is shared
 * by every target in the call. When GameManager.MyTurn is false, each unit is rebuilt from the
 * fake card but keeps its HP values and its original death effect. Otherwise only the artwork,
 * material and Move are copied, a transform effect may play, and the configured attribute
 * operation is applied to the unit.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.Effects;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.AssetManagement;

namespace MeldaVik.FiendLegion.Skill
{
    [CreateAssetMenu(menuName = "FiendLegion/Operation/Masquerade")]
    public class Masquerade : OperationBase
    {
        public Material material;
        public ChangeAttribute attribute;
        public Effect efxTransform;

        public override void Operate(UnitBase enforcer, SkillBase skill, List<Cell> cells, List<UnitBase> targets, object data = null)
        {
            var fakedCard = CardManager.GetRandomCardFromDeck(CardType.Spell);
            if (!GameManager.MyTurn)
            {
                foreach (var target in targets)
                {
                    // The HP values are read before Init so they can be written back after the
                    // card swap.
                    var curHp = target.Hp;
                    var maxHp = target.MaxHp;
                    // Every target must be a CardUnit; any other unit makes unit null here.
                    var unit = target as CardUnit;
                    var card = unit.Card;
                    unit.Card = fakedCard;
                    unit.Init(unit.UnitGameObject);
                    unit.Skills.ClearSkills();
                    unit.Hp = curHp;
                    unit.UpdateHp(fakedCard.Hp);
                    unit.MaxHp = maxHp;
                    unit.DamageMin = 1;
                    unit.DamageMax = 100;
                    unit.DeathEffect = card.DeadEffect;
                }
            }
            else
            {
                foreach (var target in targets)
                {
                    var unit = target as CardUnit;
                    unit.SetArtwork(fakedCard.UnitTexture);
                    unit.Controller.meshRenderer.material = material;
                    unit.Move = fakedCard.Move;
                    if (efxTransform != null)
                    {
                        FXManager.Instance.AddEffectToPlay(efxTransform, target.effectsContainer.gameObject, false, null, false);
                    }

                    // The unit is both the enforcer and the sole target, and no cells are passed.
                    attribute.Operate(unit, skill, null, new List<UnitBase>() { unit });
                }
            }
        }
    }
}
