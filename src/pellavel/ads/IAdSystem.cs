using System;

namespace pellavel.ads
{
	/// <summary>
	/// An interstitial ad network.
	/// </summary>
	public interface IAdSystem
	{
		void Init(Action onDismiss, bool testMode, bool enableLogging);
		bool LoadAd(string place);
		bool ShowAd(string place);
	}
}
