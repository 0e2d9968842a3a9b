using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {
/// <summary>
/// Game settings: each change applies at once (language, volumes, screen, bindings); MainMenu
/// reads them back and saves them when the window closes.
/// </summary>
public class OptionsWindow : Window {
	[SerializeField] Slider _SoundVolume;
	[SerializeField] Slider _MusicVolume;
	[SerializeField] Toggle _Fullscreen;
	[SerializeField] Toggle _VSync;
	[SerializeField] RectTransform _Controls;
	/// <summary>
	/// The controls above and below the control slot list, linked to its first and last slot.
	/// </summary>
	[SerializeField] Selectable _ControlsUp;
	[SerializeField] Selectable _ControlsDown;
	[SerializeField] AudioSource _ButtonSound;

	/// <summary>
	/// The controls the player can rebind; the menu controls stay fixed.
	/// </summary>
	static readonly GameInput.ControlType[] CONTROLS = {
		GameInput.ControlType.MoveUp, GameInput.ControlType.MoveDown, GameInput.ControlType.MoveLeft, GameInput.ControlType.MoveRight,
		GameInput.ControlType.Action, GameInput.ControlType.Skill1, GameInput.ControlType.Skill2, GameInput.ControlType.Skill3,
		GameInput.ControlType.QuickPanel1, GameInput.ControlType.QuickPanel2, GameInput.ControlType.QuickPanel3, GameInput.ControlType.QuickPanel4,
		GameInput.ControlType.DialogAnswer1, GameInput.ControlType.DialogAnswer2, GameInput.ControlType.DialogAnswer3,
		GameInput.ControlType.Pause, GameInput.ControlType.Inventory, GameInput.ControlType.Skills, GameInput.ControlType.Map, GameInput.ControlType.Dig,
	};

	List<ControlSlot> m_slots = new List<ControlSlot>();
	bool m_listening;
	int m_listenEndFrame = -1;

	/// <summary>
	/// Creates one slot per control, linked up and down column by column.
	/// </summary>
	public void Init() {
		ControlSlot prev = null;
		foreach (var control in CONTROLS) {
			var slot = ObjectCreator.CreateControlSlot();
			slot.transform.SetParent(_Controls, false);
			slot.Init(control);
			slot.onListening = OnListening;
			slot.playButtonSound = _ButtonSound.Play;
			if (prev) {
				slot.SetUpNeighbours(prev.control1, prev.control2, prev.control3);
				prev.SetDownNeighbours(slot.control1, slot.control2, slot.control3);
			} else {
				slot.SetUpNeighbours(_ControlsUp, _ControlsUp, _ControlsUp);
				NavigationBuilder.SetDown(_ControlsUp, slot.control1);
			}
			m_slots.Add(slot);
			prev = slot;
		}
		if (prev) {
			prev.SetDownNeighbours(_ControlsDown, _ControlsDown, _ControlsDown);
			NavigationBuilder.SetUp(_ControlsDown, prev.control1);
		}
	}

	protected override void OnOpenWindow() {
		_SoundVolume.value = Sound.soundVolume;
		_MusicVolume.value = Sound.musicVolume;
		_Fullscreen.isOn = Screen.fullScreen;
		_VSync.isOn = QualitySettings.vSyncCount != 0;
	}

	/// <summary>
	/// Cancel is taken while a binding is listened for, and on the frame it ends (Escape ends it).
	/// </summary>
	public override bool OnCancel() {
		return m_listening || m_listenEndFrame == Time.frameCount;
	}

	public void UI_SetLanguage(string langCode) {
		App.SetLanguage(langCode);
		for (int i = 0; i < m_slots.Count; i++) {
			m_slots[i].Init(CONTROLS[i]);
		}
	}

	public void UI_SoundVolume(float volume) {
		Sound.soundVolume = volume;
	}

	public void UI_MusicVolume(float volume) {
		Sound.musicVolume = volume;
	}

	public void UI_Fullscreen(bool on) {
		Screen.fullScreen = on;
	}

	public void UI_VSync(bool on) {
		QualitySettings.vSyncCount = on ? 1 : 0;
	}

	public void UI_ResetControls() {
		GameInput.ResetBindingsToDefaults();
		m_slots.ForEach(s => s.UpdateSlot());
	}

	void OnListening(bool on, RectTransform listenWindow) {
		m_listening = on;
		if (!on) {
			m_listenEndFrame = Time.frameCount;
		}
		listenWindow.gameObject.SetActive(on);
	}
} // class OptionsWindow

} // namespace rpg.ui
