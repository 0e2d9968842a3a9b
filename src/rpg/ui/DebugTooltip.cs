using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {

// Выводит информацию из EditorDebugInfo.
public class DebugTooltip : MonoBehaviour {
    [SerializeField] Text _Text;
    
    public void SetText(string text) {
        // Null is shown as an empty string.
        this._Text.text = !string.IsNullOrEmpty(text)? text : string.Empty;
    }
} // class DebugTooltip

} // namespace rpg.ui
