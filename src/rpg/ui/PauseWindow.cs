/*
 * Pause menu window that removes the full-version button on Awake and shows the camp button only
 * when App.isMaster. Each time the window opens, the camp button is enabled only if level_camp is
 * open.
 */
using pellavel.unity;

namespace rpg.ui
{
	public class PauseWindow : Window
	{
		[UnityEngine.SerializeField]
		private UnityEngine.UI.Button _GoCamp;
		[UnityEngine.SerializeField]
		private UnityEngine.UI.Button _Exit;
		[UnityEngine.SerializeField]
		private UnityEngine.UI.Button _DemoGetFullVersion;


		protected override void Awake()
		{
			ObjectHelper.Destroy(_DemoGetFullVersion);

			if(_GoCamp)
			{
				_GoCamp.gameObject.SetActive(App.isMaster);
			}

			base.Awake();
		}


		protected override void OnOpenWindow()
		{
			UpdateWindow();
		}

		private void UpdateWindow()
		{
			if(_GoCamp)
			{
				var isLevelOpen = App.game.gameVariables.IsLevelOpen("level_camp");
				_GoCamp.interactable = isLevelOpen;
				// The animator trigger is set along with interactable so the button's look follows
				// its state.
				_GoCamp.animator.SetTrigger(isLevelOpen ? "Normal" : "Disabled");
			}
		}
	}
}
