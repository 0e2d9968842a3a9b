/*
 * Prompts for a password for a named game. Opening the window clears the field and focuses it.
 * Each frame the submit button is enabled only while the field is non-empty. Submitting passes the
 * entered text to onSumbit, if one is set.
 */
using System;
using pellavel.ui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace rpg.ui
{
    public class EnterPasswordWindow : Window
    {
        [SerializeField] private Text        _GameName;
        [SerializeField] private InputField  _Password;
        [SerializeField] private Button      _ButtonSubmit;

        public Action<string> onSumbit;

        public void SetGameName(string gameName)
        {
            _GameName.text = gameName;
        }

        protected override void OnOpenWindow()
        {
            _Password.text = String.Empty;
            NavigationBuilder.Select(_Password.gameObject);
        }

        public void UI_Submit()
        {
            onSumbit?.Invoke(_Password.text);
        }

        public override void ManualUpdate(float dt)
        {
            base.ManualUpdate(dt);
            _ButtonSubmit.interactable = !string.IsNullOrEmpty(_Password.text);
        }
    }
}
