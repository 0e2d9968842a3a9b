/*
 * An axis value read from a pair of button actions.
 */
namespace pellavel.input
{
	public interface IOneAxisInputAction : IInputAction
	{
		float value { get; }
	}
}
