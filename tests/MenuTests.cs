/*
 * Tests the main menu's own jobs. Options changes apply at once and come back on a relaunch. The
 * stub news server feeds the news and changelog windows, and the cached copies show while it is
 * stopped. A cached config with autoOpen off shows only the news sign, and a broken one shows no
 * news. The links log their OpenURL calls. Shared helpers read private fields by reflection and
 * relaunch without the server.
 */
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
		/// <summary>
		/// Only non-public instance fields are found, and not those private to a base type; a miss
		/// makes GetField return null, so GetValue throws.
		/// </summary>
		static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		[Fact]
		public void Settings_OptionsChangesApplyAtOnceAndComeBackFromTheSaveArchiveOnTheNextStart()
		{
			var options = Field<OptionsWindow>(GameFlow.StartToMainMenu(), "_Options");
			// The fresh-start defaults, checked first so the asserts after the changes show a real
			// difference.
			Assert.Equal("english", Localization.currentLanguage);
			Assert.True(Screen.fullScreen);
			Assert.Equal(1, QualitySettings.vSyncCount);

			options.OpenWindow();
			options.UI_SetLanguage("de");
			options.UI_SoundVolume(0.25f);
			options.UI_MusicVolume(0.5f);
			options.UI_Fullscreen(false);
			options.UI_VSync(false);
			// Checked before CloseWindow, which shows each setter applies its value at once.
			Assert.Equal("de", Localization.currentLanguage);
			Assert.Equal(0.25f, Sound.soundVolume, 3);
			Assert.False(Screen.fullScreen);
			Assert.Equal(0, QualitySettings.vSyncCount);
			options.CloseWindow();
			GameHost.Frames(2);

			// The next start reads account/settings back from the uploaded archive and applies it.
			Screen.fullScreen = true;
			QualitySettings.vSyncCount = 1;
			// Fullscreen and vSync were put back to their defaults just above, so the asserts that
			// follow show these values were restored by the relaunch and did not just stay set.
			GameFlow.StartAgain();
			Assert.Equal("de", Localization.currentLanguage);
			Assert.Equal(0.25f, Sound.soundVolume, 3);
			Assert.Equal(0.5f, Sound.musicVolume, 3);
			Assert.False(Screen.fullScreen);
			Assert.Equal(0, QualitySettings.vSyncCount);
		}

		/// <summary>App's downloads (config, changelog) are handled.</summary>
		static bool DownloadsDone()
		{
			// Both of App's static downloader fields being null is taken as both downloads having
			// ended.
			return typeof(App).GetField("m_configDownloader", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) == null
				&& typeof(App).GetField("m_changeLogDownloader", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) == null;
		}

		/// <summary>A relaunch while the news server is down, until both downloads have failed.</summary>
		static MainMenu StartAgainWithoutServer()
		{
			// The finally block restarts the server on GameHost.newsPort even if StartAgain or the
			// wait throws, so later tests find it running.
			NewsServer.Stop();
			try
			{
				var menu = GameFlow.StartAgain();
				GameFlow.RunUntil(DownloadsDone, "the downloads' end");
				return menu;
			}
			finally { NewsServer.Start(GameHost.newsPort); }
		}

		[Fact]
		public void News_AFreshStartOpensTheServedNewsAndChangelog_WithoutTheServerTheCacheShows_NewsOpensOnce()
		{
			// A fresh install; the news server (stubs/NewsServer) answers as the game's proxy.
			var menu = GameFlow.StartToMainMenu();
			var news = Field<NewsWindow>(menu, "_News");
			Assert.True(news.open);
			var items = Field<RectTransform>(news, "_Items");
			// The stub serves two news items.
			Assert.Equal(2, items.childCount);
			var item = items.GetChild(0).GetComponent<GameSlot>();
			Assert.Equal("Update 1.1: the smith's dungeon", item.GetComponentInChildren<Text>().text);
			// GameHost.Log returns what the click wrote, which holds the item's OpenURL call.
			Assert.Contains("OpenURL: http://news.example/1", GameHost.Log(item.UI_OnButton));
			news.CloseWindow();

			GameFlow.RunUntil(DownloadsDone, "the downloads' end");
			var changelog = Field<ChangelogWindow>(menu, "_ChangelogWindow");
			Assert.False(changelog.open);	// a fresh install's changelog version is the game's own
			changelog.OpenWindow();
			Assert.StartsWith("1.1: the smith's dungeon", Field<Text>(changelog, "_TextChangelog").text);
			changelog.CloseWindow();

			// Exit saves main_menu (lastNewsNumber). Without the server both downloads fail: the cached copies show,
			// and the same news does not open again.
			menu.UI_Exit();
			menu = StartAgainWithoutServer();
			news = Field<NewsWindow>(menu, "_News");
			Assert.False(news.open);
			// An empty serverChangelog shows the download failed, so the changelog text asserted
			// below comes from the cache.
			Assert.True(string.IsNullOrEmpty(App.serverChangelog));
			news.gameObject.SetActive(true);	// as Init opens it
			news.OpenWindow();
			Assert.Equal("Update 1.1: the smith's dungeon", Field<RectTransform>(news, "_Items").GetChild(0).GetComponentInChildren<Text>().text);
			news.CloseWindow();
			changelog = Field<ChangelogWindow>(menu, "_ChangelogWindow");
			changelog.OpenWindow();
			Assert.StartsWith("1.1: the smith's dungeon", Field<Text>(changelog, "_TextChangelog").text);
		}

		[Fact]
		public void News_WithoutAutoOpenOnlyTheSignShowsUntilOpened_ABrokenCacheShowsNoNews()
		{
			GameHost.Reset();
			// A cached config, news number 2 with autoOpen off, written before the serverless
			// relaunch reads it.
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "sconfig"), @"{""news"": {""newsNumber"": 2, ""autoOpen"": false}}");
			var menu = StartAgainWithoutServer();
			var news = Field<NewsWindow>(menu, "_News");
			var sign = Field<GameObject>(menu, "_HasNewsSign");
			Assert.False(news.open);
			Assert.True(sign.activeSelf);
			news.OpenWindow();
			Assert.False(sign.activeSelf);

			GameHost.Reset();
			// Truncated JSON: the config fails to parse, serverConfigData stays null, and neither
			// the window nor the sign shows.
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "sconfig"), "{news");
			menu = StartAgainWithoutServer();
			Assert.Null(App.serverConfigData);
			Assert.False(Field<NewsWindow>(menu, "_News").open);
			Assert.False(Field<GameObject>(menu, "_HasNewsSign").activeSelf);
		}

		[Fact]
		public void Links_OpenTheStudioPagesAndMailWithAnEscapedSubject()
		{
			GameHost.Reset();
			// A bare GameObject is enough to host ActionHelper; no menu is needed.
			var links = new GameObject("links").AddComponent<ActionHelper>();
			var log = GameHost.Log(() => { links.OpenjalroDexSite(); links.MailUs(); });
			Assert.Contains("OpenURL: http://studio.example", log);
			Assert.Matches(@"OpenURL: mailto:support@studio\.example\?subject=\w+%20\w+\r?\n", log);	// the subject, its space escaped
		}
	}
}
