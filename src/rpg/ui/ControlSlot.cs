/*
 * Shows one input control with three binding buttons (indices 0, 1 and 2) and lets the player
 * rebind one of them. A button calls UI_ListenForBiniding, which starts GameInput listening and
 * raises onListening(true). Update then polls GameInput every frame and shows the binding being
 * captured. Once listening stops, Update raises onListening(false), refreshes all three labels and
 * runs the done actions. The neighbour setters wire controller navigation separately for each
 * column of buttons.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


namespace rpg.ui {

/// <summary>
/// Выводит контрол в виде информера с кнопками для смены.
/// </summary>
public class ControlSlot : MonoBehaviour {
    [SerializeField] Text _ControlName;
    [SerializeField] Text _TextControl1;
    [SerializeField] Button _ButtonControl1;
    [SerializeField] Text _TextControl2;
    [SerializeField] Button _ButtonControl2;
    [SerializeField] Text _TextControl3;
    [SerializeField] Button _ButtonControl3;

    [SerializeField] RectTransform _ListenWindow;
    [SerializeField] Text _ListenBindingText;

    [SerializeField] UnityEngine.Events.UnityEvent _ListenDoneActions;

    /// <summary>
    /// These can only be set from outside; the owner supplies the callbacks for the listening state
    /// and the button sound.
    /// </summary>
    public Action<bool, RectTransform> onListening { private get; set; }
    public Action playButtonSound { private get; set; }

    bool m_onListening;
    int m_listeningIndex;

    GameInput.ControlType m_controlType;
    
    public Selectable control1 { get { return _ButtonControl1; } }
    public Selectable control2 { get { return _ButtonControl2; } }
    public Selectable control3 { get { return _ButtonControl3; } }

    public void Init(GameInput.ControlType controlType) {
        m_controlType = controlType;
        _ControlName.text = Localization.GetControlName(m_controlType.ToString());
        UpdateSlot();
    }

    public void SetUpNeighbours(Selectable s1, Selectable s2, Selectable s3) {
        NavigationBuilder.SetUp(_ButtonControl1, s1);
        NavigationBuilder.SetUp(_ButtonControl2, s2);
        NavigationBuilder.SetUp(_ButtonControl3, s3);
    }

    public void SetDownNeighbours(Selectable s1, Selectable s2, Selectable s3) {
        NavigationBuilder.SetDown(_ButtonControl1, s1);
        NavigationBuilder.SetDown(_ButtonControl2, s2);
        NavigationBuilder.SetDown(_ButtonControl3, s3);
    }

    public void UpdateSlot() {
        _TextControl1.text = Localization.GetControlName(GameInput.GetControlBindingName(m_controlType, 0));
        _TextControl2.text = Localization.GetControlName(GameInput.GetControlBindingName(m_controlType, 1));
        _TextControl3.text = Localization.GetControlName(GameInput.GetControlBindingName(m_controlType, 2));
    }

    public void UI_ListenForBiniding(int index) {
        if (m_onListening) {
            // A second request is ignored while a rebind is pending, so the listening index and
            // the callbacks stay matched.
            return;
        }

        m_listeningIndex = index;
        m_onListening = true;

        if (onListening != null) {
            onListening(true, _ListenWindow);
        }

        GameInput.ListenForBinding(m_controlType, index);
        // Called right away so the listen text shows the current binding this frame, and so the
        // rebind finishes at once if GameInput has already stopped listening.
        Update();
    }

    public void UI_PlayButtonSound() {
        if (playButtonSound != null) {
            playButtonSound();
        }
    }

    void Update() {
        if (!m_onListening) {
            return;
        }

        _ListenBindingText.text = Localization.GetControlName(GameInput.GetControlBindingName(m_controlType, m_listeningIndex));
        // Listening ends inside GameInput, and this poll is the only place where the slot learns
        // of it.
        if (!GameInput.IsListeningForBindings()) {
            m_onListening = false;

            if (onListening != null) {
                onListening(false, _ListenWindow);
            }

            UpdateSlot();

            _ListenDoneActions.Invoke();
        }
    }
} // class ControlSlot

} // namespace rpg.ui
