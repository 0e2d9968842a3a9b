/*
 * Wraps one value taken from a parsed tree, either a bare element or a key/value pair from object
 * enumeration, and reads it through try-getters. The constructor detects a KeyValuePair and stores
 * it separately. The GetPairValue methods read the pair's value, while GetValue methods and
 * GetData read the wrapped value itself.
 */
using System.Collections.Generic;

namespace pellavel
{
	public class JsonValue: JsonBase
	{
		private object m_value;
		private KeyValuePair<string, object> m_pair;
		private bool m_isPair;

		public JsonValue(object value)
		{
			m_value = value;
			// For a pair, m_value still holds the pair rather than its value, so isObject and
			// isArray stay false.
			if (value is KeyValuePair<string, object>)
			{
				m_pair = (KeyValuePair<string, object>)value;
				m_isPair = true;
			}
		}

		public bool isObject
		{
			get { return m_value is Dictionary<string, object>; }
		}

		public bool isArray
		{
			get { return m_value is List<object>; }
		}

		public bool isPair
		{
			get { return m_isPair; }
		}

		public JsonData GetData()
		{
			if (m_value is Dictionary<string, object>)
			{
				return new JsonData(m_value as Dictionary<string, object>);
			}
			else if (m_value is List<object>)
			{
				return new JsonData(m_value as List<object>);
			}
			return null;
		}

		public bool GetPairKey(out string key)
		{
			key = string.Empty;
			if (!m_isPair)
			{
				return false;
			}
			key = m_pair.Key;
			return true;
		}

		public bool GetPairValue_Int(out int value)
		{
			value = 0;
			if (!m_isPair)
			{
				return false;
			}
			return GetInt(m_pair.Value, out value);
		}

		public bool GetPairValue_Float(out float value)
		{
			value = 0;
			if (!m_isPair)
			{
				return false;
			}
			return GetFloat(m_pair.Value, out value);
		}

		public bool GetPairValue_String(out string value)
		{
			value = string.Empty;
			if (!m_isPair)
			{
				return false;
			}
			return GetString(m_pair.Value, out value);
		}

		public bool GetPairValue_Object(out JsonData value)
		{
			// There is no m_isPair check here; for a non-pair, m_pair is the default with a null
			// Value, so this returns false.
			if (m_pair.Value is Dictionary<string, object>)
			{
				value = new JsonData(m_pair.Value as Dictionary<string, object>);
				return true;
			}
			else
			{
				value = null;
				return false;
			}
		}

		public bool GetValue_String(out string value)
		{
			return GetString(m_value, out value);
		}

		public bool GetValue_Float(out float value)
		{
			return GetFloat(m_value, out value);
		}
	}
}
