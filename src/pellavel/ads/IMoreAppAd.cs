using System;

namespace pellavel.ads
{
	/// <summary>
	/// A cross-promotion ("more apps") network.
	/// </summary>
	public interface IMoreAppAd
	{
		void Init(Action onDismiss, bool testMode, bool enableLogging);
		int GetMoreAppBadges(string place);
		bool MoreAppAvailableWhenZero(string place);
		bool LoadMoreApp(string place);
		bool ShowMoreApp(string place);
	}
}
