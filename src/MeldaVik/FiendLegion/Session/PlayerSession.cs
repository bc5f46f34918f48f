/*
 * Per-side match state: identity, hero and its tower unit, colour, side, turn order, status, mana
 * and movement values, blocked drops, and the cards in hand, on the field and in the deck. Energy
 * is stored on the hero tower unit, so GainEnergy and LoseEnergy need heroUnit set, and each
 * change is reported to GameManager. IsDead holds for every status except None and Win.
 */
using System.Collections.Generic;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Entity;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Unit;
using UnityEngine;
using UnityEngine.UI;

namespace MeldaVik.FiendLegion.Session
{
    // One side of a match: who plays it, its hero tower, its mana and movement, and its cards
    public class PlayerSession
    {
        public ulong playerID;
        public string Name;
        public int Level;
        public string Avatar;
        public HeroEntity hero;
        public TowerUnit heroUnit;
        public Color colour;
        public Side MySide;
        public byte UISide;
        public int startOrder;
        public PlayerStatus status;

        public byte Mana;
        public int MovePoint;
        public int staminaLimit;
        public List<byte> ManaRegenRate;
        public int ManaIndex;

        public byte DropBlocked;
        public CardType DropBlockType;

        public List<CardUnit> CardsInHand = new List<CardUnit>();
        public List<UnitBase> CardsInField = new List<UnitBase>();
        public List<Card> CardsInDeck = new List<Card>();
        public List<Card> CardsInDeckSequence = new List<Card>();

        // Out of the match once lost, disconnected or aborted
        public bool IsDead => status != PlayerStatus.None && status != PlayerStatus.Win;

        public void UpdateStatus(PlayerStatus newStatus)
        {
            status = newStatus;
        }

        // Energy is kept on the hero tower, up to its hero's limit
        public void GainEnergy(int amount)
        {
            // Clamped before the byte cast: energy 4 plus 3 with a limit of 5 gives 5.
            heroUnit.energy = (byte)Mathf.Min(heroUnit.energy + amount, heroUnit.Card.energyLimit);
            GameManager.UpdateHeroEnergy(this);
        }

        public void LoseEnergy(int amount)
        {
            // Clamped at zero so the byte cast cannot wrap: energy 2 minus 5 gives 0.
            heroUnit.energy = (byte)Mathf.Max(heroUnit.energy - amount, 0);
            GameManager.UpdateHeroEnergy(this);
        }

        public string GetLevel()
        {
            return Level.ToString();
        }

        public void SetSteamAvatar(Image image)
        {
            // Only clears the sprite; no avatar is set.
            image.sprite = null;
        }
    }
}
