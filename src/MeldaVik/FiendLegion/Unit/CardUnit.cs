/*
 * Represents a card as a playable unit. The constructor ties it to its card data and the hand
 * card's DragDropCard, and Init wires the board object's display text, controller, stats and
 * effects from the Card. The board then calls OnBoard, MoveTo and Attack, which fire the card's
 * skill triggers and update mana and action flags. The UpdateAttack, UpdateHp and ShowDamage
 * overrides keep the ATK, HP and floating damage text in step. OnDead runs once per death unless
 * an on-dead skill leaves Hp non-zero, in which case the unit survives; otherwise it hides the
 * unit and reports it to BoardManager.
 */
using DigitalRuby.Tween;
using MeldaVik.AssetManagement;
using MeldaVik.Effects;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Controllers;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Skill;
using MeldaVik.Utility;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MeldaVik.FiendLegion.Unit
{
    public class CardUnit : UnitBase
    {
        // Instances
        Damage _damage;
        CardController _controller;

        TextMeshProUGUI _hpDisplay;
        TextMeshProUGUI _atkDisplay;

        public DragDropCard DragDropCard;
        public Effect DeathEffect;
        public bool NoMana;
        public bool DropBlocked;

        // Constructor
        public CardUnit(Card card, GameObject go)
        {
            // go may be null; then no DragDropCard is bound and the hand card's UI is not filled.
            Card = card;
            UnitGameObject = go;

            if (go)
            {
                DragDropCard = go.GetComponent<DragDropCard>();
                if (DragDropCard)
                {
                    DragDropCard.SetCard(card);
                    DragDropCard.SetCardUnit(this);
                }
            }
        }

        public CardUnit()
        {
        }

        public void SetArtwork(Sprite sprite)
        {
            _controller.artwork.sprite = sprite;
        }

        #region Overrided functions

        public override void Init(GameObject go)
        {
            base.Init(go);
            // Children are found by fixed paths under the unit object, so the prefab must keep the
            // piece_frame/Info hierarchy.
            _hpDisplay = GameObjectHelper.GetChildComponent<TextMeshProUGUI>(UnitGameObject, "piece_frame/Info/HP/Text");
            _atkDisplay = GameObjectHelper.GetChildComponent<TextMeshProUGUI>(UnitGameObject, "piece_frame/Info/ATK/Text");
            _damage = new Damage(GameObjectHelper.GetChild(UnitGameObject, "piece_frame/Info/Damage_Text"));

            _controller = UnitGameObject.GetComponent<CardController>();
            _controller.SetUnit(this);
            _controller.SetColour(PlayerManager.GetPlayerFromID(playerID).colour);

            // The immunity list is reused across repeated Init calls and refilled from the card
            // each time.
            if (immunity == null)
                immunity = new List<AttrType>();
            else
                immunity.Clear();

            unitID = MathHelper.GetUniqueInteger();
            // The unique ID keeps object names apart and is part of the tween keys in ShowDamage,
            // giving names such as "Imp 42 (P1)".
            UnitGameObject.name = Name + " " + unitID + " (P" + playerID + ")";
            HeightOffBoard = 0.02f;

            Hp = MaxHp;
            MoveCost = Card.MoveCost;
            Defence = Card.Defence;
            DamageMin = Card.DamageMin;
            DamageMax = Card.DamageMax;
            immunity.AddRange(Card.Immunity);
            // A card with no action skill, or whose action deals 0 damage, is made immune to Atk.
            if (Card.skills.Action == null || Card.skills.Action.damage == 0)
                immunity.Add(AttrType.Atk);

            // The card's own DeadEffect is assigned after the tier's deathEffect, so it wins when
            // both exist.
            if (Card.tier.deathEffect)
                DeathEffect = Card.tier.deathEffect;
            if (Card.DeadEffect)
                DeathEffect = Card.DeadEffect;
            CanHeal = Card.CanHeal;

            if (!Skills.Action)
            {
                CanAttack = false;
            }

            // The icon follows the sign: positive Atk uses the attack icon, and zero or negative
            // uses the heal icon.
            if (Atk > 0)
                _atkDisplay.transform.parent.GetComponent<Image>().sprite = _controller.attackIcon;
            else
                _atkDisplay.transform.parent.GetComponent<Image>().sprite = _controller.healIcon;
            UpdateAttack();

            // Passive Effect
            if (Card.passiveEffect)
                FXManager.Instance.AddEffectToPlay(
                    Card.passiveEffect,
                    effectsContainer.gameObject,
                    false,
                    null,
                    true);
        }

        public override void OnBoard()
        {
            IsOnBoard = true;
            HighlightOff();

            if (Skills.OnBoard)
                Skills.OnBoard.Trigger(this, null);

            // Spells play no placement effect; other cards prefer their own OnBoardEffect over the
            // tier's placeEffect.
            if (Card.Type != CardType.Spell)
            {
                if (Card.OnBoardEffect)
                    FXManager.Instance.AddEffectToPlay(
                        Card.OnBoardEffect, effectsContainer.gameObject,
                        false,
                        null,
                        Card.OnBoardEffect.attached);
                else if (Card.tier.placeEffect)
                    FXManager.Instance.AddEffectToPlay(
                        Card.tier.placeEffect,
                        effectsContainer.gameObject,
                        false,
                        null,
                        Card.tier.placeEffect.attached);
            }
        }

        public override void MoveTo(Vector3 position)
        {
            _controller.MoveTo(position);
            if (Skills.OnMove)
                Skills.OnMove.Trigger(this, null);
        }

        public override bool Attack(List<Cell> targetCells)
        {
            bool result = Skills.Action.Trigger(
                        this,
                        BoardManager.Instance.GetCellFromUnit(this),
                        targetCells,
                        null);

            // Mana is spent only when the action skill reports success.
            if (result)
            {
                GameManager.HideManaCost();
                // ActionManaCost is subtracted from the current player, so a cost of 2 becomes
                // ChangeMana(-2).
                GameManager.ChangeMana(
                    GameManager.CurPlayer,
                    -ActionManaCost);
                CanAttack = false;
                // The highlight is removed once the unit has neither an attack nor a move left.
                if (!CanAttack && !CanMove)
                    _controller.HighlightOff();
            }

            return result;
        }

        protected override void UpdateAttack()
        {
            if (_atkDisplay)
            {
                if (Skills.Action != null)
                {
                    _atkDisplay.text = Mathf.Abs(Atk).ToString();
                    // Colours compare magnitudes so heals count too: BaseAtk -2 with Atk -3 shows
                    // "3" in green.
                    if (Mathf.Abs(Atk) > Mathf.Abs(BaseAtk))
                        _atkDisplay.color = Color.green;
                    else if (Mathf.Abs(Atk) < Mathf.Abs(BaseAtk))
                        _atkDisplay.color = Color.red;
                    else
                        _atkDisplay.color = Color.white;
                }

                // The whole ATK frame is hidden when Atk is 0.
                _atkDisplay.transform.parent.gameObject.SetActive(Atk != 0);
            }
        }

        public override void UpdateHp(int value)
        {
            if (_hpDisplay)
            {
                _hpDisplay.text = value.ToString();
                // HP below MaxHp shows red. At MaxHp it is green only when MaxHp exceeds the
                // card's printed Hp, for example buffed to 7 from 5. A value above MaxHp keeps the
                // previous colour.
                if (value < MaxHp)
                    _hpDisplay.color = Color.red;
                else if (value == MaxHp)
                {
                    if (value > Card.Hp)
                        _hpDisplay.color = Color.green;
                    else
                        _hpDisplay.color = Color.white;
                }
            }
        }
        
        protected override void ShowDamage(int damage)
        {
            TextMeshProUGUI damageText = _damage.instance.GetComponent<TextMeshProUGUI>();

            _damage.Position = _damage.startPos;
            _damage.instance.transform.localScale = _damage.startScale;
            _damage.instance.SetActive(true);
            // Positive damage shows "-n" in red, and negative damage counts as a heal shown "+n"
            // in green.
            if (damage > 0)
            {
                damageText.text = "-" + damage;
                damageText.color = Color.red;
            }
            else if (damage < 0)
            {
                damageText.text = "+" + -damage;
                damageText.color = Color.green;
            }
            else
            {
                damageText.text = "0";
                damageText.color = Color.white;
            }
            // Over 0.6 s the text moves from startPos to endPos, while its scale grows from 0.8 to
            // 1.8 times startScale.
            _damage.instance.Tween("damage" + unitID, _damage.startPos, _damage.endPos, 0.6f, TweenScaleFunctions.QuadraticEaseOut, t2 =>
            {
                _damage.Position = t2.CurrentValue;
                _damage.instance.transform.localScale = _damage.startScale * (t2.CurrentProgress + 0.8f);
            });
            // Separately, alpha falls from 1 to 0 over 2 s, and the text is hidden once the fade
            // completes.
            _damage.instance.Tween("damage_alpha" + unitID, 0f, 1f, 2.0f, TweenScaleFunctions.Linear, t2 =>
            {
                Color colour = _damage.instance.GetComponent<TextMeshProUGUI>().color;
                colour.a = 1 - t2.CurrentProgress;
                _damage.instance.GetComponent<TextMeshProUGUI>().color = colour;
            }, t =>
            {
                _damage.instance.SetActive(false);
            });
        }

        public override void HighlightOn(HighlightType type)
        {
            _controller.HighlightOn(type);

            if (IsMine)
                _controller.artwork.color = Color.white;
        }

        public override void HighlightOff()
        {
            // Any exception from the controller calls is logged as a warning instead of
            // propagating.
            try
            {
                _controller.HighlightOff();
                HoverAttack(false);
            }
            catch
            {
                Debug.LogWarning(Name + ".Controller is null");
            }

            // Own units are greyed out only during their owner's turn.
            if (IsMine && _controller != null && GameManager.CurPlayer.playerID == playerID)
            {
                _controller.artwork.color = Color.grey;
            }
        }

        public override void HoverAttack(bool active)
        {
            if (_controller.attackHighlight)
            {
                if (active)
                {
                    // The icon follows the currently selected board unit, not this one. Positive
                    // Atk shows attack, negative shows heal, and zero shows debuff if its action
                    // affects enemies, otherwise buff.
                    if (BoardManager.CurUnit.Atk > 0)
                        _controller.attackHighlight.GetComponent<Image>().sprite = _controller.attackActionIcon;
                    else if (BoardManager.CurUnit.Atk < 0)
                        _controller.attackHighlight.GetComponent<Image>().sprite = _controller.healActionIcon;
                    else if (BoardManager.CurUnit.Skills.Action.AffectsEnemies)
                        _controller.attackHighlight.GetComponent<Image>().sprite = _controller.debuffActionIcon;
                    else
                        _controller.attackHighlight.GetComponent<Image>().sprite = _controller.buffActionIcon;
                }

                _controller.attackHighlight.SetActive(active);
            }
        }

        protected override void OnDead()
        {
            // The IsAlive check stops the death sequence from running twice.
            if (IsAlive)
            {
                IsAlive = false;
                if (Skills.OnDead)
                {
                    Skills.OnDead.Trigger(this, null);
                    // An on-dead skill that leaves Hp non-zero revives the unit and skips the rest
                    // of the death sequence.
                    if (Hp != 0)
                    {
                        IsAlive = true;
                        return;
                    }
                }

                CanAttack = false;
                CanMove = false;
                IsOnBoard = false;

                if (DeathEffect)
                    FXManager.Instance.AddEffectToPlay(
                        DeathEffect,
                        UnitGameObject,
                        false,
                        null,
                        false);

                Buff.ClearAll(this);

                UnitGameObject.SetActive(false);
                _damage.instance.SetActive(false);

                BoardManager.Instance.UnitDead(this);
                FXManager.Instance.CancelFx(effectsContainer);
            }
        }

        public void Block(bool block)
        {
            // Only cards of the main player's DropBlockType are affected, and DragDropCard must be
            // bound for the effect toggle to work.
            if (Card.Type == GameManager.MainPlayer.DropBlockType)
            {
                this.DropBlocked = block;
                this.DragDropCard.efxBlock.gameObject.SetActive(block);
            }
        }

        #endregion
    }
}
