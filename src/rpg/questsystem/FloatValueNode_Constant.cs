/*
 * A float value node whose value is the serialized fvalue, so it is fixed by the data it was
 * loaded from.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
	public class FloatValueNode_Constant : FloatValueNode
	{
		public override string nodeType { get { return "floatValueConstantNode"; } }
		[DataMember]
		public float fvalue { get; set; }
		public override float value { get { return fvalue; } }
	}
}
