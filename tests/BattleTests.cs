using System.IO;
using System.Linq;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Session;
using MeldaVik.FiendLegion.Unit;
using UnityEngine;
using Xunit;

namespace MeldaVik.Tests
{
    public class BattleTests
    {
        private const string Setup = Game.Menu + "/UIMultiplayerWindow";
        private const string UI = "GameUI(Clone)/";
        private const string Reward = "Managers/BaseUI/P_Reward_menu";

        private static PlayerSession Me => GameManager.MainPlayer;
        private static PlayerSession Cpu => GameManager.OpponentPlayer;

        // Play, VS. CPU, Quick Match: the map loads and the player's first turn begins.
        private static void StartMatch()
        {
            Game.Start();
            Game.Do("click " + Game.Menu + "/Buttons/Play");
            if (!Game.Do("show " + Setup + "/Opponent").Contains("VS. CPU"))
            {
                Game.Do("click " + Setup + "/Opponent");
            }
            Game.Do("click " + Setup + "/QuickMatch");
            World.Until(() => GameManager.InGame && GameManager.MyTurn, 30, "the match against the CPU");
        }

        // Waits for the reward's figures, returns that screen and continues to the menu.
        private static string Continue()
        {
            World.Until(() => GameObject.Find(Reward + "/Info") != null, 10, "the reward");
            World.Step(3);
            string screen = Game.Do("show " + Reward);
            Game.Do("click " + Reward + "/Continue");
            World.Until(() => GameManager.CurState == GameState.Init && GameObject.Find(Game.Menu + "/Buttons") != null, 10, "the menu");
            return screen;
        }

        // Back to the menu whatever happened: surrender a running match, continue from its reward.
        private static void Leave()
        {
            if (GameManager.InGame)
            {
                Game.Do("click " + UI + "Surrender");
                Game.Answer("YesNo/Yes");
            }
            if (GameManager.CurState == GameState.GameEnd)
            {
                Continue();
            }
        }

        [Fact]
        public void Explore()
        {
            StartMatch();
            try
            {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                Game.Do("click " + UI + "EndTurn");
                World.Until(() => GameManager.MyTurn, 60, "my turn");
                var t1 = sw.Elapsed;
                var tower = BoardManager.BlueTower;
                Cell tc = BoardManager.Instance.GetCellFromUnit(tower);
                Cell rc = BoardManager.Instance.GetCellFromUnit(BoardManager.RedTower);
                File.WriteAllText("/tmp/hn/1.txt", t1 + "\n" + tc.name + " " + tc.X + "," + tc.Y + " n=" + string.Join(",", tc.neighbours.Select(c => c.name)) + "\nred " + rc.name + " " + rc.X + "," + rc.Y
                    + "\ncells " + BoardManager.Cells.Count + "\n" + string.Join(" ", BoardManager.Cells.Select(c => c.name + ":" + c.X + "," + c.Y + ":" + c.TileType)));
                Game.Do("click " + UI + "Surrender");
                Game.Answer("YesNo/Yes");
                Continue();
                File.WriteAllText("/tmp/hn/2.txt", Game.Do("show Managers"));
            }
            finally
            {
                Leave();
            }
        }
    }
}
