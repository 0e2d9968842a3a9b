/*
 * Collects a line of text, which SetText can prefill, and passes it to onSumbit on submit. The
 * submit button is enabled only while the field is non-empty, checked on open and on every
 * ManualUpdate, so a prefilled value can be submitted at once.
 */
using System;
using pellavel.ui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace rpg.ui
{
    public class EnterTextWindow : Window
    {
        [SerializeField] private InputField  _InputField;
        [SerializeField] private Button      _ButtonSubmit;

        public Action<string> onSumbit;

        public void SetText(string name)
        {
            _InputField.text = name;
        }

        protected override void OnOpenWindow()
        {
            UpdateSubmitButton();
        }

        public void UI_Submit()
        {
            onSumbit?.Invoke(_InputField.text);
        }

        public override void ManualUpdate(float dt)
        {
            base.ManualUpdate(dt);
            UpdateSubmitButton();
        }

        private void UpdateSubmitButton()
        {
            _ButtonSubmit.interactable = !string.IsNullOrEmpty(_InputField.text);
        }
    }
}
