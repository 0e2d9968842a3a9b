/*
 * A base for UI windows. OpenWindow and CloseWindow do nothing when the window is already in the
 * requested state. Opening remembers the current selection and closing restores it. In between,
 * the subclass hooks, serialized events and C# events run in a fixed order.
 */
namespace rpg.ui
{
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Events;
    using System;

    public class Window : MonoBehaviour
    {

        [SerializeField] private Selectable _SelectOnOpen;
        [SerializeField] private UnityEvent _OpenActions;
        [SerializeField] private UnityEvent _CloseActions;


        public event Action<Window> onOpen;
        public event Action<Window> onClose;

        public bool open { get; private set; }
        public GameObject lastSelected { get; set; }

        private GameObject m_prevSelection;

        protected virtual void Awake()
        {

        }

        public void OpenWindow()
        {
            if (open)
            {
                return;
            }

            // Captured before any focus change so that CloseWindow can restore it.
            m_prevSelection = NavigationBuilder.selectedGameObject;

            if (_SelectOnOpen)
            {
                NavigationBuilder.Select(_SelectOnOpen);
            }

            // The hook runs before open becomes true and before onOpen subscribers are told.
            OnOpenWindow();
            _OpenActions.Invoke();
            open = true;

            if (onOpen != null) { onOpen(this); }
        }

        public void CloseWindow()
        {
            if (!open)
            {
                return;
            }

            OnCloseWindow();

            open = false;
            _CloseActions.Invoke();
            // Records focus at close. Subclasses also set lastSelected to decide where focus
            // returns.
            lastSelected = NavigationBuilder.selectedGameObject;
            NavigationBuilder.Select(m_prevSelection);

            if (onClose != null) { onClose(this); }
        }

        /// <summary>
        /// Return true when the window handled the cancel. The base handles none.
        /// </summary>
        public virtual bool OnCancel()
        {
            return false;
        }

        public virtual void ManualUpdate(float dt)
        {

        }

        protected virtual void OnOpenWindow()
        {

        }

        protected virtual void OnCloseWindow()
        {

        }

    }
}
