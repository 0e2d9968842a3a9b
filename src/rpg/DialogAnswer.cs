/*
 * Drives one answer button in a dialog: it sets the label, enables the button only for the dialog
 * owner, and fakes a press. The press sends a pointer-down event, waits 0.3 seconds, then sends a
 * click event, so the button's own visuals and click handlers run as if it were tapped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace rpg
{
    public class DialogAnswer : MonoBehaviour
    {
        [SerializeField] private Text   _Text;
        [SerializeField] private Button _Button;

        public void SetDialogOwner(bool owner)
        {
            _Button.interactable = owner;
        }

        public void SetText(string text)
        {
            if (_Text)
                _Text.text = text;
        }

        public void SelelectAnswer()
        {
            StartCoroutine(SelectAnserInt());
        }

        IEnumerator SelectAnserInt()
        {
            ExecuteEvents.Execute<IPointerDownHandler>(
                _Button.gameObject,
                new PointerEventData(EventSystem.current),
                ExecuteEvents.pointerDownHandler);

            // The wait uses unscaled time, so it still ends when the game's time scale is zero.
            yield return new WaitForSecondsRealtime(0.3f);

            ExecuteEvents.Execute<IPointerClickHandler>(
                _Button.gameObject,
                new PointerEventData(EventSystem.current),
                ExecuteEvents.pointerClickHandler);

        }
    }
}
