/*
 * Stores named values of any type in one dictionary, the only member marked for data-contract
 * serialization. Typed Get and Set wrappers all funnel into GetVariable and SetVariable, which
 * reject null or empty names through IsValidVariableName and log them. A read returns the caller's
 * default when the name is invalid, absent, or holds a value of another type. Enum reads also
 * accept a stored long or a member name, since a deserialized value may not keep its enum type.
 * Values can themselves be Variables, allowing nesting.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace rpg.game {
	[DataContract]
	public class Variables {
		[DataMember]
		private Dictionary<string, object> v = new Dictionary<string, object>();

		private Dictionary<string, object> variables { get { return v; } }
		public bool empty { get { return variables.Count == 0; } }

		//변수를 가지고 있으면 true, 아니면 false를 리턴
		public bool IsExist( string name ) {
			return string.IsNullOrEmpty( name ) == false ? variables.ContainsKey( name ) : false;
		}

		public bool GetVariable_Bool( string name ) {
			return GetVariable<bool>( name, false );
		}

		public float GetVariable_Float( string name ) {
			return GetVariable<float>( name, 0f );
		}
		public float GetVariable_Float( string name, float defValue ) {
			return GetVariable<float>( name, defValue );
		}

		public int GetVariable_Int( string name ) {
			return GetVariable<int>( name, 0 );
		}
		public int GetVariable_Int( string name, int defValue ) {
			return GetVariable<int>( name, defValue );
		}

		public string GetVariable_String( string name ) {
			return GetVariable<string>( name, string.Empty );
		}

		/// <summary>
		/// Returns null when the entry is absent or is not a Variables.
		/// </summary>
		public Variables GetVariable_Variables( string name ) {
			return GetVariable<Variables>( name, null );
		}

		public void SetVariable_Bool( string name, bool value ) {
			SetVariable<bool>( name, value );
		}

		public void SetVariable_Float( string name, float value ) {
			SetVariable<float>( name, value );
		}

		public void SetVariable_Int( string name, int value ) {
			SetVariable<int>( name, value );
		}

		public void SetVariable_String( string name, string value ) {
			SetVariable<string>( name, value );
		}

		public void SetVariable_Variables( string name, Variables value ) {
			SetVariable<Variables>( name, value );
		}

		public T GetVariable<T>( string name, T def ) {
			if( IsValidVariableName( name ) == false ) {
				return def;
			}

			var value = GetValue( name );

			// A long is accepted only if it names a defined member; a string is parsed by member
			// name, and a parse failure yields def. Any other stored value falls through to the
			// type test below.
			if( typeof( T ).IsEnum ) {
				if( value is long ) {
					var i = (int)(long)value;
					if( System.Enum.IsDefined( typeof( T ), i ) ) {
						return (T)System.Enum.ToObject( typeof( T ), (long)value );
					} else {
						return def;
					}
				} else if( value is string ) {
					try {
						return (T)System.Enum.Parse( typeof( T ), (string)value );
					} catch {
						return def;
					}
				}
			}

			// A missing key gives null here, which is never T, so def is returned.
			return value is T ? (T)value : def;
		}

		public void SetVariable<T>( string name, T value ) {
			if( IsValidVariableName( name ) == false ) {
				return;
			}

			// Overwrites any earlier value under the same name, whatever its type.
			variables[name] = value;
		}

		public void DeleteVariable( string name ) {
			if( IsValidVariableName( name ) && variables.ContainsKey( name ) ) {
				variables.Remove( name );
			}
		}

		public void Clear() {
			variables.Clear();
		}

		/// <summary>
		/// Variables has no == overload, so this is a reference test: only null converts to false.
		/// </summary>
		static public implicit operator bool( Variables r ) {
			return !( r == null );
		}


		private object GetValue( string name ) {
			object value;
			variables.TryGetValue( name, out value );
			return value;
		}

		/// <summary>
		/// Null or empty names are rejected and logged; every other string is allowed.
		/// </summary>
		private bool IsValidVariableName( string name ) {
			while( false == string.IsNullOrEmpty( name ) ) {
				return true;
			}

			Error( "IsValidVariableName", "invalid name " + name );
			return false;
		}

		private void Error( string func, string error ) {
			pellavel.LOG.Error( "rpg.game.Variables." + func + ":" + error );
		}
	}
}
