/*
 * On opening, shows the server changelog when it is non-empty, and otherwise the changelog that
 * App loads.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {
public class ChangelogWindow : Window {
	[SerializeField] Text _TextChangelog;

	protected override void OnOpenWindow() {
		_TextChangelog.text = !string.IsNullOrEmpty(App.serverChangelog)? App.serverChangelog: App.LoadChangelog();
		base.OnOpenWindow();
	}
}

} // namespace rpg.ui
