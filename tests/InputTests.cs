using System.Collections.Generic;
using System.Reflection;
using rpg;
using rpg.ui;
using Xunit;
using Key = UnityEngine.KeyCode;

namespace Game.Tests
{
	/// <summary>Job 8 "Control rebinding" (InControl stand-in): Options' control slots → rpg.GameInput → the settings.</summary>
	public class InputTests
	{
		static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		static OptionsWindow OpenOptions(MainMenu menu)
		{
			var options = Field<OptionsWindow>(menu, "_Options");
			options.OpenWindow();
			return options;
		}

		static void Press(Key key)
		{
			UnityEngine.Input.SetKey(key, true);
			GameHost.Frames(2);
			UnityEngine.Input.SetKey(key, false);
			GameHost.Frames(2);
		}

		/// <summary>Whether holding the key moves GameInput.move to the right.</summary>
		static bool MovesRight(Key key)
		{
			UnityEngine.Input.SetKey(key, true);
			GameHost.Frames(2);
			var right = GameInput.move.axes.x > 0.5f;
			UnityEngine.Input.SetKey(key, false);
			GameHost.Frames(2);
			return right;
		}

		[Fact]
		public void ControlSlotRebindsMoveRight_EscCancels_TheNextStartKeepsIt_ResetRestoresTheDefaults()
		{
			var options = OpenOptions(GameFlow.StartToMainMenu());
			Assert.True(MovesRight(Key.D));
			var slots = Field<List<ControlSlot>>(options, "m_slots");	// MoveUp, MoveDown, MoveLeft, MoveRight, Action, ...
			slots[3].UI_ListenForBiniding(0);
			Press(Key.L);
			Assert.False(GameInput.IsListeningForBindings());
			Assert.Equal("L", GameInput.GetControlBindingName(GameInput.ControlType.MoveRight, 0));
			Assert.True(MovesRight(Key.L));
			Assert.False(MovesRight(Key.D));

			// Esc while listening binds nothing and does not close the window.
			slots[4].UI_ListenForBiniding(0);
			Press(Key.Escape);
			Assert.False(GameInput.IsListeningForBindings());
			Assert.True(options.open);
			Assert.Equal("Space", GameInput.GetControlBindingName(GameInput.ControlType.Action, 0));
			var saved = Assert.Single(GameInput.GetState().bindingOverrides);
			Assert.Equal((int)InControl.Key.L, saved.value);
			options.CloseWindow();	// the menu saves the settings
			GameHost.Frames(2);

			// The next start replays the saved binding (pellavel.GameSave inits once a process: back to its first state).
			foreach (var f in typeof(pellavel.GameSave).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
				f.SetValue(null, f.FieldType == typeof(bool) ? (object)false : null);
			options = OpenOptions(GameFlow.StartAgain());
			Assert.True(MovesRight(Key.L));
			options.UI_ResetControls();
			Assert.Empty(GameInput.GetState().bindingOverrides);
			Assert.True(MovesRight(Key.D));
			Assert.False(MovesRight(Key.L));
		}
	}
}
