namespace rpg.game
{
	/// <summary>
	/// A message of the GameEvents bus: its type, the receiver id and the payload.
	/// </summary>
	public interface IEvent
	{
		QHEventType eventType { get; }
		string receiver { get; }
		object data { get; }
		string asString { get; }
		bool asBool { get; }
		int asInt { get; }
		float asFloat { get; }
		T As<T>();
	}
}
