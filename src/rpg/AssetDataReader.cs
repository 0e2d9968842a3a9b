/*
 * Loads text assets from Unity resources by id: the id is joined under the subpath, optionally
 * rewritten by the path function, and loaded as a TextAsset, with Exist and LoadString both going
 * through that one lookup.
 */
using System;
using System.IO;

using pellavel.unity;

namespace rpg
{
	public class AssetDataReader : rpg.game.IDataReader
	{
		Func<string, string> m_pathModifier;
		string m_subpath = string.Empty;

		public AssetDataReader(string subpath, Func<string, string> pathModifier = null) {
			m_subpath = subpath;
			m_pathModifier = pathModifier;
		}

		UnityEngine.TextAsset LoadAsset(string id) {
			string assetpath = Path.Combine(m_subpath, id);
			if (m_pathModifier != null)
				assetpath = m_pathModifier(assetpath);
			return pellavel.unity.ResourceHelper.Load<UnityEngine.TextAsset>(assetpath, false);
		}

		public bool Exist(string id) {
			return LoadAsset(id) != null;
		}

		/// <summary>
		/// Only string is supported; every other T throws NotImplementedException.
		/// </summary>
		public T Load<T>(string id) {
			if (typeof(T) == typeof(string))
				return (T)(object)LoadString(id);

			throw new NotImplementedException();
		}

		public string LoadString(string id) {
			UnityEngine.TextAsset asset = LoadAsset(id);
			return asset != null ? asset.text : null;
		}
	}
}
