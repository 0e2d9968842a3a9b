using UnityEngine;
using rpg.ui;
using pellavel.input;
using rpg.gameitem;
using UnityEngine.UI;
using pellavel;

namespace rpg.ui
{
	/// <summary>
	/// In game UI map.
	/// </summary>
	public class HUDMap : MonoBehaviour
	{
		/// <summary>
		/// Disconnected window.
		/// </summary>
		[SerializeField]
		Window _DisconnectedWindow;

		/// <summary>
		/// Pause window.
		/// </summary>
		[SerializeField]
		PauseWindow _PauseWindow;
		
		/// <summary>
		/// Localize before building input so the texts are already translated when the screen first
		/// shows.
		/// </summary>
		void Awake()
		{
			Localization.LocalizeUI(gameObject);

			// Create input module for EventSystem object
			GameObject inputModule = pellavel.input.Input.CreateInputModule(GameInput.submit, GameInput.cancel, GameInput.move);
			// As a child of the HUD, the input module is destroyed along with it.
			inputModule.transform.SetParent(transform);
		}
		
		/// <summary>
		/// Exit to the main menu.
		/// </summary>
		public void UI_Exit()
		{
			App.LoadMainMenu();
		}
		
		/// <summary>
		/// Raises the update event.
		/// </summary>
		public void Update()
		{
			// The not-open check keeps the disconnected notice from being reopened every frame
			// while the server reports it is not in game.
			if (!App.server.inGame && !_DisconnectedWindow.open)
			{
				_DisconnectedWindow.OpenWindow();
			}
			// Check player pause
			if (GameInput.pause.down)
			{
				// Pause window
				if (_PauseWindow.open)
				{
					// Close it
					_PauseWindow.CloseWindow();
				}
				else
				{
					// Open it
					_PauseWindow.OpenWindow();
				}
			}
		}
	}
}
