using System;
using System.Collections.Generic;

namespace MeldaVik.FiendLegion.Managers
{
    // The friend requests waiting for the player: Code 1 on sign-in, 2 when the list is asked for.
    [Serializable]
    public struct FriendListReturnData
    {
        public sbyte Code;
        public List<FriendReturnData> RequestData;
    }
}
