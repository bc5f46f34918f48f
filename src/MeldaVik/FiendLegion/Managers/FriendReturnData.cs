using System;

namespace MeldaVik.FiendLegion.Managers
{
    // A friend alert (Code: FriendInfo's ALERT_ codes), a request sent (11), or a player not found (-1).
    [Serializable]
    public struct FriendReturnData
    {
        public sbyte Code;
        public ulong FriendID;
        public string Name;
    }
}
