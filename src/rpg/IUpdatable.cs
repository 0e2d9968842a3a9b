namespace rpg
{
	/// <summary>
	/// A gameplay object that Gameplay updates every frame while it is registered.
	/// </summary>
	public interface IUpdatable
	{
		void OnUpdate(float dt);
	}
}
