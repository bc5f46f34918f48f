/*
 * Login and registration form for the main player. Login and RegisterAccount lock the form, show a
 * loading indicator and pass the entered data to AuthManager; the result comes back as a
 * UserAuthMessage through the handler registered in OnOpen. OnUserAuth closes the window on
 * success, otherwise turns the server's error text into readable lines and unlocks the form, and
 * in both cases opens a confirm popup with the message.
 */
using MeldaVik.AssetManagement;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.MessagingSystem;
using MeldaVik.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using StaticStrings = MeldaVik.FiendLegion.Miscs.StaticStrings;

namespace MeldaVik.FiendLegion.UI
{
    public class UILoginWindow : UIWindow
    {
        public CanvasGroup content;
        public GameObject loginLoading;
        public GameObject registerLoading;

        public TMP_InputField loginAlias;
        public TMP_InputField loginPassword;

        public TMP_InputField alias;
        public TMP_InputField emailAddress;
        public TMP_InputField password;
        public TMP_InputField passwordConfirm;
        public Button login;
        public Button register;

        public Image subscribe;

        public override void OnOpen()
        {
            base.OnOpen();
            AddHandlers();

            // A registered player sees the form locked, with their name and a fixed mask rather
            // than the real password.
            content.interactable = !PlayerManager.MainPlayerEntity.registered;
            if (PlayerManager.MainPlayerEntity.registered)
            {
                loginAlias.text = PlayerManager.MainPlayerEntity.Name;
                loginPassword.text = "***********";
            }
        }

        public override void OnClose()
        {
            base.OnClose();
            RemoveHandlers();
            // Also runs from OnUserAuth on success, so the loading indicators are hidden there
            // too.
            loginLoading.SetActive(false);
            registerLoading.SetActive(false);
        }

        private void AddHandlers()
        {
            MessageManager.AddHandler(typeof(UserAuthMessage), OnUserAuth);
        }

        private void RemoveHandlers()
        {
            MessageManager.RemoveHandler(typeof(UserAuthMessage), OnUserAuth);
        }

        public void RegisterAccount()
        {
            // The form stays locked until OnUserAuth reports a failure.
            content.interactable = false;
            registerLoading.SetActive(true);
            // OptIn follows whether the subscribe image is shown, which Subscribe toggles.
            RegoData data = new RegoData
            {
                Alias = alias.text,
                PlayerId = PlayerManager.MainPlayerEntity.PlayerID,
                Email = emailAddress.text,
                Password = password.text,
                ConfirmPassword = passwordConfirm.text,
                OptIn = subscribe.enabled
            };

            AuthManager.Register(data);
        }

        public void Login()
        {
            content.interactable = false;
            loginLoading.SetActive(true);
            AuthLoginInfo data = new AuthLoginInfo
            {
                username = loginAlias.text,
                password = loginPassword.text
            };
            AuthManager.Login(data);
        }

        public void Subscribe()
        {
            // Toggling the image changes the opt-in state read by RegisterAccount.
            subscribe.GetComponent<Image>().enabled = !subscribe.GetComponent<Image>().enabled;
        }

        private bool OnUserAuth(Message message)
        {
            UserAuthMessage authMsg = message as UserAuthMessage;

            string msg = authMsg.Info;

            // Positive codes mean success; positive codes other than the two known ones keep the
            // server's Info text.
            if (authMsg.Code > 0)
            {
                OnClose();
                if (authMsg.Code == UserAuthMessage.LOGIN_SUCCESS)
                {
                    msg = "Logged in successfully.";
                }
                else if (authMsg.Code == UserAuthMessage.REGISTER_SUCCESS)
                {
                    msg = "Registered account successfully.";
                }
            }
            else
            {
                // An empty Info gives a generic message instead of parsing.
                if (string.IsNullOrEmpty(authMsg.Info))
                {
                    msg = "An unexpected error occurred.";
                }
                else
                {
                    // Every "model." substring is removed so a key such as "model.Email" parses
                    // into ModelState.Email.
                    msg = msg.Replace("model.", string.Empty);
                    AuthErrors errs = JsonUtility.FromJson<AuthErrors>(msg);
                    msg = errs.Message;

                    // Each field's errors follow the top-level message on their own lines, so a
                    // message plus two password errors gives three lines.
                    if (errs.ModelState.Alias != null)
                    {
                        for (byte i = 0; i < errs.ModelState.Alias.Length; i++)
                        {
                            msg += "\n" + errs.ModelState.Alias[i];
                        }
                    }

                    if (errs.ModelState.Email != null)
                    {
                        for (byte i = 0; i < errs.ModelState.Email.Length; i++)
                        {
                            msg += "\n" + errs.ModelState.Email[i];
                        }
                    }

                    if (errs.ModelState.Password != null)
                    {
                        for (byte i = 0; i < errs.ModelState.Password.Length; i++)
                        {
                            msg += "\n" + errs.ModelState.Password[i];
                        }
                    }

                    if (errs.ModelState.ConfirmPassword != null)
                    {
                        for (byte i = 0; i < errs.ModelState.ConfirmPassword.Length; i++)
                        {
                            msg += "\n" + errs.ModelState.ConfirmPassword[i];
                        }
                    }


                }

                // Only failures unlock the form and hide the indicators here; success has already
                // gone through OnClose.
                content.interactable = true;
                loginLoading.SetActive(false);
                registerLoading.SetActive(false);
            }

            // The confirm panel is loaded from a language-specific folder under the UI prefab path
            // and shown with PopupArgs.ACCEPT for both outcomes.
            UIManager.Instance.LoadAndOpenWindow(StaticStrings.UIPrefab + LocalizationManager.SystemLanguage + "/" + StaticStrings.GetFilePath(FilePath.UI_ConfirmPanel), new PopupArgs(msg, PopupArgs.ACCEPT));
            return true;
        }
    }
}
