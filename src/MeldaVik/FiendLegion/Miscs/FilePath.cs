/*
 * Keys passed to StaticStrings.GetFilePath when loading assets, such as LevelUp for the experience
 * config and UI_ConfirmPanel for the purchase popup.
 */
namespace MeldaVik.FiendLegion.Miscs
{
    public enum FilePath
    {
        CardList,
        Board,
        LevelUp,
        Tower,
        MoveArea,
        GhostMoveArea,
        UI_GameUI,
        UI_Arrow,
        UI_LoadingWindow,
        UI_ConfirmPanel,
        UI_RewardMenu,
        UI_MatchingPanel,
        UI_PackPanel,
        UI_Mask,
        UI_MessageWindow,
        UI_CardDescription,
        UI_Popup,
        CardModel,
        PopCamera,
        UI_MessageWindowRetry,
    }
}
