/*
 * Abstract base for a board unit that builds its stats from a Card and then applies damage,
 * healing, buffs and turn-start effects. Assigning Card resets buffs, loads the card's skills,
 * copies its stats and picks the skill whose radius is shown; Skills stays null until then unless
 * set directly. OnStartTurn reads buffs to lock actions, totals poison, lowers buff durations and
 * sends poison through OnAttacked. OnAttacked scales, caps and reduces incoming damage before
 * changing Hp and firing the OnAttacked skill. Subclasses supply movement, highlighting and all
 * visual feedback through the abstract hooks, and Init must run before Position is used.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Controllers;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Skill;

namespace MeldaVik.FiendLegion.Unit
{
	public abstract class UnitBase
    {
        #region fields

        /// <summary>
        /// Reset to true each time Card is assigned; IsDead reports its negation.
        /// </summary>
        protected bool IsAlive = true;

        private int _atk;

        private int _hp;

        protected int unitID;

        protected Card _card;

        public string Name;

        public int MaxHp;

        public bool IsMine;

        public ulong playerID;

        public bool IsOnBoard;

        /// <summary>
        /// Created on first Card assignment and cleared (after Buff.ClearAll) on every later one.
        /// </summary>
        public List<Buff> buffs;

        public List<AttrType> immunity;

        public Transform effectsContainer;

        public bool CanAttack;

        public bool CanMove = true;

        public bool CanHeal = true;

        /// <summary>
        /// One-shot flag: OnStartTurn clears it after applying buff locks and the OnStartTurn
        /// skill, and nothing in this class sets it back to true.
        /// </summary>
        public bool OnStartEnabled = true;

        /// <summary>
        /// One-shot flag guarding the artwork reset and poison damage in OnStartTurn; cleared there
        /// and never reset in this class.
        /// </summary>
        public bool OnEndEnabled = true;

        public bool Visible = true;

        public HighlightType CurHighlightType;

        public OperationAreaBase MoveArea;

        public int Move;

        public int RangeBonus;

        public int Defence;

        public SkillSet Skills;

        /// <summary>
        /// With a positive cost, a move budget below it yields zero points; at zero or below,
        /// GetMovableCells ignores the budget and uses the full Move.
        /// </summary>
        public sbyte MoveCost = 1;

        /// <summary>
        /// Upper cap applied to incoming damage after DamageMod and before Defence.
        /// </summary>
        public int DamageMax = 100;

        /// <summary>
        /// Damage left after Defence below this value is discarded entirely, and a Parry skill
        /// fires in that case.
        /// </summary>
        public int DamageMin = 1;

        /// <summary>
        /// Multiplier applied first to incoming positive damage.
        /// </summary>
        public int DamageMod = 1;

        #endregion

        #region properties

        public Card Card
        {
            get { return _card; }
            // Every assignment rebuilds buffs, skills and base stats from the new card.
            set { _card = value; InitBaseStats(); }
        }

        public float HeightOffBoard { get; protected set; }

        public GameObject UnitGameObject { get; protected set; }

        public UnitBase CurAttacker { get; protected set; }

        public UnitController Controller { get; set; }

        public SkillBase SkillDisplay { get; private set; }

        #region attributes

        public byte ActionManaCost
        {
            get
            {
                if (Skills.Action)
                    return Skills.Action.manaCost;
                return 0;
            }
        }

        /// <summary>
        /// Action skill range plus RangeBonus, e.g. range 2 and bonus 1 give 3; zero with no action
        /// skill, which CanIAttack treats as unable to attack.
        /// </summary>
        public int ActionRange
        {
            get
            {
                if (Skills.Action)
                    return Skills.Action.Range + RangeBonus;
                return 0;
            }
        }

        public int BaseActionRange
        {
            get
            {
                if (Skills.Action)
                    return Skills.Action.Range;
                return 0;
            }
        }

        public int BaseAtk
        {
            get
            {
                if (Skills.Action)
                    return Skills.Action.damage;
                return 0;
            }
        }

        public int Atk
        {
            get { return _atk; }
            // Each assignment also calls UpdateAttack so the subclass can refresh its display.
            set { _atk = value; UpdateAttack(); }
        }

        public int Hp
        {
            get { return _hp; }
            // UpdateHp runs on every assignment, so a heal that is then clamped to MaxHp calls it
            // twice.
            set { _hp = value; UpdateHp(value); }
        }

        public Vector3 Position
        {
            get { return UnitGameObject.transform.position; }
            // Reads and writes the world position of the object given to Init; unusable before
            // Init.
            set { UnitGameObject.transform.position = value; }
        }

        #endregion

        #endregion

        #region abstract methods

        public abstract void MoveTo(Vector3 position);

        public abstract bool Attack(List<Cell> targetedCells);

        protected abstract void OnDead();

        public abstract void HighlightOn(HighlightType type);

        public abstract void HighlightOff();

        public abstract void HoverAttack(bool active);

        public abstract void UpdateHp(int value);

        protected abstract void UpdateAttack();

        protected abstract void ShowDamage(int damage);

        public abstract void OnBoard();

        #endregion

        #region virtual methods

        public virtual void Init(GameObject go)
        {
            UnitGameObject = go;
        }

        private void InitBaseStats()
        {
            if (buffs == null)
                buffs = new List<Buff>();
            else
            {
                // Buffs are cleared through Buff.ClearAll before the list is emptied so their
                // effects on this unit are undone first.
                Buff.ClearAll(this);
                buffs.Clear();
            }

            if (Skills == null)
                Skills = new SkillSet();
            Skills.SetSkills(Card.skills);

            // Common Fields
            IsAlive = true;
            MoveArea = Card.MoveArea;
            Name = Card.Name;

            // Attack starts at the action skill's damage, or 0 for a card without one.
            if (Skills.Action)
                Atk = Skills.Action.damage;
            else
                Atk = 0;
            Move = Card.Move;
            MaxHp = Card.Hp;

            // Must follow SetSkills, since the displayed skill is chosen from the freshly loaded
            // set.
            SetDisplayRadius();
        }

        protected void SetDisplayRadius()
        {
            // Auto takes the first non-null skill in SkillsList order; a value matching no branch
            // leaves SkillDisplay unchanged.
            if (Card.DisplayRadius == SkillType.Auto)
            {
                foreach (var skill in Skills.SkillsList)
                {
                    if (skill)
                    {
                        SkillDisplay = skill;
                        break;
                    }
                }
            }
            else if (Card.DisplayRadius == SkillType.Action)
                SkillDisplay = Skills.Action;
            else if (Card.DisplayRadius == SkillType.Group)
                SkillDisplay = Skills.Group;
            else if (Card.DisplayRadius == SkillType.OnAttacked)
                SkillDisplay = Skills.OnAttacked;
            else if (Card.DisplayRadius == SkillType.OnBoard)
                SkillDisplay = Skills.OnBoard;
            else if (Card.DisplayRadius == SkillType.OnDead)
                SkillDisplay = Skills.OnDead;
            else if (Card.DisplayRadius == SkillType.OnMove)
                SkillDisplay = Skills.OnMove;
            else if (Card.DisplayRadius == SkillType.OnStartTurn)
                SkillDisplay = Skills.OnStartTurn;
        }

        public virtual void OnStartTurn(bool isStart)
        {
            if (OnStartEnabled)
            {
                OnStartEnabled = false;

                // Buffs only ever clear CanAttack and CanMove here; a Turn buff blocks both.
                foreach (var buff in buffs)
                {
                    if (buff.attribute.Attr == AttrType.Turn)
                    {
                        CanAttack = false;
                        CanMove = false;
                    }
                    else if (buff.attribute.Attr == AttrType.Action)
                    {
                        CanAttack = false;
                    }
                    else if (buff.attribute.Attr == AttrType.Move)
                    {
                        CanMove = false;
                    }
                }

                if (Skills.OnStartTurn)
                    Skills.OnStartTurn.Trigger(this, null);
            }

            // Poison offsets add up, e.g. two poison buffs of 2 and 3 give 5 damage.
            var poisonDamage = 0;
            foreach (var buff in buffs)
            {
                if (buff.attribute.Attr == AttrType.Poison)
                {
                    poisonDamage += buff.attribute.Offset;
                }
                else if (buff.attribute.Attr == AttrType.Decay &&
                         buff.duration <= 1)
                {
                    // A Decay buff on its last turn deals damage equal to current Hp, killing the
                    // unit, and stops summing any poison after it.
                    DirectlyModifyHP(Hp);
                    break;
                }
            }

            // Durations drop only after the Decay check, so a decay with one turn left still fires
            // before it expires.
            Buff.ReduceDuration(this);

            if (OnEndEnabled)
            {
                OnEndEnabled = false;
                if (Controller.artwork)
                {
                    Controller.artwork.color = Color.white;
                }

                // Poison goes through OnAttacked with the unit as its own attacker so DamageMod,
                // DamageMax and Defence apply; a zero total is skipped because zero damage would
                // fall back to the attacker's Atk.
                if (poisonDamage > 0)
                {
                    OnAttacked(this, poisonDamage);
                }
            }
        }

        /// <summary>
        /// A damage of 0 means "use the attacker's Atk"; a negative value heals. Example: 10
        /// damage, mod 1, cap 100, defence 3 gives 7, which passes DamageMin 1 and lowers Hp by 7;
        /// 3 damage against defence 3 gives 0 and changes nothing.
        /// </summary>
        public virtual void OnAttacked(UnitBase attacker, int damage = 0)
        {
            var finalDamage = 0;
            if (damage != 0)
            {
                finalDamage = damage;
            }
            else
            {
                finalDamage = attacker.Atk;
            }

            CurAttacker = attacker;

            if (finalDamage > 0)
            {
                finalDamage *= DamageMod;
                finalDamage = Mathf.Min(finalDamage, DamageMax);
                finalDamage = Mathf.Max(finalDamage - Defence, 0);
                if (finalDamage >= DamageMin)
                {
                    Hp = Mathf.Max(Hp - finalDamage, 0);
                    if (Hp == 0)
                    {
                        // On death the damage is shown, OnDead runs and the method returns,
                        // skipping durability loss and the OnAttacked skill.
                        ShowDamage(finalDamage);
                        OnDead();
                        return;
                    }
                }
                else
                {
                    finalDamage = 0;
                }
            }
            else if (finalDamage < 0)
            {
                // Subtracting a negative heals, e.g. -5 adds 5; healing ignores DamageMod, cap and
                // Defence and is clamped to MaxHp.
                Hp -= finalDamage;
                if (Hp >= MaxHp)
                {
                    Hp = MaxHp;
                }
            }

            // Healing skips durability loss and the OnAttacked skill; absorbed hits (final 0)
            // still trigger them.
            if (finalDamage >= 0)
            {
                Buff.ReduceDurability(this);
                if (Skills.OnAttacked != null)
                {
                    // Parry fires only when the hit was fully absorbed, Durability only when the
                    // raw damage exceeded DamageMax; any other skill receives the final damage.
                    if (Skills.OnAttacked.Name == "Parry")
                    {
                        if (finalDamage < DamageMin)
                        {
                            Skills.OnAttacked.Trigger(this, null);
                        }
                    }
                    else if (Skills.OnAttacked.Name == "Durability")
                    {
                        if ((damage != 0 ? damage : attacker.Atk) > DamageMax)
                        {
                            Skills.OnAttacked.Trigger(this, null);
                        }
                    }
                    else
                    {
                        Skills.OnAttacked.Trigger(this, finalDamage);
                    }
                }
            }

            ShowDamage(finalDamage);
        }

        /// <summary>
        /// Bypasses DamageMod, DamageMax, Defence and all skills; positive values damage (dying at
        /// 0), negative values heal up to MaxHp, and 0 does nothing.
        /// </summary>
        public void DirectlyModifyHP(int damage)
        {
            if (damage == 0)
                return;

            ShowDamage(damage);

            if (damage > 0)
            {
                Hp = Mathf.Max(Hp - damage, 0);
                if (Hp == 0)
                {
                    OnDead();	
                }
            }
            else
            {
                Hp -= damage;
                if (Hp >= MaxHp)
                {
                    Hp = MaxHp;
                }
            }
        }

        public List<Cell> GetMovableCells(List<Cell> allCells, Cell cell, int movePoints)
        {
            if (MoveCost > 0)
            {
                // Example with MoveCost 1 and Move 3: a budget of 5 becomes 3, and a budget of 0
                // becomes 0.
                movePoints = movePoints < MoveCost ? 0 : Mathf.Min(Move, movePoints);
            }
            else
            {
                movePoints = Move;
            }

            // Without a move area the unit can only stay on its own cell.
            if (MoveArea)
            {
                return MoveArea.GetPossibleCells(cell, movePoints, 0);
            }
            var results = new List<Cell>();
            results.Add(cell);
            return results;
        }

        /// <summary>
        /// Same as GetMovableCells but always uses the full Move, ignoring any budget.
        /// </summary>
        public List<Cell> GetTotalMovableCells(List<Cell> allCells, Cell cell)
        {
            if (MoveArea)
            {
                return MoveArea.GetPossibleCells(cell, Move, 0);
            }
            var results = new List<Cell>();
            results.Add(cell);
            return results;
        }

        #endregion

        #region virtual attribute methods

        public bool IsDead
        {
            get { return !IsAlive; }
        }

        /// <summary>
        /// Requires a Group skill; it is triggered with no extra argument.
        /// </summary>
        public void Group()
        {
            Skills.Group.Trigger(this, null);
        }

        /// <summary>
        /// Only a group skill whose operation is ChangeAttribute is undone, by calling Buff.Remove
        /// with this unit for each current target.
        /// </summary>
        public void Ungroup()
        {
            var changeAttribute = Skills.Group.Operation as ChangeAttribute;
            if (changeAttribute != null)
            {
                var list = Skills.Group.GetTargets(this);
                foreach (var unit in list)
                {
                    Buff.Remove(unit, this, true);
                }
            }
        }

        /// <summary>
        /// Attack needs the current player's turn, a nonzero action range and enough mana for the
        /// action skill.
        /// </summary>
        public virtual bool CanIAttack()
        {
            if (playerID != GameManager.CurPlayer.playerID)
                return false;
            if (ActionRange == 0)
                return false;
            if (ActionManaCost > PlayerManager.GetPlayerFromID(playerID).Mana)
                return false;
            return true;
        }

        /// <summary>
        /// Movement needs the current player's turn, a move area and a nonzero Move.
        /// </summary>
        public virtual bool CanIMove()
        {
            if (playerID != GameManager.CurPlayer.playerID)
                return false;
            if (MoveArea == null)
                return false;
            if (Move == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Passive skills use Atk only when flagged to borrow action damage, otherwise their own
        /// damage; active skills always use Atk; any other skill gives 0.
        /// </summary>
        public int GetSkillDamage(SkillBase skill)
        {
            if ((skill as PassiveSkill) != null)
            {
                if ((skill as PassiveSkill).useActionSkillDamage)
                {
                    return Atk;
                }
                else
                {
                    return skill.damage;
                }
            }
            else if ((skill as ActiveSkill) != null)
            {
                return Atk;
            }

            return 0;
        }

        public void EndTurnDrop()
        {
            Controller.DropUnit(true);
        }

        #endregion

        #region Damage Test
        /// <summary>
        /// Holds a spawned object with local start and end points 1.4 units apart vertically and a
        /// unit start scale, moved through Position.
        /// </summary>
        protected class Damage
        {
            public GameObject instance;
            public Vector3 startPos;
            public Vector3 endPos;
            public Vector3 startScale;

            public Damage(GameObject go)
            {
                instance = go;
                startPos = Vector3.zero - Vector3.forward * 0.2f;
                endPos = startPos + Vector3.up * 1.4f;
                startScale = Vector3.one;
            }

            public Vector3 Position
            {
                get { return instance.transform.localPosition; }
                set { instance.transform.localPosition = value; }
            }
        }
		#endregion
	}
}
