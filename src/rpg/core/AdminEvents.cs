namespace rpg.core
{
	/// <summary>
	/// Admin events, sent on the GameEvents bus cast to QHEventType; their values lie above every
	/// QHEventType value.
	/// </summary>
	public enum AdminEvents : byte
	{
		Location_Respawn = 200,
	}
}
