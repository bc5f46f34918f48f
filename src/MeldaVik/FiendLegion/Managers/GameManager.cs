/*
 * Runs one match for a local player and an opponent, and ties the game session, the board, the
 * card manager and the in-game UI together through static state. Setup copies rule values from
 * GameMode and GameSettings into GameSession and picks the two players. Begin then builds the
 * camera, UI and board, and starts the session. Update, while InGame is set, turns mouse clicks
 * into deselection. The static Update* and Show* methods refresh the HUD from player state.
 * Operations that span turns are queued on the session. EndGame plays the tower effects and opens
 * the reward menu, and CleanUp resets the shared managers and the surrender flag.
 */
using DigitalRuby.Tween;
using MeldaVik.MessagingSystem;
using MeldaVik;
using MeldaVik.AssetManagement;
using MeldaVik.Core;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Entity;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Session;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.UI;
using MeldaVik.Utility;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MeldaVik.FiendLegion.Managers
{
	public class GameManager : SingletonComponent<GameManager>
	{
		public static PlayType PlayType = PlayType.MultiPlayer;
		private static GameSession _curGameSession;

		private const string EMPTY_PLANE_NAME = "Quad";
		private const int WARNING_SCALE = 10;
		private const float WARNING_TIME_LEFT = 10f;
		private const float EXPLODING_TIME = 2.2f;

		private static BoardManager _boardManager;
		private static CardManager _cardManager;

		private static bool _surrender;

		public static CameraController cameraController;

		public static PlayerSession CurPlayer;
		public static PlayerSession MainPlayer;
		public static PlayerSession OpponentPlayer;

		public static GameMode GameMode;
		public static GameSettings GameSettings;
		public static Level currentMap;

		public static string Round = string.Empty;

		public static GameObject mouseClickObject;

		public static bool InGame;

		public static GameManager Instance => _Instance;

		/// <summary>
		/// Reading with no session yet gives GameState.Init, but setting it writes straight to the
		/// session, so the setter needs Setup to have run first.
		/// </summary>
		public static GameState CurState
		{
			get => (_curGameSession == null) ? GameState.Init : _curGameSession.CurState;
			set => _curGameSession.CurState = value;
		}

		public static UIGame GameUI { get; private set; }

		public static bool MyTurn => (CurPlayer == MainPlayer);

		/// <summary>
		/// True when the pointer is not over UI and the click ray hit nothing or hit the board's
		/// empty plane, whose object is named EMPTY_PLANE_NAME.
		/// </summary>
		public static bool PressedEmpty => (!GameUI.GetMouseOverUI() && (mouseClickObject == null || mouseClickObject.name == EMPTY_PLANE_NAME));

		public void Initialize()
		{
			_boardManager = BoardManager.Instance;
			_cardManager = CardManager.Instance;
		}

		private static void AddHandlers()
		{
			MessageManager.AddHandler(typeof(UIButtonClickedMessage), OnUIButtonClicked);
		}

		private static void RemoveHandlers()
		{
			MessageManager.RemoveHandler(typeof(UIButtonClickedMessage), OnUIButtonClicked);
		}

		/// <summary>
		/// Must run before Begin. The static GameSession limits are written before Initialize so
		/// the session starts with this mode's rules. Players[0] is always the local player and
		/// Players[1] the opponent, so the session needs at least two players.
		/// </summary>
		public static void Setup(GameSession session)
		{
			_curGameSession = session;
			GameSession.MaxHandSize = GameMode.maximumHandSize;
			GameSession.TurnTime = GameMode.turnTime;
			GameSession.ManaRegenRate = GameMode.manaRegenRate;
			GameSession.StartMovePoint = GameSettings.moveLimit;
			GameSession.MaxMana = GameSettings.manaLimit;

			_curGameSession.Initialize();

			MainPlayer = _curGameSession.Players[0];
			OpponentPlayer = _curGameSession.Players[1];
		}

		/// <summary>
		/// The order matters: GameUI must exist before avatars and bars are set, and the board must
		/// be set up before the towers are read as hero units. If the session state is already
		/// GameEnd after the heroes are placed, the match ends here with no seeding, no card setup
		/// and no session start.
		/// </summary>
		public void Begin()
		{
			AddHandlers();

			Transform cameraRoot = GameObject.FindGameObjectWithTag("MainCamera").transform.root;
			cameraController = cameraRoot.GetComponent<CameraController>();
			cameraController.mainCamera.GetComponent<AudioSource>().clip = currentMap.music;
			cameraController.mainCamera.GetComponent<AudioSource>().Play();

			SetUpGameUI();

			// The camera is flipped for the right side so the local player's side is shown the
			// same way whichever side they hold.
			if (MainPlayer.MySide == Side.Right)
			{
				cameraController.FlipCamera(-1);
			}
			else
			{
				cameraController.FlipCamera(+1);
			}


			_boardManager.Initialize();
			_boardManager.SetupBoard(EMPTY_PLANE_NAME);

			MainPlayer.heroUnit = BoardManager.BlueTower;
			OpponentPlayer.heroUnit = BoardManager.RedTower;

			HeroEntity heroEntity;
			foreach (PlayerSession playerSession in _curGameSession.Players)
			{
				heroEntity = playerSession.hero;
				playerSession.heroUnit.SetHero(heroEntity);
				playerSession.heroUnit.OnBoard();

				GameUI.SetAvatar(playerSession, heroEntity.Config.HandTexture);
				UpdateHeroEnergy(playerSession);
				UpdateMana(playerSession);
			}

			if (CurState == GameState.GameEnd)
			{
				Debug.LogWarning("Not enough players to begin the match. Count: " + _curGameSession.AlivePlayerCount);
				EndGame();
				return;
			}

			// Seeds Unity's random generator from TimeManager.ServerUnixTime, truncated to int,
			// before CardManager initializes.
			SetRandomSeed();
			_cardManager.Initialize();

			_curGameSession.Begin();

			cameraController.AnimateCamera();

			InGame = true;
		}

		private void SetUpGameUI()
		{
			// Loads the game UI prefab from the folder for the system language.
			GameUI = AssetManager.Instance.GetInstance(StaticStrings.UIPrefab + LocalizationManager.SystemLanguage + "/" + StaticStrings.GetFilePath(FilePath.UI_GameUI)).GetComponent<UIGame>();
			GameUI.SetUpGameUI(_curGameSession.Players);

			// A deck limit of zero or less leaves the infinity icon in place of a deck count.
			if (GameMode.deckLimit > 0)
			{
				foreach (PlayerSession playerSession in _curGameSession.Players)
				{
					GameUI.sideUI[playerSession.UISide].deckSizeInfinity.SetActive(false);
					GameUI.sideUI[playerSession.UISide].deckSizeValue.gameObject.SetActive(true);
				}
			}
		}

		private void Update()
		{
			if (!InGame)
				return;

			if (GameMode.turnTime > 0)
			{
				GameUI.endTurnUI.fill.fillAmount = _curGameSession.TurnTimePercentage;
			}

			GameUI.ManualUpdate();

			// Deselection happens only when both the press and the release landed on empty space.
			// A drag that starts on a unit and ends on empty ground keeps the selection. A
			// right-button release always clears it.
			if (Input.GetMouseButtonDown(0))
			{
				GetMouseClickObject();
				firstPressEmpty = PressedEmpty;
			}
			else if (Input.GetMouseButtonUp(0))
			{
				GetMouseClickObject();

				if (PressedEmpty && firstPressEmpty)
				{
					BoardManager.DeselectUnit(BoardManager.CurUnit);
					DragDropCard.DeselectCurrentCard();
				}

				firstPressEmpty = false;
			}
			else if (Input.GetMouseButtonUp(1))
			{
				BoardManager.DeselectUnit(BoardManager.CurUnit);
				DragDropCard.DeselectCurrentCard();
			}
		}

		/// <summary>
		/// Casts up to 100 units from the main camera through the mouse and stores the hit object
		/// in mouseClickObject, or null on a miss.
		/// </summary>
		public static GameObject GetMouseClickObject()
		{
			RaycastHit hit;
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

			if (Physics.Raycast(ray, out hit, 100))
			{
				mouseClickObject = hit.transform.gameObject;
			}
			else
			{
				mouseClickObject = null;
			}

			return mouseClickObject;
		}

		/// <summary>
		/// Ends the local turn on screen: the cover goes over the local side and comes off the
		/// opponent's. The shuffle popup is refreshed with the current shuffle cost.
		/// </summary>
		public static void ShowEndTurnImage()
		{
			_curGameSession.UpdateTime();

			GameUI.UpdateTurn(false);
			GameUI.sideUI[MainPlayer.UISide].activeTurnCover.enabled = true;
			GameUI.sideUI[OpponentPlayer.UISide].activeTurnCover.enabled = false;

			GameUI.shufflePopup.Message = string.Format(GameUI.shufflePopupText, _curGameSession.ShuffleCost);

			GameUI.endTurnUI.efxActive.gameObject.SetActive(false);
		}

		public static void ShowStartTurnImage()
		{
			_curGameSession.UpdateTime();

			GameUI.UpdateTurn(true);
			GameUI.sideUI[MainPlayer.UISide].activeTurnCover.enabled = false;
			GameUI.sideUI[OpponentPlayer.UISide].activeTurnCover.enabled = true;

			GameUI.shufflePopup.Message = string.Format(GameUI.shufflePopupText, _curGameSession.ShuffleCost);
		}

		public static void SetShuffleAvailability(bool enable)
		{
			GameUI.deckUI.shuffle.interactable = (enable && GameMode.allowShuffle);
		}

		/// <summary>
		/// Enabled only on the local player's turn with at least the mana cost of card ID 47.
		/// </summary>
		public static void UpdateManaVaultAvailability()
		{
			GameUI.manaVaultButton.interactable = (
				MyTurn &&
				MainPlayer.Mana >= CardManager.GetCardFromID(47).ManaCost
			);
		}

		private static bool firstPressEmpty;

		/// <summary>
		/// Worked example: gameTime 125.7 gives "02:05". With TurnTime 30 and turnTime 22.4, the
		/// turn counter shows 8. That is below WARNING_TIME_LEFT, so the warning shows if it is the
		/// local turn and turns are timed. The warning's x scale is stretched by the screen aspect
		/// ratio.
		/// </summary>
		public static void UpdateTimer(float gameTime, float turnTime, int round)
		{
			var timeLeftInTurn = Mathf.Max(GameSession.TurnTime - (int)turnTime, 0);
			var minutes = (int)gameTime / 60;
			var seconds = (int)gameTime - minutes * 60;

			GameUI.timeUI.timeValue.text = string.Format("{0:D2}:{1:D2}", minutes, seconds);
			GameUI.timeUI.turnValue.text = string.Format("Round {0}", round);
			GameUI.endTurnUI.timeValue.text = timeLeftInTurn.ToString();

			Round = round.ToString();

			if (MyTurn && timeLeftInTurn < WARNING_TIME_LEFT && GameMode.turnTime > 0)
			{
				GameUI.timeWarning.gameObject.SetActive(true);
				GameUI.timeWarning.transform.localScale = new Vector3(
					WARNING_SCALE * (Screen.width / (float)Screen.height),
					WARNING_SCALE,
					WARNING_SCALE
				);
			}
			else
			{
				GameUI.timeWarning.gameObject.SetActive(false);
			}
		}

		public static void UpdateMana(PlayerSession player)
		{
			GameUI.UpdateMana(player.UISide, player.Mana);
			UpdateManaPopup(player);
		}

		public static void UpdateFoeHandSize()
		{
			GameUI.UpdateHandSize(OpponentPlayer.UISide);
		}

		/// <summary>
		/// Shows current mana, the next turn's regen and the regen two rounds on. Indexes are
		/// clamped to the last entry of ManaRegenRate. A regen of zero or less is shown unsigned in
		/// red. Each field unit whose start-turn skill is named "Mana Vault" adds one to the green
		/// bonus.
		/// </summary>
		public static void UpdateManaPopup(PlayerSession player)
		{
			string colorPos = "00FF00";
			string colorNeg = "FF0000";

			string amount = string.Empty;
			string hexColor = colorPos;

			int manaRegen = player.ManaRegenRate[Mathf.Min(player.ManaIndex + 1, player.ManaRegenRate.Count - 1)];

			if (manaRegen > 0)
			{
				amount += '+' + manaRegen.ToString();
			}
			else
			{
				amount += manaRegen;
				hexColor = colorNeg;
			}

			byte manaGenBoost = 0;
			foreach (var unit in player.CardsInField)
			{
				if (unit.Skills.OnStartTurn && unit.Skills.OnStartTurn.Name == "Mana Vault")
				{
					manaGenBoost++;
				}
			}

			if (manaGenBoost > 0)
			{
				amount += UIManager.Colourize(" (+" + manaGenBoost + ")", Color.green);
			}

			GameUI.sideUI[player.UISide].manaPopup.Message = "Current " + UIManager.Colourize("Mana", "81C8FF") + ": " + player.Mana;
			GameUI.sideUI[player.UISide].manaPopup.Message += "\nNext Turn: " + UIManager.Colourize(amount, hexColor);
			GameUI.sideUI[player.UISide].manaPopup.Message += "\nRound " + (GameSession.Round + 2) + ": " + UIManager.Colourize("+" + player.ManaRegenRate[Mathf.Min(player.ManaIndex + 2, player.ManaRegenRate.Count - 1)], colorPos);
		}

		/// <summary>
		/// Turns an absolute value into a delta, so clamping and HUD refresh stay in ChangeMana.
		/// Example: Mana 6, value 2 gives diff 4 and ChangeMana(-4).
		/// </summary>
		public static void SetMana(PlayerSession player, int value)
		{
			int diff = player.Mana - value;
			ChangeMana(player, -diff);
		}

		/// <summary>
		/// Clamps to 0..MaxMana before the byte cast. With MaxMana 10, Mana 7 plus 5 gives 10, and
		/// Mana 3 minus 9 gives 0. Only the local player's hand is re-masked.
		/// </summary>
		public static void ChangeMana(PlayerSession player, int amount)
		{
			int newMana = Mathf.Min(player.Mana + amount, GameSession.MaxMana);
			player.Mana = (byte)Mathf.Max(newMana, 0);
			UpdateMana(player);
			UpdateManaVaultAvailability();

			if (player == MainPlayer)
			{
				CardManager.MaskCards();
			}
		}

		/// <summary>
		/// Previews a cost by hiding icons from the top of the bar down. With 5 mana and cost 3,
		/// icons 4, 3 and 2 are hidden. With cost 7, icons 4 to 0 are hidden and the no-mana effect
		/// shows. HideManaCost restores icons 0 to Mana-1.
		/// </summary>
		public static void ShowManaCost(int cost)
		{
			byte curMana = MainPlayer.Mana;

			if (cost == 0)
				return;

			for (int i = curMana - 1; i >= Mathf.Max(curMana - cost, 0); i--)
			{
				GameUI.sideUI[MainPlayer.UISide].manaBarIcons[i].enabled = false;
				GameUI.sideUI[MainPlayer.UISide].manaBarIcons[i].transform.GetChild(0).gameObject.SetActive(true);
			}

			GameUI.sideUI[MainPlayer.UISide].efxNoMana.gameObject.SetActive(cost > curMana);
		}

		public static void HideManaCost()
		{
			for (int i = 0; i < MainPlayer.Mana; i++)
			{
				GameUI.sideUI[MainPlayer.UISide].manaBarIcons[i].enabled = true;
				GameUI.sideUI[MainPlayer.UISide].manaBarIcons[i].transform.GetChild(0).gameObject.SetActive(false);
			}

			GameUI.sideUI[MainPlayer.UISide].efxNoMana.gameObject.SetActive(false);
		}

		/// <summary>
		/// The target is the player whose turn it is not. Their next-turn regen entry is set to
		/// zero, and a delayed operation restores the saved value after the duration. When
		/// ManaIndex sits at Count-2 it is stepped back one first. With 5 entries, index 3 becomes
		/// 2, so entry 3 is zeroed instead of the last entry.
		/// </summary>
		public static void SiphonMana(byte duration)
		{
			PlayerSession targetPlayer = OpponentPlayer;

			if (CurPlayer != MainPlayer)
			{
				targetPlayer = MainPlayer;
			}

			if (targetPlayer.ManaIndex == targetPlayer.ManaRegenRate.Count - 2)
			{
				targetPlayer.ManaIndex--;
			}

			int index = Mathf.Min(targetPlayer.ManaIndex + 1, targetPlayer.ManaRegenRate.Count - 1);
			byte origValue = targetPlayer.ManaRegenRate[index];
			targetPlayer.ManaRegenRate[index] = 0;

			AddDelayedOp(duration, delegate
			{
				targetPlayer.ManaRegenRate[index] = origValue;
			});

			UpdateManaPopup(targetPlayer);
		}

		/// <summary>
		/// Has effect only outside the local player's turn. It stores the block duration and card
		/// type and blocks every card in the local hand.
		/// </summary>
		public static void BlockHand(byte duration, CardType type)
		{
			if (CurPlayer != MainPlayer)
			{
				MainPlayer.DropBlocked = duration;
				MainPlayer.DropBlockType = type;

				foreach (CardUnit card in MainPlayer.CardsInHand)
				{
					card.Block(true);
				}
			}
		}

		/// <summary>
		/// An amount of -1 means "use the player's MovePoint". The bar tweens to amount /
		/// staminaLimit, so 3 of 5 gives 0.6, and zero shows the movement warning.
		/// </summary>
		public static void UpdateMovementPoint(PlayerSession player, int amount = -1)
		{
			if (amount == -1)
				amount = player.MovePoint;

			GameUI.timeUI.movementValue.text = amount.ToString();
			GameUI.timeUI.movementWarning.gameObject.SetActive(amount == 0);
			GameUI.timeUI.movementBar.gameObject.Tween(
				"MoveBar",
				GameUI.timeUI.movementBar.fillAmount,
				amount / (float)player.staminaLimit,
				0.2f,
				TweenScaleFunctions.SineEaseInOut,
				(t2) => GameUI.timeUI.movementBar.fillAmount = t2.CurrentValue);
		}

		public static void ShowCardDescription(Card card)
		{
			GameUI.CardUnitDisplay.SetCard(card);
			GameUI.CardUnitDisplay.deltaHandler.SetTargetPos(GameUI.cardUnitDisplayOffset, -1);
		}

		public static void HideCardDescription()
		{
			GameUI.CardUnitDisplay.deltaHandler.SetTargetPos(Vector3.zero, -1);
		}

		public static void UpdateDeckSize(PlayerSession player)
		{
			GameUI.sideUI[player.UISide].deckSizeValue.text = player.CardsInDeck.Count.ToString();
		}

		/// <summary>
		/// The tween key includes the side, so each side's life bar animates on its own.
		/// </summary>
		public static void UpdateTowerHp(byte side, int curHp, int maxHp)
		{
			GameUI.sideUI[side].lifeValue.text = string.Format("{0} / {1}", curHp, maxHp);

			Image barImage = GameUI.sideUI[side].lifeBar;

			barImage.gameObject.Tween(
				"LifeBar " + side,
				barImage.fillAmount,
				curHp / (float)maxHp,
				0.5f,
				TweenScaleFunctions.SineEaseInOut,
				(t2) =>
				{
					barImage.fillAmount = t2.CurrentValue;
				});
		}

		/// <summary>
		/// When activeNow is set, the operation runs at once and that counts as one turn. For
		/// example, 3 turns registers a continuous operation with 2 left.
		/// </summary>
		public void AddCrossTurnOp(int turnsLeft, Action operation, bool activeNow)
		{
			if (activeNow)
			{
				operation();
				turnsLeft -= 1;
			}

			_curGameSession.AddTurnOperation(operation, turnsLeft, OperationType.Continuous);
		}

		/// <summary>
		/// Returns early if this side has no energy bar. The bar tweens to energy / energyLimit
		/// under a key per player, and when the tween ends the limit effect shows only if energy
		/// equals the limit exactly.
		/// </summary>
		public static void UpdateHeroEnergy(PlayerSession player)
		{
			Image barImage = GameUI.sideUI[player.UISide].energyBar;

			if (barImage == null)
				return;

			barImage.gameObject.Tween(
				"EnergyBar " + player.playerID,
				barImage.fillAmount,
				player.heroUnit.energy / (float)player.heroUnit.Card.energyLimit,
				0.3f,
				TweenScaleFunctions.SineEaseInOut,
				(t2) =>
				{
					barImage.fillAmount = t2.CurrentValue;
				},
				(t) =>
				{
					bool full = (player.heroUnit.energy == player.heroUnit.Card.energyLimit);
					GameUI.sideUI[player.UISide].efxEnergyLimit.SetActive(full);
				});
		}

		/// <summary>
		/// The duration is doubled before it is handed to the session as a delayed turn operation,
		/// so 2 becomes 4.
		/// </summary>
		private static void AddDelayedOp(int turnsLeft, Action operation)
		{
			_curGameSession.AddTurnOperation(operation, turnsLeft * 2, OperationType.Delayed);
		}

		public static void ChangeState(GameState state)
		{
			CurState = state;
		}

		private static void SetRandomSeed()
		{
			UnityEngine.Random.InitState((int)TimeManager.ServerUnixTime);
		}

		/// <summary>
		/// Queues a PlaceCardMessage for the card and the cell under the mouse,
		/// Cell.CurCellMouseIn.
		/// </summary>
		public static void DropCard(CardUnit card, Cell cell)
		{
			MessageManager.AddMessage(new PlaceCardMessage(card, Cell.CurCellMouseIn));
		}

		/// <summary>
		/// Surrender only arms a flag and opens a yes/no panel. A later Accept reports a loss for
		/// the local player only while the flag is set, and Decline clears it. A true return marks
		/// the message as handled. Decline and unknown messages return false.
		/// </summary>
		private static bool OnUIButtonClicked(Message msg)
		{
			UIButtonClickedMessage message = msg as UIButtonClickedMessage;

			switch (message.Message)
			{
				case SystemMessage.Surrender:
					_surrender = true;
					UIManager.Instance.LoadAndOpenWindow(StaticStrings.UIPrefab + LocalizationManager.SystemLanguage + "/" + StaticStrings.GetFilePath(FilePath.UI_ConfirmPanel), new UI.PopupArgs("Are you sure you want to surrender?", FiendLegion.UI.PopupArgs.YESNO));
					return true;

				case SystemMessage.Accept:
					if (_surrender)
					{
						MessageManager.AddMessage(new PlayerStatusMessage(MainPlayer.playerID, PlayerStatus.Loss));
					}
					return true;

				case SystemMessage.Decline:
					_surrender = false;
					break;

				case SystemMessage.Help:
					GameUI.ToggleHelp();
					return true;

				// With enough mana for card ID 47, selections are cleared, the cost is previewed,
				// and a drag card with no second argument is built from card 47. Placement mode
				// then begins.
				case SystemMessage.Mana:
					Card mana = CardManager.GetCardFromID(47);

					if (mana.ManaCost > MainPlayer.Mana)
					{
						return false;
					}

					BoardManager.DeselectUnit(BoardManager.CurUnit);
					DragDropCard.DeselectCurrentCard();
					ShowManaCost(mana.ManaCost);

					BoardManager.Instance.ShowPlaceArea(mana);
					DragDropCard.CurDragCard = new CardUnit(mana, null);
					ChangeState(GameState.PlaceCard);
					return true;
			}

			return false;
		}

		/// <summary>
		/// Players still alive are marked as winners. Each dead player whose tower is not dead yet
		/// plays the pre-death effect, then after its duration the death effect, and the tower is
		/// hidden. Input stops at once, and the reward menu opens after EXPLODING_TIME, 2.2
		/// seconds.
		/// </summary>
		public static void EndGame()
		{
			foreach (PlayerSession player in _curGameSession.Players)
			{
				if (player.IsDead)
				{
					if (!player.heroUnit.IsDead)
					{
						FXManager.Instance.AddEffectToPlay(TowerUnit.TowerConfig.PreDeathEffect, player.heroUnit.UnitGameObject);

						TimeManager.Instance.RegisterTimer(TowerUnit.TowerConfig.PreDeathEffect.Duration, () =>
						{
							FXManager.Instance.AddEffectToPlay(TowerUnit.TowerConfig.DeathEffect, player.heroUnit.UnitGameObject);
							player.heroUnit.UnitGameObject.SetActive(false);
						});
					}
				}
				else
				{
					player.UpdateStatus(PlayerStatus.Win);
				}
			}

			BoardManager.Instance.HideAll();
			GameUI.timeWarning.gameObject.SetActive(false);
			GameUI.ToggleRaycasters(false);
			InGame = false;

			TimeManager.Instance.RegisterTimer(EXPLODING_TIME, () => UIManager.Instance.LoadAndOpenWindow(StaticStrings.UIPrefab + LocalizationManager.SystemLanguage + "/" + StaticStrings.GetFilePath(FilePath.UI_RewardMenu)));
		}

		/// <summary>
		/// Resets the state through CurState, so the session must still be set. Clearing InGame
		/// stops Update, and clearing _surrender keeps a stale flag out of the next match.
		/// </summary>
		public static void CleanUp()
		{
			RemoveHandlers();
			_boardManager.CleanUp();
			_cardManager.CleanUp();
			_curGameSession.CleanUp();
			FXManager.Instance.CleanUp();
			PlayerManager.Instance.CleanUp();
			CurState = GameState.Init;
			InGame = false;
			_surrender = false;
		}

		public static void ZoomIn(Vector3 position)
		{
		}

		public static void ZoomOut()
		{
		}

		/// <summary>
		/// Compares against CurPlayer, whose turn it is, not MainPlayer.
		/// </summary>
		public static bool IsOwned(UnitBase unit)
		{
			return unit.playerID == CurPlayer.playerID;
		}
	}
}
