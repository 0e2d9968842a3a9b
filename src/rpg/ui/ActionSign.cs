/*
 * Shows an on-screen sign while the hero interacts with an object. SetHIO supplies the interaction
 * object, and Update polls it each frame to reveal the sign, the icon of the needed item and the
 * progress fill. OnFinishInteraction and OnEnable hide these parts again. DoAction passes the same
 * object on through a "doAction" client event.
 */
using UnityEngine;
using UnityEngine.UI;

using rpg.gameobject;

namespace rpg.ui {

/// <summary>
/// Управляет информером на действии.
/// </summary>
public class ActionSign : MonoBehaviour {
    [SerializeField] GameObject _OnActionObject;
    [SerializeField] Image _ActionTimer;

    [SerializeField] GameObject _ItemObject;
    [SerializeField] Image _ItemIcon;

    /// <summary>
    /// Update reads this every frame, so SetHIO must supply it before the component starts
    /// updating.
    /// </summary>
    HeroInteractionObject m_hio;

    public void DoAction() {
        ClientEvents.SendEvent("doAction", m_hio);
    }

    public void SetHIO(HeroInteractionObject hio) {
        m_hio = hio;
    }

    public void OnFinishInteraction() {
        if (_OnActionObject) {
            _OnActionObject.SetActive(false);
        }
        if (_ItemObject) {
            _ItemObject.SetActive(false);
        }
        if (_ItemIcon) {
            _ItemIcon.gameObject.SetActive(false);
        }
    }

    void OnEnable() {
        if (_OnActionObject) {
            _OnActionObject.SetActive(false);
        }

        if (_ItemObject) {
            _ItemObject.SetActive(false);
        }
        if (_ItemIcon) {
            _ItemIcon.gameObject.SetActive(false);
        }

        if (_ActionTimer) {
            _ActionTimer.fillAmount = 0;
        }
    }

    void Update() {
        // Делаем видимым элемент только если выполняется взаимодействие с объектом.
        if (!m_hio.initialized || !m_hio.interactable.onInteraction) {
            // This early return only stops the reveal and the progress updates; hiding is done by
            // OnFinishInteraction and OnEnable.
            return;
        }

        if (_OnActionObject && !_OnActionObject.activeSelf) {
            _OnActionObject.SetActive(true);
        }

        if (_ItemIcon) {
            if (!_ItemIcon.gameObject.activeSelf && !string.IsNullOrEmpty(m_hio.interactable.interactable.neededItem)) {
                if (_ItemObject) {
                    _ItemObject.SetActive(true);
                }
                _ItemIcon.gameObject.SetActive(true);

                // The sprite is loaded only when none is assigned yet, so the icon from the first
                // needed item stays for later interactions.
                if (!_ItemIcon.sprite) {
                    var gameItem = rpg.gameitem.GameItemManager.CreateGameItem(m_hio.interactable.interactable.neededItem);
                    if (gameItem) {
                        _ItemIcon.sprite = gameItem.LoadIcon();
                    }
                }
            }
        }

        if (_ActionTimer) {
            // Progress drives the fill directly, so after OnEnable the timer reads 0 until an
            // interaction starts.
            _ActionTimer.fillAmount = m_hio.interactable.interactionProgress;
        }
    }
} // class ActionSign

} // namespace rpg.ui
