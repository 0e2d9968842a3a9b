namespace rpg.location
{
	/// <summary>
	/// A behaviour that Location updates every frame; needUpdate is read once, when the object is
	/// added.
	/// </summary>
	public interface IUpdatable
	{
		bool needUpdate { get; }
		void Update(float dt);
	}
}
