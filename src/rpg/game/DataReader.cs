/*
 * Read-only counterparts of the providers: one loads ST values and always runs them through the
 * serializer, and one reports nothing and yields defaults.
 */
namespace rpg.game
{
	using pellavel;
	using pellavel.utils;

	public class DataReader<ST> : IDataReader
	{
		private IDataReader m_provider;
		private IDataSerializer<ST> m_serializer;
		public DataReader(IDataReader provider, IDataSerializer<ST> serializer)
		{
			m_provider = provider;
			m_serializer = serializer;
		}

		public bool Exist(string id)
		{
			return m_provider.Exist(id);
		}

		public T Load<T>(string id)
		{
			var loaded = m_provider.Load<ST>(id);
			// Unlike DataProvider<ST>, there is no shortcut when T is ST; the value always goes
			// through Deserialize.
			return m_serializer.Deserialize<T>(loaded);
		}
	}

	//=============================================================
	public class EmptyDataReader : IDataReader
	{
		public bool Exist(string id)
		{
			return false;
		}

		public T Load<T>(string id)
		{
			return default(T);
		}
	}
}
