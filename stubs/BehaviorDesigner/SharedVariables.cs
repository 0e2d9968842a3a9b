// Stand-in for BehaviorDesigner's shared variables: a value cell that tasks and the tree share by name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
	public abstract class SharedVariable
	{
		/// <summary>The tree variable this stands for; a shared one with no name is "None".</summary>
		public string Name { get; set; }
		public bool IsShared { get; set; }
		public bool IsNone { get { return IsShared && string.IsNullOrEmpty(Name); } }

		public abstract void SetValue(object value);

		internal SharedVariable Clone() { return (SharedVariable)MemberwiseClone(); }
	}

	public abstract class SharedVariable<T>: SharedVariable
	{
		protected T mValue;

		public T Value { get { return mValue; } set { mValue = value; } }

		public override void SetValue(object value) { mValue = value == null ? default(T) : (T)value; }
	}

	[Serializable] public class SharedBool: SharedVariable<bool> { public static implicit operator SharedBool(bool value) { return new SharedBool { mValue = value }; } }
	[Serializable] public class SharedInt: SharedVariable<int> { public static implicit operator SharedInt(int value) { return new SharedInt { mValue = value }; } }
	[Serializable] public class SharedFloat: SharedVariable<float> { public static implicit operator SharedFloat(float value) { return new SharedFloat { mValue = value }; } }
	[Serializable] public class SharedString: SharedVariable<string> { public static implicit operator SharedString(string value) { return new SharedString { mValue = value }; } }
	[Serializable] public class SharedVector3: SharedVariable<Vector3> { public static implicit operator SharedVector3(Vector3 value) { return new SharedVector3 { mValue = value }; } }
	[Serializable] public class SharedGameObject: SharedVariable<GameObject> { public static implicit operator SharedGameObject(GameObject value) { return new SharedGameObject { mValue = value }; } }
	[Serializable] public class SharedGameObjectList: SharedVariable<List<GameObject>> { public static implicit operator SharedGameObjectList(List<GameObject> value) { return new SharedGameObjectList { mValue = value }; } }
	[Serializable] public class SharedTransform: SharedVariable<Transform> { public static implicit operator SharedTransform(Transform value) { return new SharedTransform { mValue = value }; } }
	[Serializable] public class SharedObject: SharedVariable<UnityEngine.Object> { public static implicit operator SharedObject(UnityEngine.Object value) { return new SharedObject { mValue = value }; } }
}
