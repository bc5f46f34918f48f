using UnityEngine;

namespace MeldaVik.FiendLegion.Configs
{
    [CreateAssetMenu(menuName = "FiendLegion/Config/Game Mode")]
    public class GameMode : ScriptableObject
    {
        public int index;
        public byte maximumHandSize;
        public byte turnTime;               // seconds; 0 for no limit
        public byte[] manaRegenRate;        // mana gained each round; the last value repeats
        public byte deckLimit;              // 0: the deck sequence is drawn again when it runs low
        public byte initialHandSize;
        public byte cardDrawRate;
        public bool randomiseDeckSequence;
        public bool repeatDeckSequence;
        public bool allowShuffle;
    }
}
