// Stand-in for BehaviorDesigner's ExternalBehavior: a tree asset, here a list of tasks run in order and named variables.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime
{
	public class ExternalBehavior: ScriptableObject
	{
		/// <summary>
		/// Run in order, as a sequence: a Failure ends the tree. A Decorator's child is the task after
		/// it. Each tree runs its own copies, made from the tasks' serialized fields.
		/// </summary>
		public List<Task> tasks = new List<Task>();
		/// <summary>
		/// The tree's variables. A task's shared field binds to the variable named by Bind, else to the
		/// one named as the field less its leading '_' (any case).
		/// </summary>
		public List<SharedVariable> variables = new List<SharedVariable>();

		public void SetVariable(string name, SharedVariable item)
		{
			item.Name = name;
			item.IsShared = true;
			variables.RemoveAll(v => v.Name == name);
			variables.Add(item);
		}

		/// <summary>
		/// Binds the task's shared field to the named variable; a null name makes it "None".
		/// </summary>
		public void Bind(Task task, string field, string variable)
		{
			for (var type = task.GetType(); type != null; type = type.BaseType) {
				var f = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (f == null)
					continue;
				var v = (SharedVariable)System.Activator.CreateInstance(f.FieldType);
				v.Name = variable;
				v.IsShared = true;
				f.SetValue(task, v);
				return;
			}
		}
	}
}
