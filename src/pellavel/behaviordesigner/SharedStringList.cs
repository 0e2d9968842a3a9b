/*
 * Behavior Designer shared variable holding a List<string>; the implicit conversion wraps the
 * given list reference in a new instance.
 */
using BehaviorDesigner.Runtime;
using System.Collections.Generic;

namespace pellavel.behaviordesigner
{
	[System.Serializable]
	public class SharedStringList : SharedVariable<List<string>>
	{
		public static implicit operator SharedStringList(List<string> value) { return new SharedStringList { mValue = value }; }
	}
}
