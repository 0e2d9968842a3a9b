using System;

namespace pellavel.ads
{
	/// <summary>
	/// A rewarded video network; rewards are named by the caller.
	/// </summary>
	public interface IRewardedVideoAdSystem
	{
		bool onVideo { get; }
		void Init(Action onDismiss, bool testMode, bool enableLogging);
		bool IsVideoAvailable(string reward);
		bool ShowRewardedVideo(string reward);
		int GetVideoReward(string reward);
		void DropVideoReward(string reward);
		int GetVideoRewardAmount(string reward);
		string GetVideoRewardCurrencyName(string reward);
		void ManualUpdate();
	}
}
