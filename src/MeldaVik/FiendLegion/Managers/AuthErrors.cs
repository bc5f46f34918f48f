using System;

namespace MeldaVik.FiendLegion.Managers
{
    // The sign-in service's error body: a message and the fields it refused.
    [Serializable]
    public class AuthErrors
    {
        public string Message;
        public AuthModelState ModelState = new AuthModelState();
    }
}
