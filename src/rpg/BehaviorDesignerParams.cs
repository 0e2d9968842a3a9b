/*
 * Holds named, typed values set in the editor and writes each one into a behavior tree as a
 * variable of that name. AutoBehaviorTree calls SetParameters when its tree starts.
 */
using UnityEngine;
using BehaviorTree = BehaviorDesigner.Runtime.BehaviorTree;
using System;
using System.Collections.Generic;

namespace rpg {
	/// <summary>
	/// Установка переменных behavior tree перед запуском.
	/// К объекту нужно добавить этот компонент с нужными параметрами.
	/// Данный компонент добавляется в prefab'объекты, его параметры должны быть установлены в редакторе.
	/// </summary>
	public class BehaviorDesignerParams: MonoBehaviour {

		[SerializeField] private Param[] _Params;

		public Param[] parameters { get { return _Params; } }

		public void SetParameters(BehaviorTree behavior) {
			// A missing tree or a null array leaves the tree's variables untouched.
			if (behavior == null || _Params == null)
				return;
			foreach (var p in _Params)
				behavior.SetVariableValue(p.name, p.value);
		}

		[Serializable]
		public class Param {
			[SerializeField] private string _Name;
			[SerializeField] private Type _Type;
			[SerializeField] private bool _Bool;
			[SerializeField] private int _Int;
			[SerializeField] private float _Float;
			[SerializeField] private string _String;
			[SerializeField] private GameObject _GameObject;
			[SerializeField] private List<GameObject> _GameObjects;

			public string name { get { return _Name; } }
			/// <summary>
			/// Only the field that matches _Type is returned, boxed, and the other fields are
			/// ignored. For example, with _Type Int and _Int 5 the result is a boxed 5. An enum
			/// value not listed in the switch gives null.
			/// </summary>
			public object value {
				get {
					switch (_Type) {
						case Type.Bool: return _Bool;
						case Type.Int: return _Int;
						case Type.Float: return _Float;
						case Type.String: return _String;
						case Type.GameObject: return _GameObject;
						case Type.GameObjectList: return _GameObjects;
					}
					return null;
				}
			}

			public enum Type { Bool, Int, Float, String, GameObject, GameObjectList }
		}
	}
}
