// Stands in for the game's servers: the HTTP sign-in service (register, login, login with token) and the card REST service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace GameServer
{
    public static class Http
    {
        public class RegoData
        {
            public string Alias;
            public ulong PlayerId;
            public string Email;
            public string Password;
            public string ConfirmPassword;
        }

        public class LoginInfo
        {
            public string username;
            public string password;
        }

        public static void Start(int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private static void Serve(HttpListenerContext context)
        {
            int status = 200;
            object reply;
            try
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string route = context.Request.Url.AbsolutePath.Trim('/').ToLowerInvariant();
                lock (Store.Lock)
                {
                    switch (route)
                    {
                        case "api/account/register":
                            reply = Register(JsonConvert.DeserializeObject<RegoData>(body), ref status);
                            break;
                        case "api/account/loginuser":
                            reply = Login(JsonConvert.DeserializeObject<LoginInfo>(body), ref status);
                            break;
                        case "api/account/loginuserwithtoken":
                            reply = LoginWithToken(context.Request.Headers["Authorization"], ref status);
                            break;
                        case "api/getcarddata":
                            reply = Store.Data.Cards.Select(c => new { c.Id, c.Name, c.CardTypeId, c.RarityId, c.Cost }).ToList();
                            break;
                        default:
                            status = 404;
                            reply = new { Message = "No HTTP resource was found that matches the request URI." };
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                status = 500;
                reply = new { Message = e.Message };
            }

            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        // The model-state error body AuthManager hands to UILoginWindow
        private static object Invalid(Dictionary<string, List<string>> errors, ref int status)
        {
            status = 400;
            return new
            {
                Message = "The request is invalid.",
                ModelState = errors.ToDictionary(e => "model." + e.Key, e => e.Value),
            };
        }

        private static object Register(RegoData data, ref int status)
        {
            Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();
            void Error(string field, string message)
            {
                if (!errors.ContainsKey(field))
                {
                    errors[field] = new List<string>();
                }
                errors[field].Add(message);
            }

            if (string.IsNullOrWhiteSpace(data.Alias))
            {
                Error("Alias", "The Alias field is required.");
            }
            else if (Store.Accounts.Any(a => string.Equals(a.Alias, data.Alias, StringComparison.OrdinalIgnoreCase)))
            {
                Error("Alias", "Alias '" + data.Alias + "' is already taken.");
            }
            if (string.IsNullOrWhiteSpace(data.Email) || !data.Email.Contains("@"))
            {
                Error("Email", "The Email field is not a valid e-mail address.");
            }
            if (data.Password == null || data.Password.Length < 6)
            {
                Error("Password", "The Password must be at least 6 characters long.");
            }
            if (data.Password != data.ConfirmPassword)
            {
                Error("ConfirmPassword", "The password and confirmation password do not match.");
            }
            if (errors.Count > 0)
            {
                return Invalid(errors, ref status);
            }

            // The account takes over the guest player that registers, else gets a new one
            Player player;
            if (!Store.Players.TryGetValue(data.PlayerId, out player) || player.Uid != null)
            {
                player = Store.NewPlayer(data.Alias);
            }
            Account account = new Account
            {
                Uid = Guid.NewGuid().ToString(),
                Alias = data.Alias,
                Email = data.Email,
                Password = data.Password,
                Token = Guid.NewGuid().ToString("N"),
                PlayerID = player.PlayerID,
            };
            player.Uid = account.Uid;
            player.Name = account.Alias;
            Store.Accounts.Add(account);
            return AuthReturn(account);
        }

        private static object Login(LoginInfo info, ref int status)
        {
            Account account = Store.Accounts.Find(a =>
                (string.Equals(a.Alias, info.username, StringComparison.OrdinalIgnoreCase)
                 || string.Equals(a.Email, info.username, StringComparison.OrdinalIgnoreCase))
                && a.Password == info.password);
            if (account == null)
            {
                return Invalid(new Dictionary<string, List<string>> { { "Password", new List<string> { "The user name or password is incorrect." } } }, ref status);
            }
            return AuthReturn(account);
        }

        // The header is "<token_type> <access_token>" as AuthManager put them together
        private static object LoginWithToken(string authorization, ref int status)
        {
            string token = (authorization ?? string.Empty).Split(' ').Last();
            Account account = Store.Accounts.Find(a => a.Token == token);
            if (account == null)
            {
                status = 401;
                return new { Message = "Authorization has been denied for this request.", ModelState = new { } };
            }
            return AuthReturn(account);
        }

        private static object AuthReturn(Account account)
        {
            return new
            {
                access_token = account.Token,
                token_type = "bearer",
                expires_in = 1209600,
                PlayerId = account.PlayerID,
                account.Uid,
                account.Alias,
                account.Email,
            };
        }
    }
}
