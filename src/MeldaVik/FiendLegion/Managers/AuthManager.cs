/*
 * Sends account registration and login requests to an HTTP auth server and waits for the replies
 * in coroutines, then reports each outcome as a message through MessageManager. SetTargetServer
 * picks the base address, so it has to run before any request; until then, URLs start from an
 * empty string. Registration takes two steps: a successful HTTP reply triggers a PlayerRegister
 * network message, and the success message waits in a static field until OnPlayerRegister gets the
 * network reply. Login replies are posted straight away, and a timeout is reported as a separate
 * message.
 */
using MeldaVik.Core;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.MessagingSystem;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using MeldaVik.FiendLegion.Messages;
using UnityEngine.Networking;
using Assets.Scripts.MeldaVik;

namespace MeldaVik.FiendLegion.Managers
{
    public class AuthManager : SingletonComponent<AuthManager>
    {
        /// <summary>
        /// Returns the singleton held by the SingletonComponent base. The static Register and Login
        /// methods start their coroutines through it, so an AuthManager component has to exist in
        /// the scene.
        /// </summary>
        public static AuthManager Instance
        {
            get { return _Instance; }
        }

        private static readonly string devAuthServerBaseAddress = @"https://auth-dev.example/";
        private static readonly string pubAuthServerBaseAddress = @"https://www.auth-pub.example/";

        /// <summary>
        /// Stays empty until SetTargetServer matches a known target.
        /// </summary>
        private static string targetAuthServerBaseAddress = string.Empty;
        /// <summary>
        /// Holds a successful registration result between the HTTP reply and the network reply. A
        /// later registration overwrites it.
        /// </summary>
        private static UserAuthMessage registerMessage = null;

        public void Initialize()
        {
            AddHandlers();
        }

        private void AddHandlers()
        {
            NetworkManager.AddHandler(NetworkMessageType.PlayerRegister, OnPlayerRegister);
        }

        /// <summary>
        /// Local and Development share the dev address. Any other target leaves the previous base
        /// address unchanged.
        /// </summary>
        public void SetTargetServer(NetworkManager.LoadBalancerTarget target)
        {
            if (target == NetworkManager.LoadBalancerTarget.Local ||
                target == NetworkManager.LoadBalancerTarget.Development)
            {
                targetAuthServerBaseAddress = devAuthServerBaseAddress;
            }
            else if (target == NetworkManager.LoadBalancerTarget.Public)
            {
                targetAuthServerBaseAddress = pubAuthServerBaseAddress;
            }
        }

        public static void Register(RegoData regoData)
        {
            // JsonUtility writes the public fields of the serializable RegoData as JSON keys with
            // the same names.
            string jsonData = JsonUtility.ToJson(regoData);
            Debug.Log("Json data string length: " + jsonData.Length);

            Dictionary<string, string> postHeader = new Dictionary<string, string>
            {
                { "Content-Type", "application/json" }
            };
            // Passing a body to WWW makes the request a POST.
            byte[] postData = Encoding.UTF8.GetBytes(jsonData);

            // Unlike the login requests, registration uses plain WWW, so it has no timedOut flag
            // to check.
            WWW www = new WWW(targetAuthServerBaseAddress + "api/Account/Register", postData, postHeader);
            AuthManager.Instance.StartCoroutine(WaitForRegisterRequest(www));
        }

        public static void Login(AuthLoginInfo userCred)
        {
            string jsonData = JsonUtility.ToJson(userCred);
            Debug.Log("Json data string length: " + jsonData.Length);

            Dictionary<string, string> postHeader = new Dictionary<string, string>
            {
                { "Content-Type", "application/json" }
            };
            byte[] postData = Encoding.UTF8.GetBytes(jsonData);

            // WaitForLoginRequest checks the timedOut flag of TimeoutWWW before it looks at the
            // error.
            TimeoutWWW www = new TimeoutWWW(targetAuthServerBaseAddress + "api/Account/LoginUser", postData, postHeader, 30);
            AuthManager.Instance.StartCoroutine(WaitForLoginRequest(www));
        }

        public void LoginWithToken(string authToken)
        {
            // Without a token, a failure message with code -1 and empty fields is posted, so
            // listeners still receive an answer.
            if (string.IsNullOrEmpty(authToken))
            {
                Debug.Log("No auth token found; login aborted");
                MessageManager.AddMessage(new UserAuthMessage(-1, string.Empty, string.Empty, string.Empty, string.Empty));
                return;
            }

            Debug.Log("Logging in using token");
            Dictionary<string, string> postHeader = new Dictionary<string, string>
            {
                { "Authorization", authToken }
            };

            // The token travels only in the Authorization header; a one-byte body is sent as the
            // POST payload.
            byte[] postData = new byte[1] { 0 };
            TimeoutWWW www = new TimeoutWWW(targetAuthServerBaseAddress + "api/Account/LoginUserWithToken", postData, postHeader, 30);
            StartCoroutine(WaitForLoginRequest(www));
        }

        static IEnumerator WaitForRegisterRequest(WWW www)
        {
            // Yielding the WWW suspends the coroutine until the request finishes.
            yield return www;

            // An empty error string counts as success, and the response text is parsed as
            // AuthReturn.
            if (string.IsNullOrEmpty(www.error))
            {
                AuthReturn result = JsonUtility.FromJson<AuthReturn>(www.text);
                Debug.Log("User Data: " + result.Alias);
                Debug.LogWarning("Register User Completed");

                // The success message is not posted here. It is stored and posted later by
                // OnPlayerRegister, once the network side answers.
                NetworkManager.SendNetWorkMessage(new PlayerRegisterInfo(1, result.Uid, result.Alias), NetworkMessageType.PlayerRegister);
                // The stored token is token_type, a space, then access_token; for example,
                // "Bearer" and "xyz" give "Bearer xyz", which is the form LoginWithToken sends as
                // its Authorization header.
                registerMessage = new UserAuthMessage(
                    UserAuthMessage.REGISTER_SUCCESS, 
                    result.Uid, 
                    result.Alias, 
                    result.token_type + " " + result.access_token, 
                    string.Empty);
            }
            else
            {
                Debug.Log("Error message: " + www.text);
                Debug.Log("Register User Unsuccessful");

                // The failure message carries the raw response text as its reason.
                MessageManager.AddMessage(new UserAuthMessage(-1, string.Empty, string.Empty, string.Empty, www.text));
            }
        }

        static IEnumerator WaitForLoginRequest(TimeoutWWW www)
        {
            yield return www;

            // Timeout is tested first, so a timed-out request never reaches the success or error
            // branches.
            if (www.timedOut)
            {
                MessageManager.AddMessage(new ServerTimedOutMessage());
            }
            else if (string.IsNullOrEmpty(www.error))
            {
                AuthReturn result = JsonUtility.FromJson<AuthReturn>(www.text);
                Debug.Log("User Data: " + result.Alias);
                Debug.Log("User Login Successful");

                MessageManager.AddMessage(new UserAuthMessage(
                    UserAuthMessage.LOGIN_SUCCESS, 
                    result.Uid, 
                    result.Alias, 
                    result.token_type + " " + result.access_token, 
                    string.Empty));
            }
            else
            {
                Debug.Log("Error message: " + www.text);
                Debug.Log("User Login Unsuccessful");

                MessageManager.AddMessage(new UserAuthMessage(-1, string.Empty, string.Empty, string.Empty, www.text));
            }
        }

        /// <summary>
        /// Handles PlayerRegister replies from the network side. The alias comes from the reply,
        /// and the auth result comes from the stored registerMessage.
        /// </summary>
        void OnPlayerRegister(string data)
        {
            PlayerRegisterReturn registerReturn = JsonUtility.FromJson<PlayerRegisterReturn>(data);

            // setting up player profile triggers creation of player led message handling structures
            MessageManager.AddMessage(new PlayerDetailsMessage(registerReturn.Alias));
            // Posted after PlayerDetailsMessage, so the handling structures that the profile sets
            // up exist before the registration result arrives.
            MessageManager.AddMessage(registerMessage);
        }

        struct PlayerRegisterInfo     // sent to the net manager, so it has to be serializable
        {
            public sbyte Code;           // 1 = register
            public string UID;           // needed for net manager registration
            public string Alias;

            public PlayerRegisterInfo(sbyte code, string uID, string alias)
            {
                Code = code;
                UID = uID;
                Alias = alias;
            }
        }

        /// <summary>
        /// JsonUtility matches these field names to the server's JSON keys. Any key missing from
        /// the reply leaves its field at the default value.
        /// </summary>
        struct AuthReturn               // kept inside this class as it is only relevant here
        {
            public string access_token;
            public string token_type;
            public int expires_in;
            public ulong PlayerId;
            public string Uid;
            public string Alias;
            public string Email;
        }

        struct PlayerRegisterReturn     // has to be in sync with Net Manager
        {
            public sbyte Code;
            public string UID;
            public string Alias;

        }
    }

    /// <summary>
    /// The field names become the JSON keys username and password sent by Login.
    /// </summary>
    [System.Serializable]
    public class AuthLoginInfo
    {
        public string username;
        public string password;
    }

    [System.Serializable]
    public class RegoData
    {
        public string Alias;
        public ulong PlayerId;
        public string Email;
        public string Password;
        public string ConfirmPassword;
        public bool OptIn;
    }

    [System.Serializable]
    public class AuthModelState
    {
        public string[] Alias;
        public string[] Email;
        public string[] Password;
        public string[] ConfirmPassword;
    }
}
