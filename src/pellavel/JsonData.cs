/*
 * Wraps the tree returned by MiniJSON.Json.Deserialize, a Dictionary<string, object> for objects
 * and a List<object> for arrays, so callers can read fields through typed try-getters. Field
 * getters work only on object nodes and return false or null on array nodes, while GetArrayElement
 * works only on arrays. Child nodes and enumerators keep references to the same underlying
 * collections rather than copies. Array elements and object entries are handed out as JsonValue,
 * with each object entry passed as its KeyValuePair.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace pellavel
{
	// json data parser, use MiniJSON.
	public class JsonData
	{
		/// <summary>
		/// Each constructor sets only one of these two fields, and isObject and isArray test which
		/// one is set.
		/// </summary>
		private Dictionary<string, object> m_dictionary;
		private List<object> m_list;

		internal JsonData(Dictionary<string, object> data)
		{
			m_dictionary = data;
		}

		internal JsonData(List<object> data)
		{
			m_list = data;
		}

		public bool isObject
		{
			get { return m_dictionary != null; }
		}

		public bool isArray
		{
			get { return m_list != null; }
		}

		// parse json string
		public static JsonData ParseJson(string json)
		{
			if (json == null || json.Length == 0)
			{
				return null;
			}
			// A top-level scalar such as 5 or "abc" is neither a dictionary nor a list, so it
			// falls through to the final null.
			object obj = MiniJSON.Json.Deserialize(json);
			if (obj == null)
			{
				return null;
			}
			if (obj is Dictionary<string, object>)
			{
				return new JsonData(obj as Dictionary<string, object>);
			}
			else if (obj is List<object>)
			{
				return new JsonData(obj as List<object>);
			}
			return null;
		}

		// get object or array node
		public JsonData GetData(string field)
		{
			if (m_dictionary == null)
			{
				return null;
			}
			object obj;
			// A missing field and a field holding a scalar both give null, so a null result cannot
			// tell the two cases apart.
			if (!m_dictionary.TryGetValue(field, out obj))
			{
				return null;
			}
			if (obj is Dictionary<string, object>)
			{
				return new JsonData(obj as Dictionary<string, object>);
			}
			else if (obj is List<object>)
			{
				return new JsonData(obj as List<object>);
			}
			return null;
		}

		// get string value 
		public bool GetString(string field, out string value)
		{
			value = string.Empty;
			if (m_dictionary == null)
			{
				return false;
			}
			object obj;
			if (!m_dictionary.TryGetValue(field, out obj))
			{
				return false;
			}
			// The as cast gives null for numbers, bools or nested nodes, so a present non-string
			// field returns false with value set to null, not empty.
			value = obj as string;
			return value != null;
		}

		// get int value 
		public bool GetInt(string field, out int value)
		{
			value = 0;
			if (m_dictionary == null)
			{
				return false;
			}
			object obj;
			if (!m_dictionary.TryGetValue(field, out obj))
			{
				return false;
			}
			// Only a boxed Int64 passes, so a field holding a double such as 3.5 is rejected here
			// and must be read with GetDouble.
			if (!(obj is System.Int64))
			{
				return false;
			}
			// In the default unchecked context this keeps only the low 32 bits, so 4294967297
			// becomes 1; use GetLong for values outside int range.
			value = (int)((System.Int64)obj);
			return true;
		}

		// get long value 
		public bool GetLong(string field, out long value)
		{
			value = 0;
			if (m_dictionary == null)
			{
				return false;
			}
			object obj;
			if (!m_dictionary.TryGetValue(field, out obj))
			{
				return false;
			}
			if (!(obj is System.Int64))
			{
				return false;
			}
			value = ((System.Int64)obj);
			return true;
		}

		// get double value 
		public bool GetDouble(string field, out double value)
		{
			value = 0;
			if (m_dictionary == null)
			{
				return false;
			}
			object obj;
			if (!m_dictionary.TryGetValue(field, out obj))
			{
				return false;
			}
			// Only a boxed double matches, so a field stored as Int64 fails here even though it is
			// numeric.
			if (!(obj is double))
			{
				return false;
			}
			value = (double)obj;
			return true;
		}

		// get bool value 
		public bool GetBool(string field, out bool value)
		{
			value = false;
			if (m_dictionary == null)
			{
				return false;
			}
			object obj;
			if (!m_dictionary.TryGetValue(field, out obj))
			{
				return false;
			}
			if (!(obj is bool))
			{
				return false;
			}
			value = (bool)obj;
			return true;
		}

		// get object node 
		public bool GetObject(string field, out JsonData value)
		{
			value = null;
			if (m_dictionary == null)
			{
				return false;
			}
			object obj;
			if (!m_dictionary.TryGetValue(field, out obj))
			{
				return false;
			}
			if (!(obj is Dictionary<string, object>))
			{
				return false;
			}
			// The new node wraps the nested dictionary itself, not a copy.
			value = new JsonData(obj as Dictionary<string, object>);
			return true;
		}

		// get array node
		public bool GetArray(string field, out JsonData value)
		{
			value = null;
			if (m_dictionary == null)
			{
				return false;
			}
			object obj;
			if (!m_dictionary.TryGetValue(field, out obj))
			{
				return false;
			}
			if (!(obj is List<object>))
			{
				return false;
			}
			value = new JsonData(obj as List<object>);
			return true;
		}

		// get array element
		public bool GetArrayElement(int index, out JsonValue element)
		{
			element = null;
			if (m_list == null)
			{
				return false;
			}
			// With 3 elements, indexes 0 to 2 succeed and 3 or -1 return false.
			if (index < 0 || index >= m_list.Count)
			{
				return false;
			}
			element = new JsonValue(m_list[index]);
			return true;
		}

		/// <summary>
		/// Lets a node be tested with if (data); the result is false only for a null reference, not
		/// for an empty object or array.
		/// </summary>
		public static implicit operator bool(JsonData r)
		{
			return r != null;
		}

		public ArrayEnum GetArrayEmumerator()
		{
			if (!isArray)
			{
				// Callers should check isArray first, because foreach cannot iterate the null
				// returned here.
				LOG.Error("JsonData is not array");
				return null;
			}
			return new ArrayEnum(m_list);
		}

		public ObjectEnum GetObjectEmumerator()
		{
			if (!isObject)
			{
				LOG.Error("JsonData is not object");
				return null;
			}
			return new ObjectEnum(m_dictionary);
		}

		/// <summary>
		/// array enumerator
		/// </summary>
		public class ArrayEnum : IEnumerable<JsonValue>, IEnumerable
		{
			private List<object> m_list;

			internal ArrayEnum(List<object> list)
			{
				m_list = list;
			}

			public IEnumerator<JsonValue> GetEnumerator()
			{
				if(m_list == null)
				{
					yield break;
				}

				foreach (object obj in m_list)
				{
					yield return new JsonValue(obj);
				}
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}

		/// <summary>
		/// object enumerator
		/// each object is kv pair. 
		/// you can use JsonValue(object) to parse kv pair
		/// </summary>
		public class ObjectEnum : IEnumerable<JsonValue>, IEnumerable
		{
			private Dictionary<string, object> m_dictionary;

			internal ObjectEnum(Dictionary<string, object> dictionary)
			{
				m_dictionary = dictionary;
			}

			public IEnumerator<JsonValue> GetEnumerator()
			{
				if(m_dictionary == null)
				{
					yield break;
				}
				// Each entry is yielded as a boxed KeyValuePair, which JsonValue recognises and
				// marks as a pair.
				foreach (KeyValuePair<string, object> kv in m_dictionary)
				{
					yield return new JsonValue(kv);
				}
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}
	}
}
