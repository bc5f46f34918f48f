namespace MeldaVik.FiendLegion.Miscs
{
    // The type carried in each frame between the client and the game's servers.
    public enum NetworkMessageType
    {
        Heartbeat = 0,
        Connect = 1,
        PlayerRegister = 2,
        PlayerData = 3,
        Deck = 4,
        Hero = 5,
        Purchase = 6,
        Gamble = 7,
        Coupon = 8,
        Reward = 9,
        Friend = 10,
        FriendList = 11,
        Match = 12,
        GameReady = 13,
        GameMoveCard = 14,
        GameAttack = 15,
        HeroPower = 16,
        EndTurn = 17,
        PlayerStatus = 18,
        GameOver = 19,
    }
}
