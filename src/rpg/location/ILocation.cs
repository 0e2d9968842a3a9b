using rpg.gameitem;

namespace rpg.location
{
	/// <summary>
	/// Read access to the objects of the current location, by loid.
	/// </summary>
	public interface ILocation
	{
		ILocationObject GetObject(string loid);
		bool Exist(string loid);
		T GetBehavior<T>(string loid) where T : class;
		T GetGameItem<T>(string loid) where T : GameItem;
	}
}
