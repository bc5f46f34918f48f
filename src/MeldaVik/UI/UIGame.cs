/*
 * Holds the battle screen's inspector-set parts in small serializable groups, with one SideUI per
 * side, indexed by each player's UISide. SetUpGameUI has to run first. It stores the player list
 * that ManualUpdate walks each frame, writes each side's name, grows each mana bar from one
 * template icon to GameSession.MaxMana icons, and builds the card that describes a selected unit.
 * The update methods after it only change what those steps made, and ManualUpdate before setup
 * would iterate a null list. Popups, effects and tutorial objects are held here for other code to
 * drive.
 */
using System;
using System.Collections.Generic;
using MeldaVik.AssetManagement;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Session;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MeldaVik.UI
{
    // The battle's screen: each side's hero, life, energy, mana and deck, the turn and its time, the hand and the game's buttons
    public class UIGame : MonoBehaviour
    {
        [Serializable]
        public class SideUI
        {
            public TextMeshProUGUI playerName;
            public Image avatar;
            public TextMeshProUGUI lifeValue;
            public Image lifeBar;
            public TextMeshProUGUI energyValue;
            public Image energyBar;
            public GameObject efxEnergyLimit;
            public Button heroPowerButton;
            public UIPopup manaPopup;
            public Image[] manaBarIcons;
            public ParticleSystem efxNoMana;
            public TextMeshProUGUI handSizeValue;
            public TextMeshProUGUI deckSizeValue;
            public GameObject deckSizeInfinity;
            public Image activeTurnCover;
        }

        [Serializable]
        public class EndTurnUI
        {
            public Button button;
            public Image fill;
            public TextMeshProUGUI timeValue;
            public ParticleSystem efxActive;
        }

        [Serializable]
        public class TimeUI
        {
            public TextMeshProUGUI timeValue;
            public TextMeshProUGUI turnValue;
            public TextMeshProUGUI movementValue;
            public Image movementWarning;
            public Image movementBar;
        }

        [Serializable]
        public class DeckUI
        {
            public Transform deckAnchor;
            public Button shuffle;
        }

        [Serializable]
        public class OptionsUI
        {
            public Button help;
            public GameObject helpScreen;
        }

        [Serializable]
        public class TutorialUI
        {
            public GameObject selectCard, placeCard, manaVaults, endTurn, endTurnAgain, dragToMove, movementCost, selectTarget;
            public GameObject moveHero, moveHeroAgain, healOrAttack, magicCostMana, axemanCanAttack, finishOpponent;
            public GameObject villagerInfo, healerInfo, axemanInfo;
            public float cardZoomScale = 1f;
        }

        /// <summary>
        /// Indexed by a player's UISide or by the side byte passed to UpdateMana and
        /// UpdateHandSize, so any side value must be a valid index into this array.
        /// </summary>
        public SideUI[] sideUI;
        public EndTurnUI endTurnUI;
        public TimeUI timeUI;
        public DeckUI deckUI;
        public OptionsUI optionsUI;
        public TutorialUI tutorialUI;

        public Button manaVaultButton;
        public UIPopup shufflePopup;
        public string shufflePopupText;
        public Image timeWarning;

        public DragDropCard CardUnitDisplay;
        public Transform cardUnitDisplayAnchor;
        public Vector3 cardUnitDisplayOffset;
        public float cardUnitDisplaySize = 1f;

        public Transform handAnchor;
        public float handCardSeparation;
        public float handCardBoundary;
        public CanvasScaler CanvasScaler;

        /// <summary>
        /// Set by SetUpGameUI and read every frame by ManualUpdate.
        /// </summary>
        private List<PlayerSession> _players;

        public void SetUpGameUI(List<PlayerSession> players)
        {
            _players = players;
            foreach (PlayerSession player in players)
            {
                // Only sides that have a player get a name; any other side keeps the text set in
                // the inspector.
                sideUI[player.UISide].playerName.text = player.Name;
            }

            // The mana bar: an icon a point up to the match's limit, made from the first
            foreach (SideUI side in sideUI)
            {
                // Element 0 is the template; the array is then replaced, so any other icons placed
                // in the inspector are no longer referenced by it.
                Image icon = side.manaBarIcons[0];
                side.manaBarIcons = new Image[GameSession.MaxMana];
                for (int i = 0; i < side.manaBarIcons.Length; i++)
                {
                    // Index 0 reuses the template, and the rest are clones appended under the same
                    // parent in order, so with MaxMana 10 the bar holds the original plus 9
                    // copies.
                    side.manaBarIcons[i] = i == 0 ? icon : Instantiate(icon, icon.transform.parent);
                }
            }

            // The card a selected unit is described by
            CardUnitDisplay = Instantiate(AssetManager.Instance.cardModel, cardUnitDisplayAnchor).GetComponent<DragDropCard>();
            CardUnitDisplay.name = "Description";
        }

        public void SetAvatar(PlayerSession player, Sprite sprite)
        {
            sideUI[player.UISide].avatar.sprite = sprite;
        }

        // One icon a mana point; ShowManaCost/HideManaCost mark the ones a card would spend
        public void UpdateMana(byte side, byte mana)
        {
            // With 10 icons and mana 3, icons 0 to 2 show and 3 to 9 hide. Every icon is also
            // re-enabled and has its first child hidden, whatever an earlier call left, so each
            // icon needs at least one child.
            Image[] icons = sideUI[side].manaBarIcons;
            for (int i = 0; i < icons.Length; i++)
            {
                icons[i].gameObject.SetActive(i < mana);
                icons[i].enabled = true;
                icons[i].transform.GetChild(0).gameObject.SetActive(false);
            }
        }

        // The opponent's hand is only a count
        public void UpdateHandSize(byte side)
        {
            // Whichever side is passed, the number written is GameSession.FoeHandSize.
            sideUI[side].handSizeValue.text = GameSession.FoeHandSize.ToString();
        }

        public void UpdateTurn(bool myTurn)
        {
            // The button and its highlight effect follow the same flag, so the effect shows
            // exactly while the button can be pressed.
            endTurnUI.button.interactable = myTurn;
            endTurnUI.efxActive.gameObject.SetActive(myTurn);
        }

        public void ToggleRaycasters(bool enable)
        {
            // Passing true also reaches raycasters on inactive objects, so a panel activated later
            // already has the requested setting.
            foreach (GraphicRaycaster raycaster in GetComponentsInChildren<GraphicRaycaster>(true))
            {
                raycaster.enabled = enable;
            }
        }

        public void ToggleHelp()
        {
            optionsUI.helpScreen.SetActive(!optionsUI.helpScreen.activeSelf);
        }

        // Every frame of the match: the heroes' energy, and the hero power open to a full bar on the player's turn
        public void ManualUpdate()
        {
            foreach (PlayerSession player in _players)
            {
                SideUI side = sideUI[player.UISide];
                // Shows the hero unit's current energy over its card's limit, for example "3 / 5".
                side.energyValue.text = player.heroUnit.energy + " / " + player.heroUnit.Card.energyLimit;
                // The power opens only for the main player, on their turn, with energy exactly at
                // the limit: 5 of 5 enables it, 4 of 5 does not, and an opponent's button is
                // always disabled.
                side.heroPowerButton.interactable = player == GameManager.MainPlayer && GameManager.MyTurn
                    && player.heroUnit.energy == player.heroUnit.Card.energyLimit;
            }
        }

        public bool GetMouseOverUI()
        {
            // Gives false when the scene has no EventSystem, instead of dereferencing null.
            return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
        }
    }
}
