using System.Linq;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Unit;
using UnityEngine;
using Xunit;

namespace MeldaVik.Tests
{
    public class TutorialTests
    {
        private const string Setup = Game.Menu + "/UIMultiplayerWindow";
        private const string UI = "GameUI(Clone)/";
        private const string Mask = "Managers/BaseUI/Mask";
        private const string Reward = "Managers/BaseUI/P_Reward_menu";

        // The hints on screen now
        private static string Hints() => string.Join(",", GameObject.Find(UI + "Tutorial").transform.Cast<Transform>()
            .Where(t => t.gameObject.activeSelf).Select(t => t.name));

        // Waits until exactly these hints show: the ones before them have cleared
        private static void Expect(string hints) => World.Until(() => Hints() == hints, 5, "hints [" + hints + "], shown [" + Hints() + "]");

        private static UnitBase On(int cell) => BoardManager.cellMap[cell].GetOccupyingUnit();

        /// <summary>
        /// Unit names are quoted because the command line splits on spaces.
        /// </summary>
        private static string Name(int cell) => "\"" + On(cell).UnitGameObject.name + "\"";

        // Picks a lit cell and confirms on it
        private static void Place(int cell)
        {
            Game.Do("click Board/cell_" + cell);
            Game.Do("click Board/cell_" + cell);
        }

        // The bot's round, then the player's turn opening on the zoomed card behind the mask with its info
        private static void EndTurn(string card)
        {
            Game.Do("click " + UI + "EndTurn");
            // The bot's whole round runs in between, hence the long wait.
            World.Until(() => GameManager.MyTurn && GameObject.Find(Mask + "/" + card) != null, 30, card + " behind the mask");
            Assert.Contains("Title \"" + card + "\"", Game.Do("show " + Mask));
        }

        [Fact]
        public void TheTutorialAdvancesOnThePlayersActionsToTheEnd()
        {
            Game.Start();
            Game.Do("click " + Game.Menu + "/Buttons/Play");
            Game.Do("click " + Setup + "/Modes/Tutorial");
            // The button flips between the CPU and an online opponent; the tutorial needs the CPU.
            if (!Game.Do("show " + Setup + "/Opponent").Contains("VS. CPU"))
            {
                Game.Do("click " + Setup + "/Opponent");
            }
            Game.Do("click " + Setup + "/QuickMatch");
            // The reward screen sends the hero's experience: its answer comes before we leave
            int heroAnswers = 0;
            // The handler is removed in finally so it doesn't outlive this test.
            NetworkManager.NetWorkMessageHandler counter = data => heroAnswers++;
            NetworkManager.AddHandler(NetworkMessageType.Hero, counter);
            try
            {
                // DumbBot opens on 43; the villager is shown, a click on the mask lets the player pick it
                World.Until(() => GameManager.MyTurn && GameObject.Find(Mask + "/Villager") != null, 30, "the villager behind the mask");
                Assert.Equal(GameManager.OpponentPlayer.playerID, On(43).playerID);
                Assert.Equal(3, GameManager.OpponentPlayer.heroUnit.Hp);
                Assert.Equal("", Hints());
                Game.Do("click " + Mask);
                Expect("SelectCard");
                // Only the lit cell takes the card: a locked one is not hit.
                Assert.StartsWith("not hit", Game.Do("drag \"" + UI + "Hand/Card 0\" Board/cell_40"));
                Assert.Null(On(40));
                Game.Do("click \"" + UI + "Hand/Card 0\"");
                Expect("PlaceCard");
                // The highlight sits on cell 41, the only lit cell.
                Assert.Equal(BoardManager.cellMap[41].transform.position, GameObject.Find("CellHighlight(Clone)").transform.position);
                Place(41);
                Expect("ManaVaults");
                Game.Do("click " + UI + "ManaVault");
                Place(47);
                Expect("EndTurn");
                Assert.Equal(47, On(47).Card.cardID);

                // Round 2: DumbBot drops on 34; the healer is shown, the villager moves, strikes the imp on 43, the tower steps up
                EndTurn("Healer");
                Assert.Equal("", Hints());
                Assert.Equal(GameManager.OpponentPlayer.playerID, On(34).playerID);
                Game.Do("click " + Mask);
                Expect("DragToMove");
                Game.Do("drag " + Name(41) + " Board/cell_52");
                // Moving shows two hints at once, in this order.
                Expect("MovementCost,SelectTarget");
                // The villager stays selected after its move: the hint asks only for the enemy.
                Assert.Same(On(52), BoardManager.CurUnit);
                Game.Do("click Board/cell_43");
                Expect("MoveHero");
                Assert.Null(On(43));
                Game.Do("drag Tower(Clone) Board/cell_40");
                Expect("SelectCard");
                Game.Do("click \"" + UI + "Hand/Card 0\"");
                Place(51);
                Expect("EndTurnAgain");

                // Round 3: DumbBot moves 34 to 43, strikes and drops on 53; heal, strike, tower again, the axeman acts on placing
                EndTurn("Axeman");
                Assert.True(On(34) == null && On(43).playerID == GameManager.OpponentPlayer.playerID && On(53) != null);
                Assert.True(On(52).Hp < On(52).MaxHp);
                Game.Do("click " + Mask);
                Expect("HealOrAttack");
                Game.Do("click " + Name(51));
                Expect("MagicCostMana");
                Game.Do("click " + Name(52));
                // "" means every hint has cleared.
                Expect("");
                World.Until(() => On(52).Hp == On(52).MaxHp, 5, "the villager healed");
                Game.Do("click " + Name(52));
                Game.Do("click " + Name(43));
                Expect("MoveHeroAgain");
                Game.Do("drag Tower(Clone) Board/cell_41");
                Expect("SelectCard");
                Game.Do("click \"" + UI + "Hand/Card 0\"");
                Expect("AxemanCanAttack");
                Place(43);
                Expect("");
                Game.Do("click Board/cell_43");
                Game.Do("click " + Name(53));
                Expect("EndTurnAgain");

                // Round 4: DumbBot moves its tower 45 to 55; the axeman finishes it
                Game.Do("click " + UI + "EndTurn");
                World.Until(() => GameManager.MyTurn, 30, "the last turn");
                Expect("FinishOpponent");
                Assert.Same(BoardManager.RedTower, On(55));
                // The tower moved away from 45, which leaves that cell free for the axeman's move.
                Game.Do("drag " + Name(43) + " Board/cell_45");
                Game.Do("click Board/cell_55");
                World.Until(() => GameObject.Find(Reward + "/Victory") != null, 10, "the victory");
            }
            finally
            {
                // A failed test leaves the match by surrendering, so the next test starts from the
                // menu.
                if (GameManager.InGame)
                {
                    Game.Do("click " + UI + "Surrender");
                    Game.Answer("YesNo/Yes");
                }
                if (GameManager.CurState == GameState.GameEnd)
                {
                    // Leaving before the hero answer arrives would let it reach a later test.
                    World.Until(() => GameObject.Find(Reward + "/Info") != null && heroAnswers > 0, 10, "the reward");
                    Game.Do("click " + Reward + "/Continue");
                }
                NetworkManager.RemoveHandler(NetworkMessageType.Hero, counter);
            }
            // Done only once the state is back to Init with the menu buttons shown.
            World.Until(() => GameManager.CurState == GameState.Init && GameObject.Find(Game.Menu + "/Buttons") != null, 10, "the menu");
        }
    }
}
