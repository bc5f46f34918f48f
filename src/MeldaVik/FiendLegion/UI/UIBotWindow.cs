/*
 * On opening, fills both PlayerSession sides for a local match against a bot. The main player's
 * side comes from the signed-in record and chosen deck, and the bot's from a fresh hero built from
 * its configured card and a configured card list; the tutorial swaps in its own decks and start
 * orders. It then sets the bot behaviour, sets up GameManager with a single-player session, builds
 * the id lookup and loads a random map scene.
 */
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Entity;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Session;
using MeldaVik.UI;
using UnityEngine;

namespace MeldaVik.FiendLegion.UI
{
    // A match against the CPU: set up on opening as UIMatchingWindow does for an online one, the bot's side from its own data
    public class UIBotWindow : UIWindow
    {
        public string botName = "CPU";
        public Card botHero;
        public CardList botDeck;
        public CardList tutorialDeck;
        public CardList tutorialBotDeck;
        public BotBehaviour behaviour;
        public MapList mapList;

        public override void OnOpen(object message)
        {
            base.OnOpen(message);
            // The tutorial deals its own decks, and the bot opens it (TutorialManager and DumbBot count on both)
            bool tutorial = GameManager.GameMode.name == "Tutorial";

            PlayerSession myData = PlayerManager.Instance.MainPlayerSession;
            myData.playerID = PlayerManager.MainPlayerEntity.PlayerID;
            myData.hero = PlayerManager.MainPlayerEntity.Heroes[PlayerManager.MainPlayerEntity.chosenHero];
            myData.colour = PlayerManager.GetColour(PlayerManager.MainPlayerEntity.colour);
            myData.MySide = Side.Left;
            myData.startOrder = tutorial ? 1 : 0;
            myData.UISide = 0;
            // Appended to, not replaced, so cards already in the list stay unless CleanUp has
            // replaced the session.
            myData.CardsInDeckSequence.AddRange(tutorial ? tutorialDeck.Cards : PlayerManager.Instance.GetCurrentDeck().Sequence);

            PlayerSession oppoData = PlayerManager.Instance.GetOppoPlayerSession();
            // One above the player's id, so the two keys in CreatePlayerDictionary differ.
            oppoData.playerID = myData.playerID + 1;
            oppoData.Name = botName;
            oppoData.hero = new HeroEntity(botHero, 0, 0, 0);
            // The bot takes whichever colour the player does not have.
            oppoData.colour = PlayerManager.GetColour(PlayerManager.MainPlayerEntity.colour == PlayerColour.Blue ? PlayerColour.Red : PlayerColour.Blue);
            oppoData.MySide = Side.Right;
            // The two start orders are swapped between tutorial and normal play.
            oppoData.startOrder = tutorial ? 0 : 1;
            oppoData.UISide = 1;
            oppoData.CardsInDeckSequence.AddRange((tutorial ? tutorialBotDeck : botDeck).Cards);

            BotBase.behaviour = behaviour;
            GameManager.Setup(new SinglePlayerSession());
            GameManager.PlayType = PlayType.Local;
            // Runs only after both playerIDs are set, since the lookup is keyed by them.
            PlayerManager.CreatePlayerDictionary();
            // The int Random.Range excludes its upper bound, so the index is 0 to Count - 1.
            SceneManager.Instance.LoadScene(mapList.maps[Random.Range(0, mapList.maps.Count)].Scene, true);
        }
    }
}
