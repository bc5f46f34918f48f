/*
 * Keeps fixed resource strings and a map from the FilePath enum to paths. UI entries are bare
 * prefab names that callers prefix with UIPrefab and a language folder, as NetworkManager does for
 * the message window. Config, mesh and camera entries are complete paths.
 */
using System.Collections.Generic;

namespace MeldaVik.FiendLegion.Miscs
{
    public static class StaticStrings
    {
        public static readonly string UIPrefab = "Prefabs/UI/";
        public static readonly string Language = "setting.language";
        public static readonly string SelectedCard = "SelectedCard";
        /// <summary>
        /// Each FilePath is mapped at most once; values in the enum that are missing here resolve
        /// to an empty path.
        /// </summary>
        private static readonly Dictionary<FilePath, string> _filePaths = new Dictionary<FilePath, string>
        {
            { FilePath.CardList, "Configs/Cards/CardList" },
            { FilePath.Board, "Configs/Board" },
            { FilePath.LevelUp, "Configs/Experience" },
            { FilePath.Tower, "Configs/Tower" },
            { FilePath.MoveArea, "Configs/Area/MoveArea" },
            { FilePath.GhostMoveArea, "Configs/Area/GhostMoveArea" },
            { FilePath.UI_GameUI, "GameUI" },
            { FilePath.UI_Arrow, "Arrow" },
            { FilePath.UI_LoadingWindow, "Loading_Menu" },
            { FilePath.UI_ConfirmPanel, "P_ConfirmPanel" },
            { FilePath.UI_RewardMenu, "P_Reward_menu" },
            { FilePath.UI_MatchingPanel, "P_MatchingPanel" },
            { FilePath.UI_PackPanel, "PackOpenPanel" },
            { FilePath.UI_Mask, "Mask" },
            { FilePath.UI_MessageWindow, "P_MessageWindow" },
            { FilePath.UI_CardDescription, "CardDescription" },
            { FilePath.UI_Popup, "PopupUI" },
            { FilePath.CardModel, "Prefabs/Mesh/CardModel" },
            { FilePath.PopCamera, "Prefabs/Camera/Pop_Camera" },
            { FilePath.UI_MessageWindowRetry, "P_MessageWindow_Retry" },

        };

        /// <summary>
        /// Returns an empty string for an unmapped key instead of throwing, so callers get a bare
        /// folder path rather than an exception.
        /// </summary>
        public static string GetFilePath(FilePath path)
        {
            if (_filePaths.ContainsKey(path))
            {
                return _filePaths[path];
            }
            return string.Empty;
        }
    }
}
