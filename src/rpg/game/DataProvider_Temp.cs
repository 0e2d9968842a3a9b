/*
 * Keeps string values in a dictionary in memory, keyed by path. A subprovider shares the same
 * dictionary and adds its own subpath prefix, so a write through a child shows up in the parent
 * under the combined path. Only strings are stored. Load deserializes them into other types when
 * the caller asks for another type.
 */
namespace rpg.game
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using pellavel;
	using pellavel.utils;

	public class DataProvider_Temp : IDataProviderExt
	{
		private Dictionary<string, string> m_data;
		private IDataSerializer<string> m_serializer;
		private Func<string, string> m_pathModifier;
		private string m_subpath = string.Empty;

		public DataProvider_Temp(Dictionary<string, string> data, IDataSerializer<string> serializer, string subpath = "", Func<string, string> pathModifier = null)
		{
			// A null dictionary is replaced with an empty one, so lookups never meet a null map.
			m_data = data;
			if (m_data == null)
				m_data = new Dictionary<string, string>();
			m_serializer = serializer;
			m_subpath = subpath;
			m_pathModifier = pathModifier;
		}

		//=========================================================
		public void SetData(string path, string data)
		{
			// The key is used as given; unlike Save, it does not pass through GetPath, so the
			// subpath and path modifier are not applied.
			m_data[path] = data;
		}

		//=========================================================
		private string GetPath(string sub)
		{
			// The modifier runs on the id before the subpath prefix is added. Backslashes become
			// forward slashes so keys match on every platform. For example, subpath "save" and id
			// "hero" give "save/hero".
			if (m_pathModifier != null)
				sub = m_pathModifier(sub);
			return System.IO.Path.Combine(m_subpath, sub).Replace('\\', '/');
		}

		//=========================================================
		public bool Exist(string id)
		{
			var path = GetPath(id);
			return m_data.ContainsKey(path);
		}
		public T Load<T>(string id)
		{
			string data;
			var path = GetPath(id);
			// A missing key gives default(T), which is null for strings and reference types.
			if (!m_data.TryGetValue(path, out data))
				return default(T);
			if (typeof(T) == typeof(string))
				return (T)(object)data;
			return m_serializer.Deserialize<T>(data);
		}
		public void Save<T>(string id, T data)
		{
			// Null or empty ids are ignored. So is any T other than string, and both return
			// without storing anything or raising an error.
			if (string.IsNullOrEmpty(id))
				return;
			if (typeof(T) != typeof(string))
				return;
			m_data[GetPath(id)] = (string)(object)data;
		}
		public void Delete(string id)
		{
			if (Exist(id))
				m_data.Remove(GetPath(id));
		}

		public IDataProviderExt GetSubprovider(string path, Func<string, string> pathModifier = null)
		{
			// The child reuses this dictionary and serializer. Its subpath is this provider's full
			// path for `path`, so this provider's modifier has already been applied to that
			// segment. With no new modifier, the child inherits the current one.
			return new DataProvider_Temp(m_data, m_serializer, GetPath(path), pathModifier ?? m_pathModifier);
		}
	}
}
