using System;

namespace MeldaVik.FiendLegion.Managers
{
    // Sent with GameReady once the match's scene has loaded; it carries nothing.
    [Serializable]
    public struct GameReadyInfo
    {
    }
}
