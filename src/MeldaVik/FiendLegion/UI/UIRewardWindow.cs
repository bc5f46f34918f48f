/*
 * End-of-match reward screen. On open it shows a victory or defeat banner and effects. After 1.5
 * seconds ShowInfo computes the XP, coins and shards from the match, adds them to the player and
 * the chosen hero, fills the stats, and sends reward and hero updates to the server. Update then
 * animates the XP counter from the hero's old total to the new one, raising the level label and
 * replaying level-up effects at each threshold it crosses.
 */
using MeldaVik.AssetManagement;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Entity;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.UI;
using MeldaVik.Utility;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MeldaVik.FiendLegion.UI
{
    public class UIRewardWindow : MeldaVik.UI.UIWindow
    {
        [Serializable]
        public class MatchStats
        {
            public TextMeshProUGUI desc;
            public TextMeshProUGUI value;
        }

        public PlayerExp config;

        public Button ContinueButton;

        public Image heroAvatar;
        public Image XpBarImage;

        public TextMeshProUGUI txtEXP;
        public TextMeshProUGUI txtEXPEarned;
        public TextMeshProUGUI txtPlayerLevel;
        public TextMeshProUGUI txtCoinsEarned;
        public TextMeshProUGUI txtShardsEarned;

        public GameObject DefeatGameObject;
        public GameObject VictoryGameObject;
        public GameObject InfoGameObject;

        public GameObject efxVictory;
        public GameObject efxDefeat;

        public MatchStats matchDuration;
        public MatchStats totalRounds;
        public MatchStats unitsKilled;
        public MatchStats unitsLost;

        public ParticleSystem efxLevelUpEXPBar;
        public GameObject LevelUpFx;

        /// <summary>
        /// playerExp is the target total XP, and playerExpTemp is the animated value moving toward
        /// it. Both stay 0 until ShowInfo sets them, so Update does not animate before then.
        /// </summary>
        private int playerExp;
        private float playerExpTemp;
        private int levelTemp = 1;

        /// <summary>
        /// Ramp factor between 0 and 1 that eases the animation in. It is not reset between
        /// openings.
        /// </summary>
        private float expIncRateMod = 0.0f;

        private PlayerStatus playerStatus;

        public override void Init()
        {
            base.Init();
        }

        private void Initialize()
        {
            ContinueButton.onClick.AddListener(OnContinue);
        }

        /// <summary>
        /// Runs every frame with no time scaling. Each step adds 3/diff to the ramp, capped at 1,
        /// then moves (0.1 + 0.06·diff)·ramp. Example: with diff 100 the first step moves 0.183.
        /// Once the ramp reaches 1, each frame covers about 6% of the remaining gap plus 0.1, so
        /// the value reaches the target.
        /// </summary>
        void Update()
        {
            if (playerExpTemp < playerExp)
            {
                float diff = playerExp - playerExpTemp;
                expIncRateMod = Mathf.Min(expIncRateMod + 3.0f / diff, 1.0f);
                float rate = (0.1f + diff * 0.06f) * expIncRateMod;
                playerExpTemp = Mathf.Min(playerExpTemp + rate, playerExp);

                // At most one level per frame. Several thresholds crossed in one frame are taken
                // over the following frames.
                if (playerExpTemp >= config.GetTotalExpReq(levelTemp + 1))
                {
                    ++levelTemp;
                    txtPlayerLevel.text = levelTemp.ToString();

                    // The first level-up activates the effect object. Later ones re-emit each
                    // child particle system's first burst, so each must define at least one burst.
                    if (!LevelUpFx.gameObject.activeSelf)
                    {
                        LevelUpFx.SetActive(true);
                    }
                    else
                    {
                        foreach (ParticleSystem fx in LevelUpFx.GetComponentsInChildren<ParticleSystem>())
                        {
                            fx.Emit(fx.emission.GetBurst(0).maxCount);
                        }
                    }

                    if (!efxLevelUpEXPBar.gameObject.activeSelf)
                    {
                        efxLevelUpEXPBar.gameObject.SetActive(true);
                    }
                    else
                    {
                        foreach (ParticleSystem fx in efxLevelUpEXPBar.GetComponentsInChildren<ParticleSystem>())
                        {
                            fx.Emit(fx.emission.GetBurst(0).maxCount);
                        }
                    }
                }
            }

            // The bar shows progress within levelTemp. For example, 30 XP into a level that needs
            // 120 gives fill 0.25 and the text "30 / 120".
            int relativeExp = config.GetRelativeExp(playerExpTemp);
            int maxExpReq = config.GetExpReq(levelTemp);
            XpBarImage.fillAmount = (float)relativeExp / maxExpReq;
            txtEXP.text = string.Format("{0} / {1}", relativeExp, maxExpReq);
        }

        /// <summary>
        /// Initialize runs on every open, so the continue listener is added each time.
        /// </summary>
        public override void OnOpen()
        {
            base.OnOpen();

            Initialize();
            AddHandlers();

            playerStatus = GameManager.MainPlayer.status;

            VictoryGameObject.SetActive(playerStatus == PlayerStatus.Win);
            DefeatGameObject.SetActive(playerStatus != PlayerStatus.Win);

            TimeManager.Instance.RegisterTimer(1.5f, () =>
            {
                ShowInfo();
            });

            efxVictory.SetActive(playerStatus == PlayerStatus.Win);
            efxDefeat.SetActive(playerStatus != PlayerStatus.Win);
        }

        private void AddHandlers()
        {
            NetworkManager.AddHandler(NetworkMessageType.Reward, OnRewardReturn);
            NetworkManager.AddHandler(NetworkMessageType.Hero, OnHeroReturn);
        }

        private void RemoveHandlers()
        {
            NetworkManager.RemoveHandler(NetworkMessageType.Reward, OnRewardReturn);
            NetworkManager.RemoveHandler(NetworkMessageType.Hero, OnHeroReturn);
        }

        /// <summary>
        /// Example for a win with WinXp 50, 3 kills at KillUnitXp 10 and 2 surviving units at
        /// SurviveUnitXp 5: the XP earned is 50 + 30 + 10 = 90. Shards come only from the win or
        /// loss base.
        /// </summary>
        private void ShowInfo()
        {
            DefeatGameObject.SetActive(false);
            VictoryGameObject.SetActive(false);

            InfoGameObject.SetActive(true);

            uint unitsKilledValue = (uint)BoardManager.EnemyCardUnitsKilled.Count;
            uint unitsLostValue = (uint)BoardManager.MineCardUnitsKilled.Count;

            uint xp = 0;
            uint coin = 0;
            uint shards = 0;
            uint survivedUnits = (uint)GameManager.MainPlayer.CardsInField.Count;

            if (playerStatus == PlayerStatus.Win)
            {
                xp = config.WinXp;
                coin = config.WinCoin;
                shards = config.winShards;
            }
            else
            {
                xp = config.LossXp;
                coin = config.LossCoin;
                shards = config.lossShards;
            }

            xp += unitsKilledValue * config.KillUnitXp + survivedUnits * config.SurviveUnitXp;
            coin += unitsKilledValue * config.KillCoin;
            txtCoinsEarned.text = coin.ToString();
            txtShardsEarned.text = shards.ToString();

            matchDuration.value.text = GameManager.GameUI.timeUI.timeValue.text;
            totalRounds.value.text = GameManager.Round;
            // Example: 4 killed with 2 enemy units still on the field shows "4 / 6".
            unitsKilled.value.text = unitsKilledValue + " / " + (unitsKilledValue + GameManager.OpponentPlayer.CardsInField.Count);
            unitsLost.value.text = unitsLostValue + " / " + (unitsLostValue + GameManager.MainPlayer.CardsInField.Count);

            PlayerEntity player = PlayerManager.MainPlayerEntity;
            HeroEntity selectedHero = player.Heroes[player.chosenHero];
            heroAvatar.sprite = AssetManager.Heroes[player.chosenHero].HandTexture;

            player.Coins += coin;
            player.Shards += shards;
            txtEXPEarned.text = "+" + xp;

            // The starting level comes from the hero's XP before the award, using
            // PlayerManager.ExpConfig, while Update uses the config field. playerExpTemp ends up
            // at the old total, so the animation starts there.
            levelTemp = PlayerManager.ExpConfig.GetLevelFromTotalExp(selectedHero.XP);
            selectedHero.XP += xp;
            playerExp = (int)selectedHero.XP;
            playerExpTemp = playerExp - xp;

            txtPlayerLevel.text = levelTemp.ToString();

            // The reward message carries the player's new totals, while the hero message carries
            // only this match's XP.
            NetworkManager.SendNetWorkMessage(new RewardInfo(player.Coins, player.Exp, player.Shards), NetworkMessageType.Reward);
            NetworkManager.SendNetWorkMessage(new HeroInfo(2, (byte)player.chosenHero, xp, 0, 0), NetworkMessageType.Hero);
        }

        /// <summary>
        /// Loads the menu scene, then closes this window.
        /// </summary>
        private void OnContinue()
        {
            SceneManager.Instance.LoadScene("Menu_UI", false);

            UIManager.Instance.CloseWindow(this);
        }

        public override void OnClose()
        {
            base.OnClose();

            RemoveHandlers();
        }



        public class RewardInfo
        {
            public uint Coin;
            public int Exp;
            public uint Shards;

            public RewardInfo(uint coin, int exp, uint shards)
            {
                this.Coin = coin;
                this.Exp = exp;
                this.Shards = shards;
            }
        }


        void OnRewardReturn(string data)
        {
            return;
        }

        void OnHeroReturn(string data)
        {
        }
    }
}
