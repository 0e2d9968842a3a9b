/*
 * Holds inspector references for a debug panel: an item-type dropdown, a hero level text, a
 * debug-info toggle, a hero health field and a log layout.
 */
using rpg.game;
using rpg.gameobject;
using UnityEngine;
using UnityEngine.UI;
using rpg.gameitem;
using pellavel;
using pellavel.utils;

namespace rpg.ui {
public class DebugWindow : MonoBehaviour {
    [SerializeField] Dropdown _ItemType;
    [SerializeField] Text _HeroLevel;
    [SerializeField] Toggle _ShowDebugInfo;
    [SerializeField] InputField _HeroHealthField;

    [SerializeField] VerticalLayoutGroup _Log;

    public void SetGame(Gameplay game) {}
} // class DebugWindow

} // namespace rpg.ui
