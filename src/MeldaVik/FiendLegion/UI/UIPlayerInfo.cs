/*
 * Shows the main player's name, coins and shards in readable form. Values are read from the player
 * entity on open and then kept current from currency and player-detail messages until the window
 * closes.
 */
using MeldaVik.FiendLegion.Entity;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.MessagingSystem;
using MeldaVik.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MeldaVik.FiendLegion.UI
{
    public class UIPlayerInfo : UIWindow
    {
        #region PlayerInfo
        public TextMeshProUGUI PlayerName;
        public TextMeshProUGUI Coin;
        public TextMeshProUGUI Soul;
        public Image AvatarImage;
        #endregion
        /// <summary>
        /// Handlers are added before the first read, and OnClose removes both. The name label is
        /// optional, but the coin and shard labels are required.
        /// </summary>
        public override void OnOpen()
        {
            base.OnOpen();

            MessageManager.AddHandler(typeof(CurrencyChangedMessage), OnCurrencyChanged);
            MessageManager.AddHandler(typeof(PlayerDetailsMessage), OnPlayerDetailsChanged);

            PlayerEntity player = PlayerManager.MainPlayerEntity;
            if (PlayerName) PlayerName.text = player.Name;
            Coin.text = UIManager.GetReadableNumber(player.Coins);
            Soul.text = UIManager.GetReadableNumber(player.Shards);

        }

        /// <summary>
        /// Uses the value carried by the message rather than re-reading the player entity. Currency
        /// types other than coins and shards are ignored. It always returns true.
        /// </summary>
        bool OnCurrencyChanged(Message msg)
        {
            CurrencyChangedMessage message = msg as CurrencyChangedMessage;
            switch (message.CurrencyType)
            {
                case Items.CurrencyType.Coins:
                    Coin.text = UIManager.GetReadableNumber(message.Value);
                    break;

                case Items.CurrencyType.Shards:
                    Soul.text = UIManager.GetReadableNumber(message.Value);
                    break;
            }

            return true;
        }

        /// <summary>
        /// Updates the name only if a name label is assigned.
        /// </summary>
        bool OnPlayerDetailsChanged(Message message)
        {
            PlayerDetailsMessage msg = message as PlayerDetailsMessage;
            if (PlayerName) PlayerName.text = msg.PlayerName;
            return true;
        }

        public override void OnClose()
        {
            base.OnClose();

            MessageManager.RemoveHandler(typeof(CurrencyChangedMessage), OnCurrencyChanged);
            MessageManager.RemoveHandler(typeof(PlayerDetailsMessage), OnPlayerDetailsChanged);
        }
    }
}
