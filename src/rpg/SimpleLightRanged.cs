/*
 * Adds a public range value, defaulting to 10, to SimpleLight.
 */
using UnityEngine;

namespace rpg
{
	public class SimpleLightRanged : SimpleLight
	{
		public float _Range = 10f;
	}
}
