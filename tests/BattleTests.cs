/*
 * End-to-end tests that play matches against the CPU by driving the game through text commands:
 * Game.Do clicks, drags and shows UI objects by path and returns what it shows, and World advances
 * frames or waits on a condition. StartMatch goes from the menu to the player's first turn,
 * EndTurn waits out the CPU's turn, and Continue and Leave bring the game back to the menu. Each
 * test places units or casts effects directly on the board, then checks hit points, buffs, cells
 * and HUD text. Every test ends with Leave in a finally block, so the next one starts from the
 * menu with the opponent setting restored. The static _switched flag carries that setting between
 * calls, and the assembly runs tests one at a time, so they never overlap.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Session;
using MeldaVik.FiendLegion.Skill;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.MessagingSystem;
using MeldaVik.UI;
using UnityEngine;
using Xunit;

namespace MeldaVik.Tests
{
    public class BattleTests
    {
        /// <summary>
        /// The multiplayer window under the menu; StartMatch and Leave both open it to set the
        /// opponent.
        /// </summary>
        private const string Setup = Game.Menu + "/UIMultiplayerWindow";
        /// <summary>
        /// Ends in a slash, so callers append child names directly; Reward has none, and callers
        /// add "/" themselves.
        /// </summary>
        internal const string Hud = "GameUI(Clone)/";
        internal const string Reward = "Managers/BaseUI/P_Reward_menu";

        /// <summary>
        /// Both read GameManager on every use, so they follow whichever match is current.
        /// </summary>
        internal static PlayerSession Me => GameManager.MainPlayer;
        internal static PlayerSession Cpu => GameManager.OpponentPlayer;

        /// <summary>
        /// Set when StartMatch had to click Opponent to reach "VS. CPU"; Leave clicks it once more
        /// and clears the flag, so the setting is restored exactly once.
        /// </summary>
        private static bool _switched;

        // Play, VS. CPU, Quick Match: the map loads and the player's first turn begins.
        internal static void StartMatch(System.Action whileLoading = null)
        {
            Game.Start();
            Game.Do("click " + Game.Menu + "/Buttons/Play");
            // The shown Opponent text decides the case: without "VS. CPU" on it, one click is
            // taken to switch to the CPU.
            _switched = !Game.Do("show " + Setup + "/Opponent").Contains("VS. CPU");
            if (_switched)
            {
                Game.Do("click " + Setup + "/Opponent");
            }
            Game.Do("click " + Setup + "/QuickMatch");
            // Runs after Quick Match is clicked and before the wait, so whatever it does happens
            // while the map is loading.
            whileLoading?.Invoke();
            // Waits, with a limit of 30, until the match is running and it is the player's turn;
            // the text names what was being waited for.
            World.Until(() => GameManager.InGame && GameManager.MyTurn, 30, "the match against the CPU");
            World.Step(1.5f);
        }

        internal static void EndTurn()
        {
            Game.Do("click " + Hud + "EndTurn");
            // The turn must pass at once on the click, before the CPU plays; the wait of up to 60
            // then lets the CPU finish.
            Assert.False(GameManager.MyTurn);
            World.Until(() => GameManager.MyTurn, 60, "the CPU's turn to end");
        }

        // Waits for the reward's figures and the server's answers to what it sent, returns that screen and continues to the menu.
        internal static string Continue()
        {
            int answers = 0;
            // One handler counts replies of both message types; the loop below stops after two of
            // any kind.
            NetworkManager.NetWorkMessageHandler answered = data => answers++;
            NetworkManager.AddHandler(NetworkMessageType.Reward, answered);
            NetworkManager.AddHandler(NetworkMessageType.Hero, answered);
            string screen;
            try
            {
                World.Until(() => GameObject.Find(Reward + "/Info") != null, 10, "the reward");
                // Taken here, the answers are not left waiting for a later handler (a server restarted meanwhile sends none).
                for (System.DateTime end = System.DateTime.Now.AddSeconds(5); answers < 2 && System.DateTime.Now < end; System.Threading.Thread.Sleep(1))
                {
                    PlayerLoop.Step(World.Frame);
                }
                World.Step(3);
                // The reward screen is captured before the finally block clicks Continue, because
                // that click leaves it.
                screen = Game.Do("show " + Reward);
            }
            finally
            {
                NetworkManager.RemoveHandler(NetworkMessageType.Reward, answered);
                NetworkManager.RemoveHandler(NetworkMessageType.Hero, answered);
                Game.Do("click " + Reward + "/Continue");
            }
            // The menu counts as back only when the state is Init and its buttons exist again.
            World.Until(() => GameManager.CurState == GameState.Init && GameObject.Find(Game.Menu + "/Buttons") != null, 10, "the menu");
            return screen;
        }

        // Back to the menu whatever happened: surrender a running match, continue from its reward, set the opponent back.
        internal static void Leave()
        {
            // A match in progress is surrendered first; the later GameEnd check then takes the
            // reward screen this leads to.
            if (GameManager.InGame)
            {
                Game.Do("click " + Hud + "Surrender");
                Game.Answer("YesNo/Yes");
            }
            if (GameManager.CurState == GameState.GameEnd)
            {
                Continue();
            }
            // Reopens the setup window, clicks Opponent back, and closes it without starting a
            // match.
            if (_switched)
            {
                _switched = false;
                Game.Do("click " + Game.Menu + "/Buttons/Play");
                Game.Do("click " + Setup + "/Opponent");
                Game.Do("click " + Setup + "/Close");
            }
        }

        /// <summary>
        /// Reads the number from a line such as Coins "Coins" Value "25" in a shown screen, which
        /// gives 25. The pattern must match, or parsing throws.
        /// </summary>
        internal static uint Coins(string screen) => uint.Parse(Regex.Match(screen, "Coins \"Coins\"\\s+Value \"(\\d+)\"").Groups[1].Value);

        internal static Cell CellOf(UnitBase unit) => BoardManager.Instance.GetCellFromUnit(unit);

        // Steps between cells over neighbours (GetDirectDistance counts up to 10, and 0 past that).
        internal static int Distance(Cell a, Cell b)
        {
            int d = OperationAreaBase.GetDirectDistance(BoardManager.Cells, a, b);
            // The same cell gives 0. Any other cell that GetDirectDistance reports as 0 is out of
            // its reach and gives int.MaxValue, so range checks such as "<= range" fail for it. A
            // reported 3 stays 3.
            return a == b ? 0 : d == 0 ? int.MaxValue : d;
        }

        // A card dropped on the first free cell of the side's own ground, as the game drops it (the CPU's as its bot does).
        internal static CardUnit Place(ushort cardID, PlayerSession side)
        {
            PlayerSession other = side == Me ? Cpu : Me;
            // Only cells the side owns alone qualify, so contested cells are skipped, and the cell
            // must be empty. First throws if no such cell is left.
            Cell cell = BoardManager.Cells.First(c => c.IsOwnedBy(side.playerID) && !c.IsOwnedBy(other.playerID) && c.GetOccupyingUnit() == null);
            if (side == Cpu)
            {
                // The CPU's card is placed by id and index, and PlaceCard returns the new unit.
                return BoardManager.Instance.PlaceCard(cardID, cell.Index);
            }
            CardUnit unit = CardManager.Instance.AddCardUnit(cardID);
            // The player's card is first added as a card unit and then placed on the cell object;
            // PlaceCard must answer with the cell's index.
            Assert.Equal(cell.Index, BoardManager.Instance.PlaceCard(unit, cell));
            return unit;
        }

        /// <summary>
        /// The unit's object name is quoted as one argument of the drag command, and the target is
        /// addressed as a child of Board.
        /// </summary>
        private static void Drag(UnitBase unit, Cell to) => Game.Do("drag \"" + unit.UnitGameObject.name + "\" Board/" + to.name);

        [Fact]
        public void AMatchAgainstTheCpuRunsFromPlayToTheRewardAndBackToTheMenu()
        {
            Game.Start();
            // Coins are read before the match, so the reward can be checked as an exact gain.
            uint coins = PlayerManager.MainPlayerEntity.Coins;
            // Another scene asked for while the map loads is refused.
            StartMatch(() => SceneManager.Instance.LoadScene("Menu_UI", false));
            try
            {
                // A card from the hand onto a lit cell, confirmed there: its mana is spent and the unit stands there.
                CardUnit card = Me.CardsInHand.First(c => c.Card.DropType == CardDropType.Unit && c.Card.ManaCost <= Me.Mana);
                int mana = Me.Mana;
                Game.Do("click \"" + Hud + "Hand/" + card.UnitGameObject.name + "\"");
                Cell cell = BoardManager.Cells.First(c => c.CurTileType == TileType.Target);
                Game.Do("click Board/" + cell.name);
                Game.Do("click Board/" + cell.name);
                Assert.Same(card, cell.GetOccupyingUnit());
                Assert.DoesNotContain(card, Me.CardsInHand);
                Assert.Equal(mana - card.Card.ManaCost, Me.Mana);
                // The HUD's mana text must show the new value right after the card is played.
                Assert.Contains("Mana</color>: " + Me.Mana, Game.Do("show " + Hud + "Left/Mana"));

                // The CPU drops its cards (a Mana Vault at least, not from its hand) and hands the turn back for round 2.
                EndTurn();
                Assert.Contains(Cpu.CardsInField, u => u is CardUnit);
                // The CPU's hand-size label sits on its UI side and must match its hand count.
                Assert.Equal(Cpu.CardsInHand.Count.ToString(), GameManager.GameUI.sideUI[(int)Cpu.UISide].handSizeValue.text);
                Assert.Contains("Round 2", Game.Do("show " + Hud + "Time"));

                // A surrender declined is forgotten: a Yes given later elsewhere does not lose the match.
                Game.Do("click " + Hud + "Surrender");
                Game.Answer("YesNo/No");
                // An Accept message posted after the No, given half a second of world time, must
                // not end the match.
                MessageManager.AddMessage(new UIButtonClickedMessage(SystemMessage.Accept));
                World.Step(0.5f);
                Assert.True(GameManager.InGame);

                Game.Do("click " + Hud + "Surrender");
                // Game.Answer returns the question it answered, so the dialog's text is checked
                // here too.
                Assert.Equal("Are you sure you want to surrender?", Game.Answer("YesNo/Yes"));
                string screen = Continue();
                Assert.Contains("DefeatFx", screen);
                Assert.DoesNotContain("VictoryFx", screen);
                // A defeat pays LossCoin: it appears on the reward screen and is added to the
                // player's coins exactly once.
                Assert.Equal(PlayerManager.ExpConfig.LossCoin, Coins(screen));
                Assert.Equal(coins + PlayerManager.ExpConfig.LossCoin, PlayerManager.MainPlayerEntity.Coins);
                Assert.Contains("Play", Game.Do("show " + Game.Menu + "/Buttons"));
            }
            finally
            {
                Leave();
            }
        }

        [Fact]
        public void DamageMeetsDefenceAndTheUnitsLimitsAndHealingStopsAtMaxHp()
        {
            StartMatch();
            try
            {
                // Card 68 is the villager the comments below refer to: 3 hp and an attack of 2.
                // Card 7 is the healer, and it belongs to the CPU like its target.
                CardUnit foe = Place(68, Cpu), healer = Place(7, Cpu), mine = Place(68, Me);
                Cell foeCell = CellOf(foe);
                Assert.Equal(3, foe.Hp);

                // The attacker's 2 less a defence of 1.
                foe.Defence = 1;
                mine.Attack(new List<Cell> { foeCell });
                World.Step(1);
                Assert.Equal(2, foe.Hp);
                // What gets through under DamageMin does nothing.
                foe.DamageMin = 2;
                // One damage gets through (2 less defence 1), which is under DamageMin 2, so hp
                // stays 2.
                foe.OnAttacked(mine);
                Assert.Equal(2, foe.Hp);
                // DamageMax caps a blow.
                foe.Defence = 0;
                foe.DamageMin = 1;
                foe.DamageMax = 1;
                // With defence 0, a blow of 5 is capped by DamageMax 1, taking hp from 2 to 1.
                foe.OnAttacked(mine, 5);
                Assert.Equal(1, foe.Hp);

                // The healer's 2 brings it back to 3, and no higher.
                healer.Attack(new List<Cell> { foeCell });
                World.Step(1);
                Assert.Equal(3, foe.Hp);
                healer.Attack(new List<Cell> { foeCell });
                World.Step(1);
                Assert.Equal(foe.MaxHp, foe.Hp);

                // DamageMod multiplies before the cap: 1 x 2 capped at 1, then 1 x 2.
                foe.DamageMod = 2;
                // At 1 hp, a blow of 1 doubled to 2 and capped to 1 leaves 2 hp, since the healer
                // had brought the unit back to 3. With the cap raised, 1 doubled to 2 takes the
                // last 2.
                foe.OnAttacked(mine, 1);
                Assert.Equal(2, foe.Hp);
                foe.DamageMax = 100;
                foe.OnAttacked(mine, 1);
                Assert.True(foe.IsDead);
                Assert.Null(foeCell.GetOccupyingUnit());
                Assert.Contains(foe, BoardManager.EnemyCardUnitsKilled);
                // Its killer's side gains the fallen card's cost as energy.
                Assert.Equal(foe.Card.ManaCost, Me.heroUnit.energy);

                // Parry answers a blow that does not get through, Durability one over the cap: here each adds a buff.
                CardUnit guard = Place(68, Cpu);
                // Ten hp lets the guard survive all four blows below.
                guard.MaxHp = guard.Hp = 10;
                // The answer each passive gives: Movement +1 for one turn, stacking, so each
                // trigger adds a buff that Struck counts.
                ChangeAttribute answer = Change(AttrType.Movement, 1, 1);
                PassiveSkill Passive(string name)
                {
                    PassiveSkill skill = ScriptableObject.CreateInstance<PassiveSkill>();
                    skill.Name = name;
                    // Set to affect itself, so the buff lands on the guard rather than on the
                    // attacker.
                    skill.AffectsSelf = true;
                    skill.Operation = answer;
                    return skill;
                }
                // The guard takes the villager's blow; returns its buffs then.
                int Struck()
                {
                    guard.OnAttacked(mine);
                    World.Step(0.1f);
                    // The tenth of a second of world time lets the passive's answer apply before
                    // buffs are counted.
                    return guard.buffs.Count;
                }
                guard.Skills.OnAttacked = Passive("Parry");
                // The villager's 2 gets through DamageMin 1, so Parry stays quiet; once DamageMin
                // is 5 the blow is stopped and Parry adds the first buff.
                Assert.Equal(0, Struck());
                guard.DamageMin = 5;
                Assert.Equal(1, Struck());
                guard.DamageMin = 1;
                guard.Skills.OnAttacked = Passive("Durability");
                // Durability stays quiet while the blow is not over the cap; with DamageMax 1 the
                // blow of 2 exceeds it and adds the second buff.
                Assert.Equal(1, Struck());
                guard.DamageMax = 1;
                Assert.Equal(2, Struck());
            }
            finally
            {
                Leave();
            }
        }

        /// <summary>
        /// Builds the operation in memory instead of loading an asset. By default it stacks every
        /// time and has no durability.
        /// </summary>
        private static ChangeAttribute Change(AttrType attr, short offset, byte turns, Stacks stacks = Stacks.Yes, byte durability = 0)
        {
            ChangeAttribute change = ScriptableObject.CreateInstance<ChangeAttribute>();
            change.name = attr.ToString();
            change.Attr = attr;
            change.Offset = offset;
            change.Turns = turns;
            change.stacks = stacks;
            change.Durability = durability;
            return change;
        }

        [Fact]
        public void ChangeAttributeAppliesAndRemovesBuffs()
        {
            StartMatch();
            try
            {
                CardUnit foe = Place(68, Cpu), mine = Place(68, Me);
                List<UnitBase> target = new List<UnitBase> { foe };
                ChangeAttribute def = Change(AttrType.Def, 1, 1), atk = Change(AttrType.Atk, 1, 1, Stacks.DifferentUnitsOnly);
                ChangeAttribute poison = Resources.Load<ChangeAttribute>("Configs/Skills/Operations/Poison");

                // Stacking: each time, once per enforcer, or one buff refreshed; a unit off the board is passed over.
                CardUnit loose = new CardUnit(foe.Card, null) { IsMine = true, playerID = Me.playerID };
                atk.Operate(mine, null, null, new List<UnitBase> { loose, foe });
                Assert.Single(foe.buffs);
                // Without its view, its highlight goes off quietly.
                loose.HighlightOff();
                // Atk stacks once per enforcer: a repeat from mine adds nothing, and the blue
                // tower adds a second buff, so Atk is 2 + 2 = 4. Def stacks each time, so two
                // buffs give Defence 2.
                atk.Operate(mine, null, null, target);
                atk.Operate(BoardManager.BlueTower, null, null, target);
                def.Operate(mine, null, null, target);
                def.Operate(mine, null, null, target);
                poison.Operate(mine, null, null, target);
                // The duration of the first poison is recorded, so refreshes can be compared with
                // it.
                byte full = Buff.GetBuff(foe, poison).duration;
                poison.Operate(mine, null, null, target);
                Assert.Equal(2, foe.Defence);
                Assert.Equal(4, foe.Atk);
                Assert.Equal(new[] { 2, 2, 1 }, new[] { def, atk, poison }.Select(c => foe.buffs.Count(b => b.attribute == c)));

                // A turn lasts until the same side's next turn; poison hurts as its victim's turn ends.
                BoardManager.Instance.OnStartTurn(false);
                Assert.Equal(2, foe.Defence);
                Assert.Equal(3, foe.Hp);
                BoardManager.Instance.OnStartTurn(true);
                Assert.Equal(0, foe.Defence);
                Assert.Equal(2, foe.Atk);
                Assert.Equal(2, foe.Hp);
                Buff poisoned = foe.buffs.Single();
                BoardManager.Instance.OnStartTurn(false);
                Assert.True(poisoned.duration < full);
                // Reapplying poison keeps the same Buff object and resets its duration to the full
                // value.
                poison.Operate(mine, null, null, target);
                Assert.Same(poisoned, foe.buffs.Single());
                Assert.Equal(full, poisoned.duration);

                // Durability: a shield of 1 defence lasts one blow.
                Change(AttrType.Def, 1, 0, Stacks.Yes, 1).Operate(mine, null, null, target);
                foe.OnAttacked(mine, 1);
                Assert.Equal(2, foe.Hp);
                Assert.Equal(0, foe.Defence);
                Assert.Same(poisoned, foe.buffs.Single());

                // Bleeding: a point of damage for each cell moved.
                Change(AttrType.Bleeding, 1, 1).Operate(foe, null, null, new List<UnitBase> { mine });
                // The same steps as in the movement test, taken before a player unit is dragged.
                CardManager.Instance.MaskUnitInField(mine, true);
                World.Step(1);
                Cell to = mine.GetMovableCells(BoardManager.Cells, CellOf(mine), Me.MovePoint).First(c => Distance(CellOf(mine), c) == 2);
                Drag(mine, to);
                Assert.Same(mine, to.GetOccupyingUnit());
                // A fresh villager's 3 hp, less 1 for each of the 2 cells moved.
                Assert.Equal(1, mine.Hp);

                // Decay: the unit falls when its last turn comes.
                Change(AttrType.Decay, 0, 1).Operate(mine, null, null, target);
                // Enforced by the player's side, Decay spares foe at the player's turn start and
                // kills it at the CPU's next one.
                BoardManager.Instance.OnStartTurn(true);
                Assert.False(foe.IsDead);
                BoardManager.Instance.OnStartTurn(false);
                Assert.True(foe.IsDead);
            }
            finally
            {
                Leave();
            }
        }

        [Fact]
        public void AUnitMasqueradedOnTheFoesTurnKeepsItsDamage()
        {
            StartMatch();
            try
            {
                CardUnit mine = Place(68, Me);
                // A blow of 1 leaves 2 of 3 hp before the turn passes.
                mine.OnAttacked(mine, 1);
                // Clicked without waiting, so the Masquerade below runs during the CPU's turn.
                Game.Do("click " + Hud + "EndTurn");
                Assert.False(GameManager.MyTurn);
                ScriptableObject.CreateInstance<Masquerade>().Operate(null, null, null, new List<UnitBase> { mine });
                Assert.Equal(2, mine.Hp);
                Assert.Equal(3, mine.MaxHp);
                // The turn has to come back to the player before Leave runs.
                World.Until(() => GameManager.MyTurn, 60, "the CPU's turn to end");
            }
            finally
            {
                Leave();
            }
        }

        [Fact]
        public void CardsDropOnTheirAreasAndUnitsOnlyOnFreeCells()
        {
            StartMatch();
            try
            {
                ulong me = Me.playerID;
                // Ids 1, 10 and 12 are the imp unit, the venom spell for enemy ground, and the
                // fireball that drops anywhere.
                Card imp = CardManager.GetCardFromID(1), venom = CardManager.GetCardFromID(10), fireball = CardManager.GetCardFromID(12);
                // At least one owned cell has to be occupied, or the free-cell part of the imp
                // check below would never be tested.
                Assert.Contains(BoardManager.Cells, c => c.GetOccupyingUnit() != null && c.IsOwnedBy(me));
                foreach (Cell cell in BoardManager.Cells)
                {
                    Assert.Equal(cell.IsOwnedBy(me) && cell.GetOccupyingUnit() == null, BoardManager.IsDroppable(imp, cell, me));
                    Assert.Equal(!cell.IsOwnedBy(me), BoardManager.IsDroppable(venom, cell, me));
                    Assert.True(BoardManager.IsDroppable(fireball, cell, me));
                }
                Assert.False(BoardManager.IsDroppable(fireball, null, me));

                // A selected unit card lights exactly those cells; a click on another lets the card go unplayed.
                CardUnit card = Me.CardsInHand.First(c => c.Card.DropType == CardDropType.Unit && c.Card.ManaCost <= Me.Mana);
                Game.Do("click \"" + Hud + "Hand/" + card.UnitGameObject.name + "\"");
                // The lit cells must match the droppable ones exactly, in board order.
                Assert.Equal(BoardManager.Cells.Where(c => BoardManager.IsDroppable(card.Card, c, me)),
                    BoardManager.Cells.Where(c => c.CurTileType == TileType.Target));
                int mana = Me.Mana;
                // A free cell the player does not own, which is not lit for this unit card.
                Cell enemy = BoardManager.Cells.First(c => !c.IsOwnedBy(me) && c.GetOccupyingUnit() == null);
                Game.Do("click Board/" + enemy.name);
                Game.Do("click Board/" + enemy.name);
                Assert.Null(DragDropCard.CurSelectedCard);
                Assert.Null(enemy.GetOccupyingUnit());
                Assert.Contains(card, Me.CardsInHand);
                Assert.Equal(mana, Me.Mana);
            }
            finally
            {
                Leave();
            }
        }

        [Fact]
        public void UnitsMoveWithinTheirMoveOverFreeCellsForItsCost()
        {
            StartMatch();
            try
            {
                // Card 1 is the imp, placed on the player's own ground.
                CardUnit imp = Place(1, Me);
                CardManager.Instance.MaskUnitInField(imp, true);
                World.Step(1);
                Cell start = CellOf(imp);
                List<Cell> movable = imp.GetMovableCells(BoardManager.Cells, start, Me.MovePoint);
                // Every free neighbour must be reachable, and every reachable cell must be free
                // and within Move, with at least one at exactly Move.
                Assert.All(start.neighbours.Where(c => c.GetOccupyingUnit() == null), c => Assert.Contains(c, movable));
                Assert.All(movable, c => Assert.True(c.GetOccupyingUnit() == null && Distance(start, c) <= imp.Move));
                Assert.Contains(movable, c => Distance(start, c) == imp.Move);
                // Fewer points than the cost: nowhere; no cost: points do not count.
                Assert.Empty(imp.GetMovableCells(BoardManager.Cells, start, imp.MoveCost - 1));
                imp.MoveCost = 0;
                Assert.Equal(movable, imp.GetMovableCells(BoardManager.Cells, start, 0));
                // Put back to 1, as the point counts below expect one point per cell.
                imp.MoveCost = 1;

                // Dropped out of reach it goes back; within, it moves and pays a point a cell.
                Drag(imp, BoardManager.Cells.First(c => c.GetOccupyingUnit() == null && Distance(start, c) == imp.Move + 1));
                Assert.Same(imp, start.GetOccupyingUnit());
                Assert.Equal(Me.staminaLimit, Me.MovePoint);
                // Needs a reachable cell two steps away, so the imp's Move is at least 2.
                Cell to = movable.First(c => Distance(start, c) == 2);
                Drag(imp, to);
                Assert.Same(imp, to.GetOccupyingUnit());
                Assert.Null(start.GetOccupyingUnit());
                Assert.Equal(Me.staminaLimit - 2, Me.MovePoint);
                Assert.Contains("Value \"" + Me.MovePoint + "\"", Game.Do("show " + Hud + "Time/Movement"));

                // The hero's tower costs what its MoveCost says.
                TowerUnit tower = BoardManager.BlueTower;
                // Renamed because Drag addresses the unit by its object name.
                tower.MoveCost = 3;
                tower.UnitGameObject.name = "BlueTower";
                Cell from = CellOf(tower);
                Drag(tower, from.neighbours.First(c => c.GetOccupyingUnit() == null));
                Assert.Null(from.GetOccupyingUnit());
                // 2 points for the imp plus 3 for the tower's step make 5.
                Assert.Equal(Me.staminaLimit - 5, Me.MovePoint);
                // The points left no longer cover another step at a cost of 3, so the tower has
                // nowhere to go.
                Assert.Empty(tower.GetMovableCells(BoardManager.Cells, CellOf(tower), Me.MovePoint));

                // A unit clicked is the chosen one.
                Game.Do("click \"" + imp.UnitGameObject.name + "\"");
                Assert.Equal(HighlightType.Chosen, imp.CurHighlightType);
            }
            finally
            {
                Leave();
            }
        }

        // Each tower holds the cells within its control range: blue, red, or contested where both reach.
        private static void AssertControlArea()
        {
            // Both towers are checked against the blue tower's control range.
            Cell blue = CellOf(BoardManager.BlueTower), red = CellOf(BoardManager.RedTower);
            int range = ((MeldaVik.FiendLegion.Controllers.TowerController)BoardManager.BlueTower.Controller).controlRange;
            foreach (Cell cell in BoardManager.Cells)
            {
                bool b = Distance(blue, cell) <= range, r = Distance(red, cell) <= range;
                // Reached by both gives Contested, by one gives that tower's colour, by neither
                // gives Neutral. Ownership follows reach on each side, so a contested cell counts
                // as owned by both players.
                Assert.Equal(b ? r ? TileType.Contested : TileType.NormalBlue : r ? TileType.NormalRed : TileType.Neutral, cell.TileType);
                Assert.Equal(b, cell.IsOwnedBy(Me.playerID));
                Assert.Equal(r, cell.IsOwnedBy(Cpu.playerID));
            }
        }

        [Fact]
        public void TowersControlTheCellsAroundThemAndContestWhereBothReach()
        {
            StartMatch();
            try
            {
                AssertControlArea();
                // The player's tower steps towards the CPU's; the CPU's comes within reach as its bot moves units.
                TowerUnit tower = BoardManager.BlueTower;
                Cell red = CellOf(BoardManager.RedTower);
                tower.UnitGameObject.name = "BlueTower";
                // The blue tower steps to the neighbour nearest the red tower.
                Drag(tower, CellOf(tower).neighbours.OrderBy(c => Distance(c, red)).First());
                AssertControlArea();
                Cell near = BoardManager.Cells.First(c => c.GetOccupyingUnit() == null && Distance(CellOf(tower), c) == 3);
                // The red tower is moved straight onto a free cell three steps from the blue
                // tower, without going through the bot.
                BoardManager.MoveCard(red, near, BoardManager.RedTower);
                AssertControlArea();
                // Brought that close, the two ranges must overlap on at least one cell.
                Assert.Contains(BoardManager.Cells, c => c.TileType == TileType.Contested);
            }
            finally
            {
                Leave();
            }
        }

        [Fact]
        public void ATargetedSpellWithNoUnitInItsAreaIsNotCast()
        {
            StartMatch();
            try
            {
                CardUnit foe = Place(68, Cpu);
                Card venom = CardManager.GetCardFromID(10), fireball = CardManager.GetCardFromID(12);
                // A cell the player does not own whose neighbours and itself are all empty, so
                // neither spell finds a unit there.
                Cell empty = BoardManager.Cells.First(c => !c.IsOwnedBy(Me.playerID) && c.neighbours.Append(c).All(n => n.GetOccupyingUnit() == null));
                int mana = Me.Mana;
                MessageManager.AddMessage(new PlaceCardMessage(new CardUnit(venom, null), empty));
                MessageManager.AddMessage(new PlaceCardMessage(new CardUnit(fireball, null), empty));
                World.Step(1);
                // Neither spell was cast, so no mana is spent.
                Assert.Equal(mana, Me.Mana);

                MessageManager.AddMessage(new PlaceCardMessage(new CardUnit(venom, null), CellOf(foe)));
                World.Step(1);
                // On the foe's cell, venom is paid for and leaves one Poison buff.
                Assert.Equal(mana - venom.ManaCost, Me.Mana);
                Assert.Equal(AttrType.Poison, foe.buffs.Single().attribute.Attr);
            }
            finally
            {
                Leave();
            }
        }

        [Fact]
        public void TheBotsPathGoesAroundUnitsUnlessDirectAndItsUnitsAttackPastAFallenTarget()
        {
            StartMatch();
            try
            {
                BotBase bot = GameObject.Find("Bot").GetComponent<BotBase>();
                // Two cells either side of the player's tower, which stands alone between them.
                Cell tower = CellOf(BoardManager.BlueTower);
                // a and b are neighbours of the tower two steps apart whose only common neighbour
                // is the tower, so the direct route between them runs through it.
                Cell a = tower.neighbours.First(n => tower.neighbours.Any(m => Distance(n, m) == 2 && n.neighbours.Intersect(m.neighbours).Count() == 1));
                Cell b = tower.neighbours.First(m => Distance(a, m) == 2 && a.neighbours.Intersect(m.neighbours).Count() == 1);

                List<Cell> around = bot.GetPathToCell(a, b);
                Assert.Equal(a, around.First());
                Assert.Equal(b, around.Last());
                Assert.DoesNotContain(tower, around);
                Assert.True(around.Count > 3);
                // Each cell of the path must neighbour the cell before it.
                Assert.All(around.Skip(1).Zip(around), p => Assert.Contains(p.First, p.Second.neighbours));
                // With the direct flag the path goes straight through the occupied tower, and a
                // path to the occupied cell itself ends there.
                Assert.Equal(new[] { a, tower, b }, bot.GetPathToCell(a, b, true));
                Assert.Equal(new[] { a, tower }, bot.GetPathToCell(a, tower));

                // A unit whose first target has fallen attacks the next one still standing.
                CardUnit striker = Place(68, Cpu), fallen = Place(1, Me), standing = Place(1, Me);
                // Kills the first target with 99 damage before the bot acts.
                fallen.OnAttacked(striker, 99);
                striker.CanAttack = true;
                // The bot's action list is cleared and given only this striker with its two
                // targets.
                BotBase.actionUnits.Clear();
                BotBase.actionUnits.Add(new BotBase.UnitTargets(striker, new List<UnitBase> { fallen, standing }));
                // AttackEnemies is not public, so it is reached through reflection and called
                // twice.
                MethodInfo attack = typeof(BotBase).GetMethod("AttackEnemies", BindingFlags.NonPublic | BindingFlags.Instance);
                attack.Invoke(bot, null);
                attack.Invoke(bot, null);
                World.Step(1);
                Assert.True(standing.IsDead);
            }
            finally
            {
                Leave();
            }
        }

        [Fact]
        public void ShufflingCostsTheRoundInMana()
        {
            StartMatch();
            try
            {
                for (int round = 1; round <= 2; round++)
                {
                    // The price shown is the round number: 1 mana, then 2 after EndTurn brings
                    // round 2.
                    Assert.Contains("Shuffle your hand for " + round + " mana.", Game.Do("show " + Hud + "Shuffle"));
                    List<CardUnit> hand = new List<CardUnit>(Me.CardsInHand);
                    int mana = Me.Mana;
                    Game.Do("click " + Hud + "Shuffle");
                    Assert.Equal(mana - round, Me.Mana);
                    Assert.Equal(hand.Count, Me.CardsInHand.Count);
                    // The new hand has the same size but shares no card with the old one, and the
                    // button is off afterwards.
                    Assert.Empty(hand.Intersect(Me.CardsInHand));
                    Assert.Contains("Shuffle [button off]", Game.Do("show " + Hud + "Shuffle"));
                    if (round == 1)
                    {
                        EndTurn();
                    }
                }
            }
            finally
            {
                Leave();
            }
        }
    }
}
