/*
 * Shows one notification at a time as an animator-driven state machine that moves Show, Display,
 * Hidding, Hidden. Show starts a notification only from Hidden. ManualUpdate must be called every
 * frame to move the states forward: it waits for the "NotificationOn" clip to finish, keeps the
 * text up for DISPLAY_TIME seconds, then waits for "NotificationOff" to finish.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class UINotification : MonoBehaviour
    {
        [SerializeField]
        private UnityEngine.UI.Text _Text;
        [SerializeField]
        private UnityEngine.Events.UnityEvent _ShowActions;
        [SerializeField]
        private UnityEngine.Events.UnityEvent _HideActions;
        [SerializeField]
        private RectTransform _DefaultIcon;
        [SerializeField]
        private RectTransform _TaskIcon;

        [SerializeField]
        private Animator _Animator;

        private enum State
        {
            Show = 0,
            Display,
            Hidding,
            Hidden
        }

        /// <summary>
        /// Starts as Hidden, so the first Show call is accepted.
        /// </summary>
        private State m_state = State.Hidden;
        private float m_time;
        private const float DISPLAY_TIME = 3f;

        public bool hidden { get { return m_state == State.Hidden; } }

        public bool Show(NotificationData n)
        {
            // Returns false and changes nothing if the text is null or empty, the Text is missing,
            // or another notification is still running.
            if (n == null || string.IsNullOrEmpty(n.text) || !_Text || !hidden)
                return false;

            _Text.text = n.text;
            // Both icons are cleared first. An icon type other than Default or Task leaves the
            // notification without an icon.
            _DefaultIcon.gameObject.SetActive(false);
            _TaskIcon.gameObject.SetActive(false);
            switch (n.iconType)
            {
                case NotificationData.IconType.Default:
                    _DefaultIcon.gameObject.SetActive(true);
                    break;
                case NotificationData.IconType.Task:
                    _TaskIcon.gameObject.SetActive(true);
                    break;
            }
            _ShowActions.Invoke();
            _Animator.SetBool("display", true);
            m_state = State.Show;
            m_time = 0;

            return true;
        }

        public void ManualUpdate(float dt)
        {
            // The timer is reset at each state change, so in Display it counts only the time since
            // the on-animation finished.
            m_time += dt;
            switch (m_state)
            {
                case State.Show:
                    var state = _Animator.GetCurrentAnimatorStateInfo(0);
                    // A normalizedTime of 1 or more means the clip has played through once.
                    if (state.IsName("NotificationOn") && state.normalizedTime >= 1f)
                    {
                        m_state = State.Display;
                        m_time = 0;
                    }
                    break;
                case State.Display:
                    if (m_time >= DISPLAY_TIME)
                    {
                        _HideActions.Invoke();
                        _Animator.SetBool("display", false); 
                        m_state = State.Hidding;
                        m_time = 0;
                    }
                    break;
                case State.Hidding:
                    var state_ = _Animator.GetCurrentAnimatorStateInfo(0);
                    if (state_.IsName("NotificationOff") && state_.normalizedTime >= 1f)
                    {
                        m_state = State.Hidden;
                    }
                    break;
            }
        }
    }
}
