/*
 * Shows a price as a currency item's icon and amount, colored by whether the current hero's
 * backpack holds at least that amount. The result is kept in enough. In sell mode the enough color
 * is used regardless. UpdatePrice can be called again to recheck after the backpack changes.
 */
using UnityEngine;
using UnityEngine.UI;

using rpg.gameitem;

namespace rpg.ui
{
    public class UIItemPrice : MonoBehaviour
    {
        [SerializeField]
        private Image _Icon;

        [SerializeField]
        private Text _Amount;

        [SerializeField]
        private Color _EnoughColor;

        [SerializeField]
        private Color _InsufficientColor;

        private GameItem m_gameItem;
        private int m_amount;
        private bool m_sellMode;

        public GameItem gameItem { get { return m_gameItem; } }
        public int amount { get { return m_amount; } }
        public bool enough { get; private set; }

        public Vector3 currencyPos { get { return _Icon.rectTransform.position; } }
        public Sprite spriceIcon { get { return _Icon.sprite; } }

        public void Init(GameItem gi, int amount, bool sellMode)
        {
            m_gameItem = gi;
            m_amount = amount;
            m_sellMode = sellMode;
            _Icon.sprite = gi ? gi.LoadIcon() : null;
            UpdatePrice();
        }

        public void UpdatePrice()
        {
            _Amount.enabled = false;
            if(!m_gameItem)
            {
                return;
            }

            _Amount.enabled = true;
            _Amount.text = amount.ToString();
            // A price of 50 with 30 held gives false, so the amount shows the insufficient color
            // unless sell mode is on.
            enough = App.game.currentHero.backpack.GetAmount(gameItem) >= amount;
            _Amount.color = enough || m_sellMode ? _EnoughColor : _InsufficientColor;
        }
    }
}
