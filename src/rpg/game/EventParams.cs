/*
 * A dictionary of named event parameters. The typed getters succeed only when the stored value is
 * null or of the requested type. A missing or mismatched entry gives default(T) or the caller's
 * fallback.
 */
using System.Collections.Generic;
using pellavel;

namespace rpg.game
{
	public class EventParams
	{
		public EventParams ()
		{
			m_params = new Dictionary<string, object> ();
		}
		
		public EventParams (Dictionary<string, object> _params)
		{
			// The caller's dictionary is kept by reference, so later changes through either side
			// are shared.
			m_params = _params;
		}
		
		public bool Get <T> (string paramName, out T param)
		{
			object o;
			if (m_params.TryGetValue (paramName, out o)) {
				// o can also be null
				if (o == null || o is T) {
					param = (T)o;
					return true;
				}
			}
			
			param = default(T);
			return false;
		}
		
		public T Get <T> (string paramName, T _default)
		{
			T o;
			return Get (paramName, out o) ? o : _default;
		}
		
		public void Set (string paramName, object param)
		{
			m_params[paramName] = param;
		}
		
		private Dictionary< string, object > m_params;	//	@invariant m_params != null
	}
}
