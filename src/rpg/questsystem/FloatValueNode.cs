/*
 * Abstract base for nodes that provide a value, with no inputs and one output. Subclasses supply
 * the float through value.
 */
using rpg.game;

namespace rpg.questsystem
{
	public abstract class FloatValueNode : Node
	{
		public FloatValueNode() : base(0, 1)
		{
		}

		public override string nodeType { get { return "floatValueNode"; } }
		public abstract float value { get; }
	}
}
