/*
 * Checks model rules through the running game: a deck's slot count, its draw order and the
 * independence of its copy, the level curve read from total experience, the win path after a tower
 * falls, and mana regeneration with the siphon. Me, Cpu, Hud, StartMatch, Continue, Coins, EndTurn
 * and Leave come from BattleTests through the static import. The match tests call Leave in
 * finally, so a failed assertion does not leave the match open for the next test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Entity;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using Xunit;
using static MeldaVik.Tests.BattleTests;

namespace MeldaVik.Tests
{
    public class ModelTests
    {
        [Fact]
        public void ADeckCountsSlotsByTierAndItsCopyStandsApart()
        {
            Game.Start();
            // A common card takes one slot, an epic one two; a match draws each copy once.
            Card imp = CardManager.GetCardFromID(1), fireball = CardManager.GetCardFromID(12);
            Deck deck = new Deck { DeckID = 7, Name = "Test", Capacity = 20 };
            deck.AddCard(imp, 2);
            deck.AddCard(fireball, 1);
            deck.AddCard(imp, 1);
            // The second AddCard of the imp merges into its existing entry, so two entries remain
            // in the order first added: imp with 3 copies, fireball with 1.
            Assert.Equal(new[] { 3, 1 }, deck.Cards.Select(c => (int)c.Quantity));
            // Size counts slots, not cards: 3 imps at one slot each plus 1 fireball at two slots
            // gives 5.
            Assert.Equal(5, deck.Size);
            // The sequence holds four cards, one per copy in entry order, so an epic's second slot
            // adds no extra draw.
            Assert.Equal(new[] { imp, imp, imp, fireball }, deck.Sequence);

            Deck copy = PlayerManager.GetCopiedDeck(deck);
            Assert.Equal((deck.DeckID, deck.Name, deck.Capacity, deck.Size), (copy.DeckID, copy.Name, copy.Capacity, copy.Size));
            copy.RemoveCard(imp, 3);
            copy.AddCard(fireball, 2);
            // After all 3 imps are removed and 2 fireballs added, the copy holds 3 fireballs, or 6
            // slots, while the original still counts 5, so the two decks share no card list.
            Assert.Equal((6, 5), (copy.Size, deck.Size));
            // Removing an entry's whole quantity drops it from CardMap rather than leaving it at
            // zero.
            Assert.Equal(new[] { fireball }, copy.CardMap.Values);
        }

        [Fact]
        public void LevelsFollowTotalExperience()
        {
            Game.Start();
            PlayerExp exp = PlayerManager.ExpConfig;
            int rate = exp.expRate;
            // The total needed for level n is rate times n(n−1)/2, so levels 1 to 4 need 0, rate,
            // 3·rate and 6·rate.
            Assert.Equal(new[] { 0, rate, 3 * rate, 6 * rate }, new[] { 1, 2, 3, 4 }.Select(exp.GetTotalExpReq));
            // The level is the highest one whose total is reached: 3·rate − 1 is still level 2,
            // and 3·rate is level 3.
            Assert.Equal(new[] { 1, 1, 2, 2, 3 }, new float[] { 0, rate - 1, rate, 3 * rate - 1, 3 * rate }.Select(exp.GetLevelFromTotalExp));
            // 3·rate is the gap between the totals for levels 4 and 3 (6·rate − 3·rate).
            Assert.Equal(3 * rate, exp.GetExpReq(3));
            // 3·rate − 1 is in level 2, which starts at rate, leaving 2·rate − 1 inside the level.
            Assert.Equal(2 * rate - 1, exp.GetRelativeExp(3 * rate - 1));
        }

        [Fact]
        public void AFallenTowerLosesTheMatchAndTheRewardBarShowsTheWinnersNewLevel()
        {
            Game.Start();
            PlayerEntity player = PlayerManager.MainPlayerEntity;
            HeroEntity hero = player.Heroes[player.chosenHero];
            PlayerExp exp = PlayerManager.ExpConfig;
            uint coins = player.Coins;
            StartMatch();
            try
            {
                Assert.Equal((PlayerStatus.None, PlayerStatus.None, false, false), (Me.status, Cpu.status, Me.IsDead, Cpu.IsDead));
                int level = exp.GetLevelFromTotalExp(hero.XP) + 1;
                // One point short of the next level, so the win's experience carries the hero past
                // it.
                hero.XP = (uint)exp.GetTotalExpReq(level) - 1;
                // A hit for the red tower's whole Hp ends the match in the player's favour, as the
                // status checks below show.
                BoardManager.RedTower.OnAttacked(BoardManager.BlueTower, BoardManager.RedTower.Hp);
                World.Until(() => GameManager.CurState == GameState.GameEnd, 5, "the match's end");
                Assert.Equal((PlayerStatus.Win, PlayerStatus.Loss, false, true), (Me.status, Cpu.status, Me.IsDead, Cpu.IsDead));
                Assert.False(GameManager.InGame);
                // Counted before Continue, because each unit still on the field adds SurviveUnitXp
                // to the reward.
                int survivors = Me.CardsInField.Count;

                string screen = Continue();
                Assert.Contains("VictoryFx", screen);
                Assert.DoesNotContain("DefeatFx", screen);
                Assert.Equal(exp.WinCoin, Coins(screen));
                Assert.Equal(coins + exp.WinCoin, player.Coins);
                Assert.Contains("ExpEarned \"+" + (exp.WinXp + survivors * exp.SurviveUnitXp) + "\"", screen);
                // A point short of the next level, the bar fills past it and shows the experience inside it against what it needs.
                int total = (int)hero.XP;
                // The new total is the preset XP plus WinXp plus SurviveUnitXp for each surviving
                // unit.
                Assert.Equal(exp.GetTotalExpReq(level) - 1 + exp.WinXp + survivors * exp.SurviveUnitXp, total);
                Assert.Contains("Level \"" + level + "\"", screen);
                Assert.Contains("Exp \"" + (total - exp.GetTotalExpReq(level)) + " / " + exp.GetExpReq(level) + "\"", screen);
            }
            finally
            {
                Leave();
            }
        }

        [Fact]
        public void ManaRegeneratesByRoundAndASiphonEmptiesTheFoesNextRegeneration()
        {
            StartMatch();
            try
            {
                // Each side's table is the mode's with its last entry repeated; round r adds entry r-1, up to the mana limit.
                List<byte> table = GameManager.GameMode.manaRegenRate.Append(GameManager.GameMode.manaRegenRate.Last()).ToList();
                int limit = GameManager.GameSettings.manaLimit;
                // Both sides get the same table.
                Assert.Equal(table, Me.ManaRegenRate);
                Assert.Equal(table, Cpu.ManaRegenRate);
                // Round 1 gives the player table[0] at the start.
                Assert.Equal(table[0], Me.Mana);
                Game.Do("click " + Hud + "EndTurn");
                // The CPU gets its first entry when its turn begins after ours ends.
                Assert.Equal(table[0], Cpu.Mana);
                World.Until(() => GameManager.MyTurn, 60, "the CPU's turn to end");
                // Our second turn adds table[1], capped at the limit.
                Assert.Equal(Math.Min(table[0] + table[1], limit), Me.Mana);

                // The siphon leaves the CPU only its Mana Vaults' mana in round 2.
                GameManager.SiphonMana(1);
                World.Step(0.1f);
                // The siphon zeroes the entry after the CPU's current ManaIndex, which its next
                // turn takes.
                Assert.Equal(0, Cpu.ManaRegenRate[Cpu.ManaIndex + 1]);
                Assert.Contains("Next Turn: <color=#FF0000>0", Game.Do("show " + Hud + "Right/Mana"));
                int mana = Cpu.Mana, vaults = Cpu.CardsInField.Count(u => u.Card.cardID == 47);
                Assert.True(vaults > 0);
                Game.Do("click " + Hud + "EndTurn");
                // With that entry zeroed, the CPU's mana grows only by its vault count: for
                // example, 2 mana with 1 vault gives 3.
                Assert.Equal(Math.Min(mana + vaults, limit), Cpu.Mana);
                World.Until(() => GameManager.MyTurn, 60, "the CPU's turn to end");
                Assert.Equal(Math.Min(table[0] + table[1] + table[2], limit), Me.Mana);
                EndTurn();
                // EndTurn passes through the CPU's turn as well, so four rounds have added
                // table[0] to table[3].
                Assert.Equal(Math.Min(table.Take(4).Sum(r => r), limit), Me.Mana);

                // At the table's end regeneration keeps taking the last entry but one: that is the one emptied.
                Cpu.ManaIndex = table.Count - 2;
                GameManager.SiphonMana(1);
                // The siphon steps the index back from Count−2 to Count−3 and zeroes entry
                // Count−2; the appended copy at the end keeps its value.
                Assert.Equal(table.Count - 3, Cpu.ManaIndex);
                Assert.Equal(0, Cpu.ManaRegenRate[table.Count - 2]);
                Assert.Equal(table.Last(), Cpu.ManaRegenRate.Last());
            }
            finally
            {
                Leave();
            }
        }
    }
}
