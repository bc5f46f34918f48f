using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Session;
using MeldaVik.FiendLegion.Skill;
using MeldaVik.FiendLegion.Unit;
using UnityEngine;
using Xunit;

namespace MeldaVik.Tests
{
    public class OnlineTests
    {
        private const string Setup = Game.Menu + "/UIMultiplayerWindow/";
        private const string Matching = "Managers/BaseUI/P_MatchingPanel";
        private const string Reward = "Managers/BaseUI/P_Reward_menu";

        // The other player: a host process of its own, fed commands on its stdin; its screen is what `show` prints.
        private sealed class Other : IDisposable
        {
            private readonly Process _host;
            private readonly StringBuilder _output = new StringBuilder();
            /// <summary>
            /// Each host gets its own prefs file so the two processes never share stored prefs and
            /// so sign in as different players. Dispose deletes the file.
            /// </summary>
            private readonly string _prefs = Path.Combine(Path.GetTempPath(), "online-" + Guid.NewGuid() + ".json");
            /// <summary>
            /// Counts calls to Do so that every call's end marker is new.
            /// </summary>
            private int _marks;

            public Other()
            {
                ProcessStartInfo start = new ProcessStartInfo("dotnet", "FiendLegion.Host.dll")
                {
                    WorkingDirectory = AppContext.BaseDirectory,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                };
                start.Environment["UNITY_PLAYERPREFS"] = _prefs;
                _host = Process.Start(start);
                // Output lines arrive on another thread, so every read and write of the buffer
                // holds its lock.
                _host.OutputDataReceived += (sender, line) => { lock (_output) { _output.Append(line.Data).Append('\n'); } };
                _host.BeginOutputReadLine();
                // The other host is usable only once its player info shows a guest name.
                World.Until(() => Do("show Managers/BaseUI/UIPlayerInfo/Name").Contains("\"Guest"), 30, "the other host signed in");
            }

            // Types the commands and returns what they printed, running our own frames meanwhile.
            public string Do(params string[] commands)
            {
                // The marker names no object, so "show #n" prints "not found: #n". The output
                // holds that only after every earlier command of this call has been answered.
                string mark = "#" + ++_marks;
                int from;
                lock (_output)
                {
                    // The start is taken before any command is written, so only this call's output
                    // is returned.
                    from = _output.Length;
                }
                foreach (string command in commands.Append("show " + mark))
                {
                    _host.StandardInput.WriteLine(command);
                }
                string printed = null;
                // World.Until keeps stepping our own frames while we wait, so our side of the
                // match goes on meanwhile.
                World.Until(() =>
                {
                    lock (_output)
                    {
                        printed = _output.ToString(from, _output.Length - from);
                    }
                    // An earlier call's marker can't end this wait: the numbers differ and only
                    // output after `from` is searched.
                    return printed.Contains("not found: " + mark);
                }, 30, "the other host's answer");
                return printed;
            }

            // Waits for the other's screen (below PATH) to show the text.
            public void Await(string path, string text)
            {
                World.Until(() => Do("show " + path).Contains(text), 10, text + " on the other's screen");
            }

            public void Dispose()
            {
                // This kills the whole process tree, and waits for the exit before deleting the
                // prefs file.
                _host.Kill(true);
                _host.WaitForExit();
                File.Delete(_prefs);
            }
        }

        private static int Distance(Cell a, Cell b) => OperationAreaBase.GetDirectDistance(BoardManager.Cells, a, b);

        private static string At(Cell cell) => "Board/" + cell.name;

        [Fact]
        public void TwoPlayersMatchedByTheServerSeeEachOthersMovesAndBothSeeTheEnd()
        {
            Game.Start();
            using Other other = new Other();
            PlayerSession me = PlayerManager.Instance.MainPlayerSession;

            // Cancel withdraws from the queue: the other player then waits alone.
            Game.Do("click " + Game.Menu + "/Buttons/Play");
            // The button flips between the CPU and the online opponent. It is clicked only if it
            // shows the CPU, so the match goes through the server.
            if (Game.Do("show " + Setup + "Opponent").Contains("VS. CPU"))
            {
                Game.Do("click " + Setup + "Opponent");
            }
            Game.Do("click " + Setup + "QuickMatch");
            Assert.NotNull(GameObject.Find(Matching));
            Game.Do("click " + Matching + "/Cancel");
            Assert.Null(GameObject.Find(Matching));
            // Having withdrawn, we are out of the queue, so the other searches alone and is first
            // in the queue when we join again.
            Assert.Contains("Name \"Searching...\"", other.Do("click " + Game.Menu + "/Buttons/Play", "click " + Setup + "QuickMatch", "wait 1", "show " + Matching));

            Game.Do("click " + Setup + "QuickMatch");
            // The test plays archers: the match draws from the session's sequence, filled from the server's answer.
            World.Until(() => me.CardsInDeckSequence.Count > 0, 10, "the server's pairing");
            Card archer = CardManager.GetCardFromID(55);
            // This must happen between the server's answer and the match start, or the first draws
            // miss it.
            for (int i = 0; i < me.CardsInDeckSequence.Count; i++)
            {
                me.CardsInDeckSequence[i] = archer;
            }
            World.Until(() => GameManager.InGame, 30, "the match");
            PlayerSession foe = GameManager.OpponentPlayer;
            // The other queued first, so it moves first.
            Assert.False(GameManager.MyTurn);

            // The other (first in the queue) starts: it places a unit of its hand on its cell nearest to us.
            Cell mine = BoardManager.Instance.GetCellFromUnit(me.heroUnit);
            // The cell the foe may drop this card on that is nearest our hero.
            Cell target = BoardManager.Cells.Where(c => BoardManager.IsDroppable(archer, c, foe.playerID)).OrderBy(c => Distance(c, mine)).First();
            string[] hand = null;
            // This polls until all three card titles have been read. A hand still being dealt
            // gives fewer matches.
            World.Until(() => (hand = Regex.Matches(other.Do(Enumerable.Range(0, 3).Select(i => "show \"GameUI(Clone)/Hand/Card " + i + "/Title\"").ToArray()),
                "Title \"(\\w+)\"").Select(m => m.Groups[1].Value).ToArray()).Length == 3, 10, "their hand");
            // The first card in their hand with one of these titles.
            int card = Array.FindIndex(hand, title => new[] { "Imp", "Archer", "Villager", "Healer" }.Contains(title));
            // Then a Mana Vault, which is not a hand card: their hand here shows one card fewer, not two.
            int foeHand = GameSession.FoeHandSize;
            Cell vault = BoardManager.Cells.First(c => c != target && BoardManager.IsDroppable(CardManager.GetCardFromID(47), c, foe.playerID));
            // Each drop is two clicks on a cell: the first picks it, the second confirms.
            other.Do("click \"GameUI(Clone)/Hand/Card " + card + "\"", "click " + At(target), "click " + At(target),
                "click \"GameUI(Clone)/ManaVault\"", "click " + At(vault), "click " + At(vault), "click \"GameUI(Clone)/EndTurn\"");
            World.Until(() => GameManager.MyTurn, 10, "our turn");
            UnitBase theirs = target.GetOccupyingUnit();
            Assert.Equal(foe.playerID, theirs.playerID);
            Assert.Equal(47, vault.GetOccupyingUnit().Card.cardID);
            // Only the hand card counts: the vault came from the ManaVault button.
            Assert.Equal(foeHand - 1, GameSession.FoeHandSize);

            // We place an archer where one step brings it 2 to 3 cells from that unit.
            bool inRange(Cell c) => c.GetOccupyingUnit() == null && Distance(c, target) >= 2 && Distance(c, target) <= 3;
            // A placeable cell with a free neighbour 2 to 3 cells from their unit; step is that
            // neighbour.
            Cell place = BoardManager.GetPlaceArea(archer).First(c => c.neighbours.Any(inRange));
            Cell step = place.neighbours.First(inRange);
            Game.Do("click \"GameUI(Clone)/Hand/" + me.CardsInHand[0].DragDropCard.name + "\"");
            Game.Do("click " + At(place));
            Game.Do("click " + At(place));
            string ours = place.GetOccupyingUnit().UnitGameObject.name;
            Game.Do("click \"GameUI(Clone)/EndTurn\"");
            // Their board lists units as "Name n (Pid)". A line ending in our id shows our turn
            // has reached them.
            other.Await("", " (P" + me.playerID + ")\n");

            // They pass without acting, to give us our second turn.
            other.Do("click \"GameUI(Clone)/EndTurn\"");
            World.Until(() => GameManager.MyTurn, 10, "our second turn");
            Game.Do("drag \"" + ours + "\" " + At(step));
            Game.Do("click " + At(target));
            // The shot takes 1 hit point, so it is checked as MaxHp - 1.
            World.Until(() => theirs.Hp == theirs.MaxHp - 1, 5, "the shot");
            // Their board: the shot comes from the cell ours moved to (from an empty cell it is dropped).
            string name = Regex.Match(other.Do("show"), "^(\\w+ \\d+ \\(P" + foe.playerID + "\\))$", RegexOptions.Multiline).Groups[1].Value;
            other.Await("\"" + name + "/piece_frame/Info/HP\"", "Text \"" + (theirs.MaxHp - 1) + "\"");

            // A surrender ends the match on both sides with the reward screen.
            Game.Do("click \"GameUI(Clone)/Surrender\"");
            Game.Answer("YesNo/Yes");
            World.Until(() => GameObject.Find(Reward) != null, 10, "our reward screen");
            Assert.NotNull(GameObject.Find(Reward + "/DefeatFx"));
            // The loser sees DefeatFx; the winner's screen has VictoryFx.
            other.Await(Reward, "VictoryFx");
            Game.Do("click " + Reward + "/Continue");
            World.Until(() => GameObject.Find(Game.Menu) != null, 10, "the menu");
        }
    }
}
