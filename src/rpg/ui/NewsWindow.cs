using UnityEngine;
using pellavel.unity;

namespace rpg.ui {
/// <summary>
/// Lists the server news items in the current language (else its two-letter code, else English);
/// an item with a link opens it when pressed.
/// </summary>
public class NewsWindow : Window {
	[SerializeField] RectTransform _Items;
	[SerializeField] GameSlot _ItemPrefab;

	protected override void OnOpenWindow() {
		for (int i = _Items.childCount - 1; i >= 0; i--)
			ObjectHelper.DestroyImmediate(_Items.GetChild(i));

		var news = App.serverConfigData != null ? App.serverConfigData.news : null;
		if (news != null && news.items != null) {
			foreach (var item in news.items) {
				App.ServerConfigData.News.Item.Localization loc;
				if (item.localizations == null
					|| !item.localizations.TryGetValue(Localization.currentLanguage, out loc)
					&& !item.localizations.TryGetValue(Localization.currentLanguageShort, out loc)
					&& !item.localizations.TryGetValue("en", out loc))
					continue;

				var slot = Instantiate(_ItemPrefab, _Items);
				var url = loc.url;
				slot.Init(loc.text, () => Application.OpenURL(url));
				slot.button.interactable = !string.IsNullOrEmpty(url);
			}
		}
		NavigationBuilder.Create(_Items.gameObject).BuildNavigation(NavigationBuilder.NavigationMode.Vertical, 0).SelectFirst();
	}
}

} // namespace rpg.ui
