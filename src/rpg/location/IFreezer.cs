namespace rpg.location
{
	/// <summary>
	/// A location object whose freeze skill freezes targets for GetFreezeDuration() seconds.
	/// </summary>
	public interface IFreezer
	{
		float GetFreezeDuration();
	}
}
