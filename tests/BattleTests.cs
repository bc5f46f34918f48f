using System.IO;
using MeldaVik.FiendLegion.Managers;
using UnityEngine;
using Xunit;

namespace MeldaVik.Tests
{
    public class BattleTests
    {
        private const string Setup = Game.Menu + "/UIMultiplayerWindow";

        [Fact]
        public void Explore()
        {
            Game.Start();
            Game.Do("click " + Game.Menu + "/Buttons/Play");
            File.WriteAllText("/tmp/hn/1.txt", Game.Do("show " + Setup));
            if (!Game.Do("show " + Setup + "/Opponent").Contains("CPU"))
                Game.Do("click " + Setup + "/Opponent");
            Game.Do("click " + Setup + "/QuickMatch");
            World.Until(() => GameManager.InGame, 30, "in game");
            World.Step(3);
            File.WriteAllText("/tmp/hn/2.txt", Game.Do("show"));
        }
    }
}
