// Stand-in for BehaviorDesigner's ExternalBehavior: a tree asset, here its root task (parent tasks holding their children) and named variables.
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime
{
	public class ExternalBehavior: ScriptableObject
	{
		/// <summary>
		/// The tree's entry: a parent task's children are in its children list. Each tree runs its own copies, made
		/// from the tasks' serialized fields.
		/// </summary>
		public Task rootTask;
		/// <summary>
		/// The tree's variables. A task's shared field binds to the variable it names (Name), else to the one named
		/// as the field less its leading '_' (any case).
		/// </summary>
		public List<SharedVariable> variables = new List<SharedVariable>();
	}
}
