using System;

namespace MeldaVik.FiendLegion.Managers
{
    // Sent with EndTurn when the player ends the turn; it carries nothing.
    [Serializable]
    public struct EndTurnInfo
    {
    }
}
