// Stand-in for the engine's LayerMask: a layer table with the engine's built-in layers; other names get 8, 9, ... on first ask.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly List<string> m_names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };

		/// <summary>Index of the named layer; -1 past the 32 layers the engine has.</summary>
		public static int NameToLayer(string layerName)
		{
			if (layerName == null) return -1;
			int i = m_names.IndexOf(layerName);
			if (i >= 0) return i;
			if (m_names.Count >= 32) return -1;
			m_names.Add(layerName);
			return m_names.Count - 1;
		}
	}
}
