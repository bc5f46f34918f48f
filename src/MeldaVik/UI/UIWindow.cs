/*
 * Window base for UIManager: OpenWindow and CloseWindow hand this window to UIManager, CanClose
 * lets subclasses refuse to close, and OnClose posts a WindowClosingMessage before running the
 * base close logic.
 */
using MeldaVik.FiendLegion.Messages;
using MeldaVik.MessagingSystem;

namespace MeldaVik.UI
{
    public class UIWindow : UIBase
    {
        public bool IsPopUp;
        public bool IsFixed;
        public bool KeepHistory;
        public bool IsExclusive = true;

        public override void Init()
        {
            base.Init();
        }

        public virtual bool CanClose()
        {
            return true;
        }

        public virtual void OnOpen(object message)
        {
            base.OnOpen();
        }

        public override void OnClose()
        {
            MessageManager.AddMessage(new WindowClosingMessage(this));
            base.OnClose();
        }

        public void OpenWindow()
        {
            UIManager.Instance.OpenWindow(this);
        }

        public virtual bool CloseWindow()
        {
            UIManager.Instance.CloseWindow(this);
            return true;
        }
    }
}
