/*
 * Adapts the static Serializer class to IDataSerializer<string> by delegating both directions
 * unchanged.
 */
namespace rpg.game
{
	using UnityEngine;

	//=====================================
	public class DataSerializer_Json : IDataSerializer<string>
	{
		public string Serialize<T>(T data)
		{
			return Serializer.Serialize(data);
		}
		public T Deserialize<T>(string data) 
		{
			return Serializer.Deserialize<T>(data);
		}
	}
}
