/*
 * Collects a coop game name and password and passes both to the createGame callback when the
 * player starts the game.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {
public class CreateCoopWindow : Window {
    [SerializeField] InputField _GameName;
    [SerializeField] InputField _Password;
    [SerializeField] Button _ButtonCreateGame;

    public Action<string, string> createGame;

    protected override void OnOpenWindow() {
        _GameName.text = string.Empty;
        _Password.text = string.Empty;

        lastSelected = _GameName.gameObject;
    }

    public void UI_StartGame() {
        if (createGame != null) {
            createGame(_GameName.text, _Password.text);
        }
    }

    public override void ManualUpdate(float dt) {
        base.ManualUpdate(dt);

        // Checked on every update, so the create button is enabled only while the name is
        // non-empty; the password may stay empty.
        _ButtonCreateGame.interactable = !string.IsNullOrEmpty(_GameName.text);
    }
} // class CreateCoopWindow

} // namespace rpg.ui
