/*
 * Stored data by id, adding saving and deleting to IDataReader's loading.
 */
namespace rpg.game
{
	public interface IDataProvider : IDataReader
	{
		void Save<T>(string id, T data);
		void Delete(string id);
	}
}
