/*
 * Holds a persisted map from id to experience value, and a lookup that returns 0 for ids not in
 * the map.
 */
namespace rpg.game
{
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	[DataContract]
	public class ExperienceData
	{
		public ExperienceData()
        {
        }

		/// <summary>
		/// The constructor does not create this dictionary, so GetExperience relies on
		/// deserialization having filled it.
		/// </summary>
		[DataMember] public Dictionary<string, int> experience { get; private set; }
		public int GetExperience(string id)
		{
			int res;
			experience.TryGetValue(id, out res);
			return res;
		}
	}
}
