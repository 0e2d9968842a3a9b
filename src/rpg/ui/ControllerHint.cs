/*
 * Shows the name of the third binding (index 2) for one control; it is read once in Start and not
 * refreshed afterwards.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {
public class ControllerHint : MonoBehaviour {
    [SerializeField] GameInput.ControlType _ControlType;
    [SerializeField] Text _ControlName;

	void Start () {
		Set();
	}

	void Set() {
        _ControlName.text = Localization.GetControlName(GameInput.GetControlBindingName(_ControlType, 2));
    }
} // class ControllerHint

} // namespace rpg.ui
