using UnityEngine;
using rpg.ui;
using pellavel.input;

namespace rpg.ui
{
	/// <summary>
	/// Intro screen.
	/// </summary>
	public class Intro : MonoBehaviour
	{
		void Awake()
		{
			Localization.LocalizeUI(gameObject);

			// Create input module for EventSystem object
			GameObject inputModule = pellavel.input.Input.CreateInputModule(GameInput.submit, GameInput.cancel, GameInput.move);
			// As a child of the intro screen, the input module is destroyed along with it.
			inputModule.transform.SetParent(transform);
		}
	}
}
