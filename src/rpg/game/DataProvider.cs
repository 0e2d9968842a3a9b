/*
 * Wraps another provider that stores values of type ST and converts them with a serializer. Reads
 * fetch an ST from the inner provider and deserialize it, unless the caller asks for ST itself.
 * Writes go the other way. Subproviders are wrapped again, so the conversion holds at every depth.
 */
namespace rpg.game
{
	using System;
	using pellavel;
	using pellavel.utils;

	//=============================================================
	public class DataProvider<ST> : IDataProviderExt
	{
		private IDataProviderExt m_provider;
		private IDataSerializer<ST> m_serializer;

		public DataProvider(IDataProviderExt provider, IDataSerializer<ST> serializer)
		{
			m_provider = provider;
			m_serializer = serializer;
		}

		public bool Exist(string id)
		{
			return m_provider.Exist(id);
		}

		/// <summary>
		/// When T is ST, the loaded value is handed back through an object cast with no serializer
		/// round trip; any other T goes through Deserialize.
		/// </summary>
		public T Load<T>(string id)
		{
			var loaded = m_provider.Load<ST>(id);
			if (typeof(T) == typeof(ST))
				return (T)(object)loaded;
			return m_serializer.Deserialize<T>(loaded);
		}
		/// <summary>
		/// This mirrors Load: an ST value is stored as it is, and any other type is first
		/// serialized to ST.
		/// </summary>
		public void Save<T>(string id, T data)
		{
			if (typeof(T) == typeof(ST))
				m_provider.Save(id, (ST)(object)data);
			else
				m_provider.Save(id, m_serializer.Serialize(data));
		}
		public void Delete(string id)
		{
			m_provider.Delete(id);
		}
		public IDataProviderExt GetSubprovider(string path, Func<string, string> pathModifier = null)
		{
			var p = m_provider.GetSubprovider(path, pathModifier);
			// A null inner subprovider is passed on as null rather than wrapped.
			if (p == null)
				return null;
			return new DataProvider<ST>(p, m_serializer);
		}
	}
}
