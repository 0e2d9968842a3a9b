using rpg.game;
using rpg.gameitem;

namespace rpg.location
{
	/// <summary>
	/// The state of one object on a location: its item, behaviour and transformation.
	/// </summary>
	public interface ILocationObject
	{
		string loid { get; }
		bool active { get; }
		ITransformation transform { get; }
		GameItem gameItem { get; }
		Behavior behavior { get; }
		BehaviorType behaviorType { get; }
	}
}
