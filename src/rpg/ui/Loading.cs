/*
 * Keeps this object alive when a new scene loads.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
	public class Loading : MonoBehaviour
	{
		void Awake()
		{
			DontDestroyOnLoad(gameObject);
		}
	}
}
