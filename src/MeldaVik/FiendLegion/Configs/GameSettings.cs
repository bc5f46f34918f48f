/*
 * Asset holding the list of game modes and the move, mana and energy-charge limits shared by them,
 * each a byte from 0 to 255.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MeldaVik.FiendLegion.Configs
{
    [CreateAssetMenu(menuName = "FiendLegion/Config/Game Settings")]
    public class GameSettings : ScriptableObject
    {
        public List<GameMode> gameModes;
        public byte moveLimit;
        public byte manaLimit;
        public byte energyChargePerTurn;
    }
}
