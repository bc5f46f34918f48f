/*
 * Base component for UI screens that registers with the UIManager singleton on Awake and
 * unregisters when destroyed. OnOpen and OnClose turn the GameObject on or off and update State,
 * which starts at Initial. Name falls back to the GameObject's name.
 */
namespace MeldaVik.UI
{
    using MeldaVik.Core;
    using UnityEngine;

    /// <summary>
    /// Unity refuses to add a second UIBase-derived component to the same GameObject.
    /// </summary>
    [DisallowMultipleComponent]
    public abstract class UIBase : MonoBehaviour
    {
        //---------------------------------------------------------------------------
        // FIELDS
        //---------------------------------------------------------------------------

        public string Name;

        private UIState _state;

        //---------------------------------------------------------------------------
        // MONOBEHAIVOUR
        //---------------------------------------------------------------------------

        protected virtual void Awake()
        {
            this.Init();

        }

        protected virtual void OnDestroy()
        {
            // The unregister step is skipped when the manager is not alive, so a screen destroyed
            // after the manager makes no call into it.
            if (SingletonComponent<UIManager>.IsAlive)
            {
                UIManager.Instance.UnRegister(this);
            }
        }

        //---------------------------------------------------------------------------
        // PUBLIC PROPERTIES
        //---------------------------------------------------------------------------

        public UIState State
        {
            get
            {
                return this._state;
            }
            set
            {
                // The setter has no side effects, so assigning the current value does nothing.
                if(value!= this._state)
                {
                    this._state = value;
                }
            }
        }

        //---------------------------------------------------------------------------
        // PUBLIC METHODS
        //---------------------------------------------------------------------------

        /// <summary>
        /// Initialize all variables and Register to UIManager
        /// </summary>
        public virtual void Init()
        {
            this.State = UIState.Initial;

            // this.name is the GameObject's name, so a blank inspector field still gives the
            // manager an identifier.
            if (string.IsNullOrEmpty(this.Name))
                this.Name = this.name;

            // Registration comes last, so Name is already filled when the manager receives this
            // component.
            this.Register();
        }

        /// <summary>
        /// Called when UI is openning
        /// </summary>
        public virtual void OnOpen()
        {
            // The object is activated first, and the state is marked Open after that.
            this.gameObject.SetActive(true);
            this.State = UIState.Open;
        }

        /// <summary>
        /// Called when UI is closing
        /// </summary>
        public virtual void OnClose()
        {
            // This only hides the object; it stays registered until OnDestroy runs.
            this.gameObject.SetActive(false);
            this.State = UIState.Closed;
        }

        /// <summary>
        /// Clean up UI if its need to be destroyed
        /// </summary>
        public virtual void CleanUp()
        {
        }

        /// <summary>
        /// Register to UIManager
        /// </summary>
        public void Register()
        {
            UIManager.Instance.Register(this);
        }

    }
}
