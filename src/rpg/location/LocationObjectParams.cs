/*
 * Keeps named parameters as untyped objects and returns them typed through
 * Serializer.GetSerializedParam. Set overwrites a value; Get either reports failure or falls back
 * to a default.
 */
namespace rpg.location {

	using System.Collections.Generic;

	public class LocationObjectParams : ILocationObjectParams {
		public LocationObjectParams() {
			this.param = new Dictionary<string, object>();
		}

		private Dictionary<string, object> param { get; set; }

		public bool Has( string paramName ) {
			return this.param.ContainsKey( paramName );
		}

		public bool Get<T>( string paramName, out T param ) {

			object _param;

			// Succeeds only if the name exists and the conversion to T works; otherwise param is
			// reset to default(T).
			if( this.param.TryGetValue( paramName, out _param ) && Serializer.GetSerializedParam<T>( _param, out  param ) ) {
				return true;
			}

			param = default( T );
			return false;
		}

		public T Get<T>( string paramName, T _default ) {
			T param;
			return this.Get<T>( paramName, out param ) ? param : _default;
		}

		/// <summary>
		/// Lets a possibly null instance be tested directly as a condition.
		/// </summary>
		public static implicit operator bool( LocationObjectParams r ) {
			return r != null;
		}

		public int paramCount {
			get { return this.param.Count; }
		}

		public void Set( string paramName, object param ) {
			// Indexer assignment replaces an existing name instead of throwing on a duplicate.
			this.param[paramName] = param;
		}
	}
}
