/*
 * One labelled game-slot button: Init sets its label and stores a click callback; UI_OnButton
 * invokes that callback and does nothing if none was given. The Button itself is exposed to
 * callers.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace rpg.ui
{
    public class GameSlot : MonoBehaviour
    {
        [SerializeField] private Text   _Text;
        [SerializeField] private Button _Button;

        public Button button => _Button;

        private Action m_onSlotClick;

        public void Init(string text, Action onClick)
        {
            _Text.text = text;
            m_onSlotClick = onClick;
        }

        public void UI_OnButton()
        {
            m_onSlotClick?.Invoke();
        }
    }
}
