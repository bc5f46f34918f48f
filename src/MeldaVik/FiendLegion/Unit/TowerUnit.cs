/*
 * Represents a player's tower on the board: a unit driven through a TowerController, with hit
 * points and immunities taken from a tower config shared by every instance. Init must run before
 * SetHero, because SetHero writes into the controller and the SkillSet that Init creates. SetHero
 * gives the tower its hero's look and at most one skill, which decides how Attack, the board
 * triggers and the group-skill list treat it. ActivatePower fires the card's power, takes energy
 * from the owner and shows a timed UI effect. The tower's death posts a loss for its owner.
 */
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Controllers;
using MeldaVik.FiendLegion.Entity;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.AssetManagement;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Skill;
using MeldaVik.MessagingSystem;
using MeldaVik.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MeldaVik.FiendLegion.Unit {
    public class TowerUnit : UnitBase {
        private TowerController _controller;

        /// <summary>
        /// Loaded once for the type and read by every tower, so changes to this object affect all
        /// of them.
        /// </summary>
        public static Tower TowerConfig = AssetManager.Instance.GetResource<Tower>(StaticStrings.GetFilePath(FilePath.Tower));
        private OperationAreaBase controlArea;
        private byte controlRange;
        public byte energy;
        private GameObject _fx;

        public TowerUnit() {
        }

        public override void Init(GameObject go) {
            base.Init(go);
            _controller = UnitGameObject.GetComponent<TowerController>();
            _controller.SetUnit(this);
            _controller.SetColour(PlayerManager.GetPlayerFromID(playerID).colour);
            MaxHp = TowerConfig.Hp;
            Hp = MaxHp;
            _fx = GameObjectHelper.GetChild(UnitGameObject, "TowerHighlight");
            buffs = new List<Buff>();
            Skills = new SkillSet();
            CanHeal = false;
            // A fresh list is filled with copies of the config's entries, so changing one tower's
            // immunities leaves the shared config list as it is.
            immunity = new List<AttrType>();
            immunity.AddRange(TowerConfig.immunity);
            HeightOffBoard = 0.02f;
        }

        public void SetFaceTarget(GameObject go) {
            _controller.SetFaceTarget(go);
        }

        public void SetHero(HeroEntity hero) {
            Card = hero.Config;
            _controller.towerMesh.mesh = Card.unitMesh;
            _controller.towerMeshRenderer.sharedMaterial = Card.unitMaterial;
            _controller.SetGrowth(hero.XP);
            // hero.Skill is a one-based index in which 0 means no skill, e.g. Skill 2 picks
            // skills[1]. Only the slot matching the skill's type is filled; a type not listed here
            // fills no slot, but SetSkills and SetDisplayRadius still run.
            if(hero.Skill > 0) {
                var skill = hero.Config.skillSet.skills[hero.Skill - 1];
                if(skill.type == SkillType.Action) {
                    Skills.Action = skill.skill as ActiveSkill;
                    // A tower's attack value is the damage of its action skill.
                    Atk = Skills.Action.damage;
                } else if(skill.type == SkillType.Group) {
                    Skills.Group = skill.skill as PassiveSkill;
                    // Registers this tower in the board's list of group-skill holders.
                    BoardManager.GroupSkillsOnBoard.Add(this);
                } else if(skill.type == SkillType.OnAttacked) {
                    Skills.OnAttacked = skill.skill as PassiveSkill;
                } else if(skill.type == SkillType.OnBoard) {
                    Skills.OnBoard = skill.skill as PassiveSkill;
                } else if(skill.type == SkillType.OnDead) {
                    Skills.OnDead = skill.skill as PassiveSkill;
                } else if(skill.type == SkillType.OnMove) {
                    Skills.OnMove = skill.skill as PassiveSkill;
                } else if(skill.type == SkillType.OnStartTurn) {
                    Skills.OnStartTurn = skill.skill as PassiveSkill;
                }
                Skills.SetSkills(Skills);
                SetDisplayRadius();
            }
            // The passive effect is spawned under the hero transform whether or not the hero has a
            // skill.
            if(Card.passiveEffect) {
                GameObject.Instantiate(Card.passiveEffect.Prefab, _controller.hero);
            }
        }
        public void Rotate(Vector3 angle) {
            _controller.Rotate(angle);
        }
        public override void OnBoard() {
            IsOnBoard = true;
            if(Skills.OnBoard) {
                Skills.OnBoard.Trigger(this, null);
            }
        }
        public override void OnAttacked(UnitBase attacker, int damage) {
            base.OnAttacked(attacker, damage);
            FXManager.Instance.AddEffectToPlay(TowerConfig.HitEffect, UnitGameObject);
        }

        public void SetControlArea(OperationAreaBase op, byte range) {
            controlArea = op;
            controlRange = range;
        }
        /// <summary>
        /// Control areas are recomputed after the move because GetControlArea measures from the
        /// tower's current cell.
        /// </summary>
        public override void MoveTo(Vector3 position) {
            _controller.MoveTo(position);
            BoardManager.UpdateControlArea();
        }
        /// <summary>
        /// SetControlArea must have been called first, since this reads the stored area and range.
        /// </summary>
        public List<Cell> GetControlArea() {
            return controlArea.GetPossibleCells(BoardManager.Instance.GetCellFromUnit(this), controlRange);
        }

        public void StartActive() {
            Position = _controller.DeltaHandler.targetPos;
            CanMove = true;
        }

        protected override void OnDead() {
            // The loss status is posted for the tower's owner.
            PlayerStatusMessage msg = new PlayerStatusMessage(playerID, PlayerStatus.Loss);
            MessageManager.AddMessage(msg);
        }

        public override void UpdateHp(int value) {
            // Only passes the value and MaxHp to the owner's UI side; Hp itself is not assigned
            // here.
            GameManager.UpdateTowerHp(PlayerManager.GetPlayerFromID(playerID).UISide, value, MaxHp);
        }

        protected override void UpdateAttack() {
        }

        protected override void ShowDamage(int damage) {
        }
        public void Summon(Cell cell) {
            _controller.Summon(cell);
        }

        public override void HighlightOn(HighlightType type) {
            if(_fx != null) {
                _fx.SetActive(true);
                // The tower is registered with the board only when the highlight child exists.
                BoardManager.Instance.AddToHighlighted(this);
            }
        }

        public override void HighlightOff() {
            if(_fx != null) {
                _fx.SetActive(false);
            }
            HoverAttack(false);
        }

        public override void HoverAttack(bool active) {
            if(_controller.attackHighlight) {
                _controller.attackHighlight.SetActive(active);
            }
        }

        public override bool Attack(List<Cell> targetCells) {
            // Relies on SetHero having put an action skill in Skills.Action.
            bool success = Skills.Action.Trigger(this, BoardManager.Instance.GetCellFromUnit(this), targetCells);
            if(success) {

                CanAttack = false;
                // The controller's highlight is turned off only once the tower can neither attack
                // nor move.
                if(!CanAttack && !CanMove) {
                    _controller.HighlightOff();
                }
            }
            return success;
        }

        public void ActivatePower(short cellID) {
            var activePower = (Card.power as ActiveSkill);
            if(activePower) {
                List<Cell> cells = new List<Cell>();
                // A negative cellID means no target, so the active power receives an empty list.
                if(cellID >= 0) {
                    cells.Add(BoardManager.Cells[cellID]);
                }
                activePower.Trigger(this, BoardManager.Instance.GetCellFromUnit(this), cells);
            } else {
                var passivePower = (Card.power as PassiveSkill);
                if(passivePower) {
                    passivePower.Trigger(this, null);
                }
            }

            // The stored energy amount is taken from the owner after the power branch, whichever
            // branch ran.
            PlayerManager.GetPlayerFromID(playerID).LoseEnergy(energy);
            

            if(Card.powerEffect) {
                var efx = GameObject.Instantiate(Card.powerEffect, GameManager.GameUI.transform);
                // For the opponent the HeroPower child is mirrored by flipping its x scale, e.g. 1
                // becomes -1.
                if(playerID == GameManager.OpponentPlayer.playerID) {
                    var scale = GameObjectHelper.GetChild(efx, "HeroPower").transform.localScale;
                    scale.x *= -1;
                    GameObjectHelper.GetChild(efx, "HeroPower").transform.localScale = scale;
                }
                // The effect is destroyed after 2.5 seconds; the null check covers an effect that
                // is already gone.
                TimeManager.Instance.RegisterTimer(2.5f, () => {
                    if(efx != null) {
                        GameObject.Destroy(efx);
                    }
                });
            }
        }
    }
}
