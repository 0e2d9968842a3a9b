/*
 * Exposes the object's game item as a Hat, or null otherwise.
 */
namespace rpg.gameobject
{
	using rpg.gameitem;
	using rpg.location;

	public class HatObject : GameItemObject
	{
		#region Get/Set
		  
		public Hat hat { get { return this.gameItem as Hat; } }

		#endregion
	}
}
