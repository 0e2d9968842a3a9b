/*
 * Defines the game's controls and their default keyboard, mouse and controller bindings,
 * registered with the pellavel.input Input service, and combines some of them into axis actions.
 * It also tracks the player's rebinds as BindingOverride records, which are saved through GetState
 * and replayed by Init. Init has to run before any action property is read, because every property
 * stays null until CreateDefaultBindings assigns it. The only state kept here is
 * m_bindingOverrides. Init fills it from the saved State, the onBindingSet callback adds to or
 * updates it, and ResetBindingsToDefaults empties it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System;

using pellavel.input;
using InControl;

namespace rpg
{
	public static class GameInput
	{

		/// <summary>
		/// Each member name doubles as the Input action name through GetActionName, and
		/// GetControlType parses names back. Renaming a member therefore changes the registered
		/// action and stops saved overrides that carry the old control from resolving. Values are
		/// grouped into numeric ranges with gaps between the groups.
		/// </summary>
		public enum ControlType
		{
			None = 0,
			// Movement
			MoveLeft = 1,
			MoveRight = 2,
			MoveUp = 3,
			MoveDown = 4,
			// Action
			Action = 10,
			// Skills
			Skill1 = 21,
			Skill2 = 22,
			Skill3 = 23,
			// Quick panel
			QuickPanel1 = 31,
			QuickPanel2 = 32,
			QuickPanel3 = 33,
			QuickPanel4 = 34,
			// Dialog answers
			DialogAnswer1 = 51,
			DialogAnswer2 = 52,
			DialogAnswer3 = 53,
			// GUI
			Pause = 100,
			Inventory = 101,
			Skills = 102,
			Map = 103,
			Dig = 104,
			Drop = 105,
			// Special
			Submit = 1000,
			Cancel = 1001,
			ScrollUp = 1002,
			ScrollDown = 1003,
			ScrollLeft = 1004,
			ScrollRight = 1005,
			TabLeft = 1006,
			TabRight = 1007,
			Up = 1008,
			Down = 1009,
			Left = 1010,
			Right = 1011,
		}

		/// <summary>
		/// One player rebind. It names the control, the binding slot of that control, which kind of
		/// source the slot now holds, and that source's enum value stored as an int.
		/// </summary>
		[DataContract]
		public class BindingOverride
		{
			[DataMember]
			public ControlType control = ControlType.None;
			[DataMember]
			public int bindingIndex = 0;
			[DataMember]
			public BindingSourceType type = BindingSourceType.None;
			[DataMember]
			public int value = 0;
		}

		/// <summary>
		/// A serializable snapshot of all rebinds. A null State or a null array both mean no
		/// overrides, and Init and ApplyState accept either.
		/// </summary>
		[DataContract]
		public class State
		{
			[DataMember]
			public BindingOverride[] bindingOverrides;
		}

		/// <summary>
		/// onBindingSet looks up an existing entry with the same control and bindingIndex before it
		/// adds one. Repeated rebinds of one slot therefore update a single record instead of
		/// piling up.
		/// </summary>
		private static List<BindingOverride> m_bindingOverrides = new List<BindingOverride>();

		/// <summary>
		/// A two-axis action built from the four Move* actions, so rebinding any of those actions
		/// changes this axis.
		/// </summary>
		public static ITwoAxisInputAction move { get; private set; }
		public static IInputAction action { get; private set; }
		public static IInputAction skill1 { get; private set; }
		public static IInputAction skill2 { get; private set; }
		public static IInputAction skill3 { get; private set; }
		public static IInputAction quickPanel1 { get; private set; }
		public static IInputAction quickPanel2 { get; private set; }
		public static IInputAction quickPanel3 { get; private set; }
		public static IInputAction quickPanel4 { get; private set; }
		public static IInputAction dialogAnswer1 { get; private set; }
		public static IInputAction dialogAnswer2 { get; private set; }
		public static IInputAction dialogAnswer3 { get; private set; }
		public static IInputAction pause { get; private set; }
		public static IInputAction inventory { get; private set; }
		public static IInputAction skills { get; private set; }
		public static IInputAction map { get; private set; }
		public static IInputAction dig { get; private set; }

		public static IInputAction submit { get; private set; }
		public static IInputAction cancel { get; private set; }
		public static IOneAxisInputAction vertical { get; private set; }
		public static IOneAxisInputAction horizontal { get; private set; }
		public static IOneAxisInputAction verticalScroll { get; private set; }
		public static IOneAxisInputAction horizontalScroll { get; private set; }
		public static IInputAction tabLeft { get; private set; }
		public static IInputAction tabRight { get; private set; }


		/// <summary>
		/// The steps run in a fixed order. Overrides are reset and loaded, the rebind callbacks are
		/// installed, default actions are created, and only then is the saved state applied on top
		/// of the defaults.
		/// </summary>
		public static void Init(State state)
		{
			// Clearing first means calling Init again replaces the list instead of appending to
			// it.
			m_bindingOverrides.Clear ();
			if (state != null && state.bindingOverrides != null) 
				m_bindingOverrides.AddRange (state.bindingOverrides);

			// While listening for a rebind, Escape is accepted as a new key only for the Pause
			// action. For any other action, Escape cancels listening and is rejected (false), so
			// it works as the abort key of the rebind UI.
			Input.onBindingFound = (action, bindingName) => 
			{
				if (bindingName == InControl.Key.Escape.ToString()) 
				{
					if (action.actionName == GetActionName (ControlType.Pause))
						return true;

					StopListeningForBinding();
					return false;
				}

				return true;
			};

			// Records the slot's new source kind and value so that GetState can save it and
			// ApplyState can restore it later.
			Input.onBindingSet = (action, bindingIndex) => 
			{
				// An action name that is not a ControlType member becomes None, and the override
				// is then stored under None.
				ControlType ct = GetControlType(action.actionName);
				BindingOverride bo = m_bindingOverrides.FirstOrDefault (bbo => bbo.control == ct && bbo.bindingIndex == bindingIndex);
				if (bo == null) 
				{
					bo = new BindingOverride ();
					bo.control = ct;
					bo.bindingIndex = bindingIndex;
					m_bindingOverrides.Add (bo);
				}
				bo.type = action.GetBindingSourceType (bindingIndex);
				bo.value = action.GetBindingValue (bindingIndex);
			};
		
			// ApplyState addresses actions by the names that CreateDefaultBindings registers, so
			// the defaults must exist before the overrides are applied.
			CreateDefaultBindings ();
			ApplyState (state);
		}


		/// <summary>
		/// ToArray makes a new array, but the BindingOverride objects in it are shared with the
		/// list. A later rebind of an already-recorded slot therefore also changes the returned
		/// snapshot.
		/// </summary>
		public static State GetState()
		{
			return new State() { bindingOverrides = m_bindingOverrides.ToArray() };
		}


		public static void ClearInputState()
		{
			Input.ClearInputState ();
		}

		/// <summary>
		/// Returns an empty string when Input has no action registered under the control's name.
		/// </summary>
		public static string GetControlBindingName(ControlType controlType, int bindingIndex)
		{
			string actionName = GetActionName (controlType);
			IInputAction action = Input.GetAction (actionName);
			return (action != null) ? action.GetBindingName (bindingIndex) : string.Empty;
		}

		/// <summary>
		/// Asks Input to replace one slot of the control. The callbacks installed by Init then
		/// filter the captured binding and record it.
		/// </summary>
		public static void ListenForBinding(ControlType controlType, int bindingIndex)
		{
			string actionName = GetActionName (controlType);
			Input.ListenForBindingReplace (actionName, bindingIndex);
		}
		public static bool IsListeningForBindings()
		{
			return Input.IsListeningForBindings ();
		}

		public static void StopListeningForBinding()
		{
			Input.StopListeningForBinding ();
		}

		/// <summary>
		/// Clearing the list means a later GetState saves no overrides, which matches the defaults
		/// that Input restores.
		/// </summary>
		public static void ResetBindingsToDefaults()
		{
			m_bindingOverrides.Clear ();
			Input.ResetBindingsToDefaults ();
		}

		/// <summary>
		/// Every control gets three slots in the same order: keyboard, mouse, controller. Several
		/// controls share inputs on purpose. Space drives Action and Submit, Key1 to Key3 drive
		/// both the skills and the dialog answers, Escape drives Cancel and Pause, the bumpers
		/// drive both Inventory/Skills and the tabs, and the left stick drives both movement and
		/// menu navigation.
		/// </summary>
		private static void CreateDefaultBindings()
		{
			CreateAction (ControlType.MoveLeft, InControl.Key.A, InControl.Mouse.None, InControl.InputControlType.LeftStickLeft);
			CreateAction (ControlType.MoveRight, InControl.Key.D, InControl.Mouse.None, InControl.InputControlType.LeftStickRight);
			CreateAction (ControlType.MoveUp, InControl.Key.W, InControl.Mouse.None, InControl.InputControlType.LeftStickUp);
			CreateAction (ControlType.MoveDown, InControl.Key.S, InControl.Mouse.None, InControl.InputControlType.LeftStickDown);
			// The component actions are passed as Left, Right, Down, Up, which pairs each axis
			// with its two directions. Keep this order when editing.
			move = Input.CreateAction (
				"move", 
				GetActionName (ControlType.MoveLeft), 
				GetActionName (ControlType.MoveRight), 
				GetActionName (ControlType.MoveDown), 
				GetActionName (ControlType.MoveUp)
			);

			action = CreateAction (ControlType.Action, InControl.Key.Space, InControl.Mouse.None, InControl.InputControlType.Action1);
			skill1 = CreateAction (ControlType.Skill1, InControl.Key.Key1, InControl.Mouse.None, InControl.InputControlType.Action3);
			skill2 = CreateAction (ControlType.Skill2, InControl.Key.Key2, InControl.Mouse.None, InControl.InputControlType.Action4);
			skill3 = CreateAction (ControlType.Skill3, InControl.Key.Key3, InControl.Mouse.None, InControl.InputControlType.Action2);
			quickPanel1 = CreateAction (ControlType.QuickPanel1, InControl.Key.Key4, InControl.Mouse.None, InControl.InputControlType.DPadLeft);
			quickPanel2 = CreateAction (ControlType.QuickPanel2, InControl.Key.Key5, InControl.Mouse.None, InControl.InputControlType.DPadUp);
			quickPanel3 = CreateAction (ControlType.QuickPanel3, InControl.Key.Key6, InControl.Mouse.None, InControl.InputControlType.DPadRight);
			quickPanel4 = CreateAction (ControlType.QuickPanel4, InControl.Key.Key7, InControl.Mouse.None, InControl.InputControlType.DPadDown);
			dialogAnswer1 = CreateAction (ControlType.DialogAnswer1, InControl.Key.Key1, InControl.Mouse.None, InControl.InputControlType.None);
			dialogAnswer2 = CreateAction (ControlType.DialogAnswer2, InControl.Key.Key2, InControl.Mouse.None, InControl.InputControlType.None);
			dialogAnswer3 = CreateAction (ControlType.DialogAnswer3, InControl.Key.Key3, InControl.Mouse.None, InControl.InputControlType.None);
		
			submit = CreateAction (ControlType.Submit, InControl.Key.Space, InControl.Mouse.None, InControl.InputControlType.Action1);
			cancel = CreateAction (ControlType.Cancel, InControl.Key.Escape, InControl.Mouse.None, InControl.InputControlType.Action2);
			pause = CreateAction (ControlType.Pause, InControl.Key.Escape, InControl.Mouse.None, InControl.InputControlType.Start);
			inventory = CreateAction (ControlType.Inventory, InControl.Key.I, InControl.Mouse.None, InControl.InputControlType.RightBumper);
			skills = CreateAction (ControlType.Skills, InControl.Key.C, InControl.Mouse.None, InControl.InputControlType.LeftBumper);
			map = CreateAction (ControlType.Map, InControl.Key.M, InControl.Mouse.None, InControl.InputControlType.LeftTrigger);
			dig = CreateAction (ControlType.Dig, InControl.Key.None, InControl.Mouse.None, InControl.InputControlType.RightTrigger);

			tabLeft = CreateAction(ControlType.TabLeft, InControl.Key.None, InControl.Mouse.None, InControl.InputControlType.LeftBumper);
			tabRight = CreateAction(ControlType.TabRight, InControl.Key.None, InControl.Mouse.None, InControl.InputControlType.RightBumper);

			// Menu, inventory panel movement is the same
			CreateAction (ControlType.Up, InControl.Key.UpArrow, InControl.Mouse.None, InControl.InputControlType.LeftStickUp);
			CreateAction (ControlType.Down, InControl.Key.DownArrow, InControl.Mouse.None, InControl.InputControlType.LeftStickDown);
			CreateAction (ControlType.Left, InControl.Key.LeftArrow, InControl.Mouse.None, InControl.InputControlType.LeftStickLeft);
			CreateAction (ControlType.Right, InControl.Key.RightArrow, InControl.Mouse.None, InControl.InputControlType.LeftStickRight);

			// vertical is built from the Up and Down actions, and horizontal from Left and Right.
			// Menus and panels read these instead of move.
			vertical = Input.CreateAction (
				"vertical", 
				GetActionName(ControlType.Up), 
				GetActionName(ControlType.Down)
			);
			horizontal = Input.CreateAction (
				"horizontal", 
				GetActionName(ControlType.Left), 
				GetActionName(ControlType.Right)
			);

			// ScrollUp pairs the negative wheel direction with the right stick pushed down, and
			// ScrollDown uses the opposite pair.
			CreateAction (ControlType.ScrollUp, InControl.Key.None, InControl.Mouse.NegativeScrollWheel, InControl.InputControlType.RightStickDown);
			CreateAction (ControlType.ScrollDown, InControl.Key.None, InControl.Mouse.PositiveScrollWheel, InControl.InputControlType.RightStickUp);
			CreateAction (ControlType.ScrollLeft, InControl.Key.None, InControl.Mouse.None, InControl.InputControlType.RightStickLeft);
			CreateAction (ControlType.ScrollRight, InControl.Key.None, InControl.Mouse.None, InControl.InputControlType.RightStickRight);

			verticalScroll = Input.CreateAction(
				"verticalScroll",
				GetActionName(ControlType.ScrollUp),
				GetActionName(ControlType.ScrollDown)
			);
			horizontalScroll = Input.CreateAction(
				"horizontalScroll",
				GetActionName(ControlType.ScrollLeft),
				GetActionName(ControlType.ScrollRight)
			);
		}


		/// <summary>
		/// Each override is applied on its own. If one throws, it is logged with its type and value
		/// and the loop continues, so one bad record cannot block the rest. Types that match no
		/// case, such as None, are skipped.
		/// </summary>
		private static void ApplyState(State state)
		{
			if (state == null || state.bindingOverrides == null) return;

			foreach (var bo in state.bindingOverrides) 
			{
				try
				{
					switch (bo.type) 
					{
					case BindingSourceType.KeyBindingSource: 
						{
							// value holds the enum's int exactly as onBindingSet captured it
							// through GetBindingValue, so the cast restores the original key. The
							// mouse and device cases below work the same way.
							InControl.Key k = (InControl.Key)bo.value;
							Input.SetBinding (GetActionName (bo.control), bo.bindingIndex, k);
						}
						break;

					case BindingSourceType.MouseBindingSource:
						{
							InControl.Mouse m = (InControl.Mouse)bo.value;
							Input.SetBinding (GetActionName (bo.control), bo.bindingIndex, m);
						}
						break;

					case BindingSourceType.DeviceBindingSource:
						{
							InControl.InputControlType ic = (InControl.InputControlType)bo.value;
							Input.SetBinding (GetActionName (bo.control), bo.bindingIndex, ic);
						}
						break;
					}
				}
				catch(Exception e)
				{
					pellavel.LOG.ExceptionF(e, "GameInput.ApplyState: type={0} value={1}", bo.type, bo.value);
				}
			}
		}
		

		/// <summary>
		/// Empty placeholders stand in for None inputs so that every action has the keyboard, mouse
		/// and controller slots at the same positions, which lets a saved bindingIndex refer to the
		/// same kind of slot for any control. For example, Dig gets an empty keyboard slot, an
		/// empty mouse slot, and RightTrigger.
		/// </summary>
		private static IInputAction CreateAction(ControlType controlType, InControl.Key key, InControl.Mouse mouse, InControl.InputControlType controller)
		{
			string actionName = GetActionName (controlType);
			IInputAction action = Input.CreateAction (actionName);
			if (key != InControl.Key.None) 
				Input.AddDefaultBinding (actionName, key);
			else
				Input.AddDefaultEmptyBinding(actionName);
			if (mouse != InControl.Mouse.None) 
				Input.AddDefaultBinding (actionName, mouse);
			else
				Input.AddDefaultEmptyBinding(actionName);
			if (controller != InControl.InputControlType.None) 
				Input.AddDefaultBinding (actionName, controller);
			else
				Input.AddDefaultEmptyBinding(actionName);
			return action;
		}

		/// <summary>
		/// Uses the enum member name, so ControlType.Skill1 becomes "Skill1".
		/// </summary>
		private static string GetActionName(ControlType ct)
		{
			return ct.ToString ();
		}

		/// <summary>
		/// This is the inverse of GetActionName. Enum.Parse also accepts numeric text, so "21"
		/// gives Skill1. An unknown or null name throws inside Parse and returns None.
		/// </summary>
		private static ControlType GetControlType(string actionName)
		{
			try 
			{
				return (ControlType)Enum.Parse(typeof(ControlType), actionName);
			} 
			catch
			{
				return ControlType.None;
			}
		}
	}
}
