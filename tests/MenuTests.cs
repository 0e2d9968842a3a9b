using System;
using System.IO;
using System.Reflection;
using rpg;
using rpg.ui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The main menu's own jobs: settings, news and changelog, links.</summary>
	public class MenuTests
	{
		static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		/// <summary>What the engine stand-in logs (Debug.Log prints) while act runs.</summary>
		static string Log(Action act)
		{
			var log = new StringWriter();
			var old = Console.Out;
			Console.SetOut(log);
			try { act(); } finally { Console.SetOut(old); }
			return log.ToString();
		}

		[Fact]
		public void Settings_OptionsChangesApplyAtOnceAndComeBackFromTheSaveArchiveOnTheNextStart()
		{
			var options = Field<OptionsWindow>(GameFlow.StartToMainMenu(), "_Options");
			Assert.Equal("english", Localization.currentLanguage);
			Assert.True(Screen.fullScreen);
			Assert.Equal(1, QualitySettings.vSyncCount);

			options.OpenWindow();
			options.UI_SetLanguage("de");
			options.UI_SoundVolume(0.25f);
			options.UI_MusicVolume(0.5f);
			options.UI_Fullscreen(false);
			options.UI_VSync(false);
			Assert.Equal("de", Localization.currentLanguage);
			Assert.Equal(0.25f, Sound.soundVolume, 3);
			Assert.False(Screen.fullScreen);
			Assert.Equal(0, QualitySettings.vSyncCount);
			options.CloseWindow();
			GameHost.Frames(2);

			// The next start reads account/settings back from the uploaded archive and applies it.
			Screen.fullScreen = true;
			QualitySettings.vSyncCount = 1;
			GameFlow.StartAgain();
			Assert.Equal("de", Localization.currentLanguage);
			Assert.Equal(0.25f, Sound.soundVolume, 3);
			Assert.Equal(0.5f, Sound.musicVolume, 3);
			Assert.False(Screen.fullScreen);
			Assert.Equal(0, QualitySettings.vSyncCount);
		}

		[Fact]
		public void News_FailedDownloadsKeepTheCachedConfig_NewsOpensOnceInTheCurrentLanguage_ChangelogShowsTheCachedText()
		{
			GameHost.Reset();
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "sconfig"), @"{""news"": {""newsNumber"": 3, ""autoOpen"": true, ""items"": [
				{""localizations"": {""en"": {""text"": ""Update 1.1"", ""url"": ""http://news.example/1""}, ""de"": {""text"": ""Neu 1.1""}}},
				{""localizations"": {""de"": {""text"": ""Nur deutsch""}}}]}}");
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "changelog"), "1.1: fixes");
			var menu = GameFlow.StartAgain();

			var news = Field<NewsWindow>(menu, "_News");
			Assert.True(news.open);
			var items = Field<RectTransform>(news, "_Items");
			Assert.Equal(1, items.childCount);
			var item = items.GetChild(0).GetComponent<GameSlot>();
			Assert.Equal("Update 1.1", item.GetComponentInChildren<Text>().text);
			Assert.Contains("OpenURL: http://news.example/1", Log(item.UI_OnButton));
			news.CloseWindow();

			// Both downloads fail here (no network): the cached config stays, no server changelog, so no auto-opened changelog.
			GameFlow.RunUntil(() => typeof(App).GetField("m_configDownloader", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) == null
				&& typeof(App).GetField("m_changeLogDownloader", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) == null, "the downloads' end");
			GameHost.Frames(2);
			Assert.Equal(3, App.serverConfigData.news.newsNumber);
			Assert.True(string.IsNullOrEmpty(App.serverChangelog));
			var changelog = Field<ChangelogWindow>(menu, "_ChangelogWindow");
			Assert.False(changelog.open);
			changelog.OpenWindow();
			Assert.Equal("1.1: fixes", Field<Text>(changelog, "_TextChangelog").text);
			changelog.CloseWindow();

			// Exit saves main_menu (lastNewsNumber): the next start does not open the same news again.
			menu.UI_Exit();
			Assert.False(Field<NewsWindow>(GameFlow.StartAgain(), "_News").open);
		}

		[Fact]
		public void News_WithoutAutoOpenOnlyTheSignShowsUntilOpened_ABrokenCacheShowsNoNews()
		{
			GameHost.Reset();
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "sconfig"), @"{""news"": {""newsNumber"": 2, ""autoOpen"": false}}");
			var menu = GameFlow.StartAgain();
			var news = Field<NewsWindow>(menu, "_News");
			var sign = Field<GameObject>(menu, "_HasNewsSign");
			Assert.False(news.open);
			Assert.True(sign.activeSelf);
			news.OpenWindow();
			Assert.False(sign.activeSelf);

			GameHost.Reset();
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "sconfig"), "{news");
			menu = GameFlow.StartAgain();
			Assert.Null(App.serverConfigData);
			Assert.False(Field<NewsWindow>(menu, "_News").open);
			Assert.False(Field<GameObject>(menu, "_HasNewsSign").activeSelf);
		}

		[Fact]
		public void Links_OpenTheStudioPagesAndMailWithAnEscapedSubject()
		{
			GameHost.Reset();
			var links = new GameObject("links").AddComponent<ActionHelper>();
			var log = Log(() => { links.OpenjalroDexSite(); links.MailUs(); });
			Assert.Contains("OpenURL: http://studio.example", log);
			Assert.Matches(@"OpenURL: mailto:support@studio\.example\?subject=\w+%20\w+\r?\n", log);	// the subject, its space escaped
		}
	}
}
