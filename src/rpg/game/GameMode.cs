/*
 * Two game modes, Single and Coop; Single is the default value.
 */
namespace rpg.game
{
	public enum GameMode
	{
		Single,
		Coop,
	}
}
