using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {
public class MessageWindow : Window {
	[SerializeField] Text _Text;

	/// <summary>
	/// Shows the UI text of textID, or the id itself when it has no text.
	/// </summary>
	public void SetText(string textID) {
		_Text.text = Localization.GetUIText2(textID);
	}
}

} // namespace rpg.ui
