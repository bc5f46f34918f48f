/*
 * Carries the result of registration or login: Code is compared with REGISTER_SUCCESS or
 * LOGIN_SUCCESS, together with identity strings, and CanBroadcast is set on it.
 */
using MeldaVik.MessagingSystem;
namespace MeldaVik.FiendLegion.Messages
{
    public class UserAuthMessage : Message
    {
        public const sbyte REGISTER_SUCCESS = 1;
        public const sbyte LOGIN_SUCCESS = 2;
        public sbyte Code;
        public string UID;
        public string Alias;
        public string Token;
        public string Info;

        /// <summary>
        /// Optional strings default to empty rather than null.
        /// </summary>
        public UserAuthMessage(sbyte code, string uID = "", string alias = "", string token = "", string info = "")
        {
            Code = code;
            UID = uID;
            Alias = alias;
            Token = token;
            Info = info;
            CanBroadcast = true;
        }
    }
}
