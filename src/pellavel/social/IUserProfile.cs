namespace pellavel.social
{
	/// <summary>
	/// A platform user (not the engine's SocialPlatforms.IUserProfile).
	/// </summary>
	public interface IUserProfile
	{
		string id { get; }
	}
}
