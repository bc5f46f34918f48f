using UnityEngine;

namespace MeldaVik.FiendLegion.Configs
{
    // Levels from experience, and what a match pays out
    [CreateAssetMenu(menuName = "FiendLegion/Config/Player Exp")]
    public class PlayerExp : ScriptableObject
    {
        // Experience to pass level 1; each level after needs this much more than the one before
        public int expRate;

        public uint WinXp;
        public uint LossXp;
        public uint KillUnitXp;
        public uint SurviveUnitXp;

        public uint WinCoin;
        public uint LossCoin;
        public uint KillCoin;

        public uint winShards;
        public uint lossShards;

        // Experience needed to go from this level to the next
        public int GetExpReq(int level)
        {
            return expRate * level;
        }

        // Total experience needed to reach this level
        public int GetTotalExpReq(int level)
        {
            return expRate * level * (level - 1) / 2;
        }

        public int GetLevelFromTotalExp(float totalExp)
        {
            int level = 1;
            while (totalExp >= GetTotalExpReq(level + 1))
            {
                level++;
            }
            return level;
        }

        // Experience gained inside the current level
        public int GetRelativeExp(float totalExp)
        {
            return (int)(totalExp - GetTotalExpReq(GetLevelFromTotalExp(totalExp)));
        }
    }
}
