/*
 * Before the base window setup runs, greys out the restart option on road levels, and the
 * go-to-camp option while the camp level is not open.
 */
using UnityEngine;
using UnityEngine.UI;
using rpg.game;

namespace rpg.ui {
public class DeathWindow : Window {
    [SerializeField] Button _RestartButton;
    [SerializeField] Text _RestartText;

    [SerializeField] Button _GoCampButton;
    [SerializeField] Text _GoCampText;
    
    protected override void Awake() {
        if (Game.IsRoadLevel(App.game.currentLocationID)) {
            SetInactive(_RestartButton, _RestartText);
        }

        if (!App.game.gameVariables.IsLevelOpen("level_camp")) {
            SetInactive(_GoCampButton, _GoCampText);
        }
        base.Awake();
    }

    void SetInactive(Button button, Text text) {
        // A disabled option is made non-interactable, and both its button image and its label are
        // tinted with the shared disabled colour.
        button.interactable = false;
        var color = GlobalParams.game.uiDisabledColor;
        button.image.color = color;
        text.color = color;
    }
} // class DeathWindow

} // namespace rpg.ui
