/*
 * Holds one named value that can be edited in the inspector, with its kind chosen by the Type
 * enum. Each kind has its own serialized field, and value returns the field that matches _Type as
 * an object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace pellavel.unity
{
    [Serializable]
    public class UnityParameter
    {
        public string name { get { return _Name; } }
        public Type paramType { get { return _Type; } }
        public bool boolValue { get { return _Bool; } }
        public int intValue { get { return _Int; } }
        public float floatValue { get { return _Float; } }
        public string stringValue { get { return _String; } }

        /// <summary>
        /// Fields for other kinds keep their serialized data but are ignored here. The typed
        /// getters ignore _Type, so intValue on a Float parameter returns the stored int, 0 by
        /// default.
        /// </summary>
        public object value
        {
            get
            {
                switch (_Type)
                {
                    case Type.Bool: return _Bool;
                    case Type.Int: return _Int;
                    case Type.Float: return _Float;
                    case Type.String: return _String;
                    case Type.GameObject: return _GameObject;
                    case Type.GameObjectList: return _GameObjects;
                }

                // This is reached only for a Type value outside the listed members, such as an
                // integer cast to the enum.
                return null;
            }
        }

        [SerializeField]
        private string _Name;

        [SerializeField]
        private Type _Type;

        [SerializeField]
        private bool _Bool;

        [SerializeField]
        private int _Int;

        [SerializeField]
        private float _Float;

        [SerializeField]
        private string _String;

        [SerializeField]
        private GameObject _GameObject;

        [SerializeField]
        private List<GameObject> _GameObjects;

        /// <summary>
        /// Unity stores this as an integer index, so reordering the members changes the meaning of
        /// data that is already saved.
        /// </summary>
        public enum Type
        {
            Bool,
            Int,
            Float,
            String,
            GameObject,
            GameObjectList
        }
    }
}
