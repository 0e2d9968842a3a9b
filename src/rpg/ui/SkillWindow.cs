/*
 * Shows the details of one selected hero skill and hosts a quick panel for assigning that skill to
 * slots. SetSkill fills in the name, icon, level, per-item upgrade costs against backpack amounts,
 * and upgrade state, and stores the slot that UI_UpgradeSkill and OnQuickPanelSlot later read.
 * Upgrading only sends a request; the HeroSkillUpgraded handler registered in Awake spawns the
 * effect and re-runs SetSkill on the stored slot. Display toggles the animator and the m_open
 * flag, which gates that handler.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using pellavel;
using rpg.game;
using rpg.gameitem;

namespace rpg.ui
{
    public class SkillWindow : MonoBehaviour
    {
        [Serializable]
        private class Price
        {
            public string _Item;
            public Image _Icon;
            public Text _Amount;
        }

        [SerializeField] private Price[] _Prices;
        [SerializeField] private Text _SkillName;
        [SerializeField] private Image _SkillIcon;
        [SerializeField] private Image _UnavailableSkillIcon;
        [SerializeField] private GameObject _ReadyToUpgradeObject;
        [SerializeField] private Text _SkillLevel;
        [SerializeField] private GameObject _SkillLevelObject;
        [SerializeField] private Text _HeroLevel;
        [SerializeField] private Button _UpgradeButton;
        [SerializeField] private Color _EnoughColor;
        [SerializeField] private Color _NoEnoughColor;
        [SerializeField] private AudioSource _OpenSound;
        [SerializeField] private AudioSource _CloseSound;
        [SerializeField] private AudioSource _SetSkillSound;
        [SerializeField] private AutoEffect _UpgradeEffectPrefab;
        [SerializeField] private Transform  _UpgradeEffectPoint;
        [SerializeField] private Animator _Animator;
        [SerializeField] private QuickPanel _QuickPanel;

        private UIHeroSkillSlot m_skillSlot;
        private bool m_open;

        /// <summary>
        /// Reads the animator's base layer state rather than m_open, so it reports whether the "On"
        /// state is actually playing.
        /// </summary>
        public bool active { get { return _Animator.GetCurrentAnimatorStateInfo(0).IsName("On"); } }

        void Awake()
        {
            _QuickPanel.onPressSkill = OnQuickPanelSlot;
            _QuickPanel.Init();
            // Cooldowns are hidden because here the slots are targets for assigning skills, not
            // for using them.
            _QuickPanel.skillSlots.ForEach(s => s.HideCooldown(true));
            // Requires at least three skill slots; with fewer, the indexing throws.
            var s1 = _QuickPanel.skillSlots[0].button;
            var s2 = _QuickPanel.skillSlots[1].button;
            var s3 = _QuickPanel.skillSlots[2].button;
            // Explicit navigation: down from the upgrade button reaches the first slot, every slot
            // goes up to the button, and the slots chain left and right with no wrap at either
            // end.
            _UpgradeButton.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnDown = s1 };
            s1.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnUp = _UpgradeButton, selectOnRight = s2 };
            s2.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnUp = _UpgradeButton, selectOnLeft = s1, selectOnRight = s3 };
            s3.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnUp = _UpgradeButton, selectOnLeft = s2 };
            // The window is passed in as me, so the handler works on this instance.
            GameEvents.SubscribeForEvent(QHEventType.S2S_HeroSkillUpgraded, this, (me, e) => 
            {
                // Upgrades of other heroes, or those arriving while the window is closed, are
                // ignored.
                if (e.receiver != App.game.currentHeroID || !me.m_open)
                    return;
                AutoEffect.CreateParented(me._UpgradeEffectPrefab, me._UpgradeEffectPoint);
                // Re-running SetSkill on the same slot refreshes the level, costs and button state
                // after the upgrade.
                me.SetSkill(me.m_skillSlot);
                STAT.OnHeroSkillUpgraded(me.m_skillSlot.skillType);
            });
        }

        public void Display(bool display)
        {
            // Set before the animator, so the upgrade handler follows this call, not the
            // animation.
            m_open = display;
            _Animator.SetBool("display", display);
            if (display)
            {
                _OpenSound.Play();
                NavigationBuilder.Select(_UpgradeButton.gameObject);
            }
            else
            {
                _CloseSound.Play();
            }
        }

        public void UI_UpgradeSkill()
        {
            // Only sends the request; the panel refreshes when the S2S_HeroSkillUpgraded event arrives.
            QHEvents.SendS2S_UpgradeHeroSkill(App.game.currentHeroID, m_skillSlot.skillType);
        }

        /// <summary>
        /// Stores the slot for later upgrade and quick-panel calls, then redraws every field from
        /// the current hero's skill.
        /// </summary>
        public void SetSkill(UIHeroSkillSlot uiSkill)
        {
            m_skillSlot = uiSkill;
            var skill = App.game.currentHero.GetSkill(uiSkill.skillType);
            _SkillName.text = Localization.GetSubstitution(uiSkill.skillType.ToString());
            _SkillIcon.sprite = uiSkill.icon;
            _SkillLevel.text = skill.skillLevel.ToString();
            _UnavailableSkillIcon.sprite = uiSkill.icon;
            // The greyed icon stands in for the level display while the hero does not own the
            // skill.
            _UnavailableSkillIcon.gameObject.SetActive(!skill.hasSkill);
            _SkillLevelObject.SetActive(skill.hasSkill);
            var backpack = App.game.currentHero.backpack;
            var cost = skill.GetNextLevelParams();
            // A null result means there are no next-level parameters, so every price is hidden and
            // upgrading is disabled. This path returns before the quick panel is refreshed.
            if(cost == null)
            {
                _Prices.ForEach(p =>
                {
                    p._Icon.gameObject.SetActive(false);
                    p._Amount.gameObject.SetActive(false);
                });
                _UpgradeButton.interactable = false;
                _ReadyToUpgradeObject.SetActive(false);
                _HeroLevel.gameObject.SetActive(false);
                return;
            }
            foreach(var price in _Prices)
            {
                price._Icon.gameObject.SetActive(true);
                int requiredAmount;
                // An item that is absent from the cost table, or required at zero, keeps its icon
                // at alpha 0.3 with no amount shown.
                if (!cost.upgradeCost.TryGetValue(price._Item, out requiredAmount) || requiredAmount == 0)
                {
                    price._Icon.color = price._Icon.color.SetAlpha(0.3f);
                    price._Amount.gameObject.SetActive(false);
                }
                else
                {
                    price._Icon.color = price._Icon.color.SetAlpha(1f);
                    price._Amount.gameObject.SetActive(true);
                    var currentAmount = backpack.GetAmount(Shop.GetStoreGameItem(price._Item));
                    // For example, 3 owned against 5 required shows "3/5" in the not-enough
                    // colour, while 5 owned shows "5/5" in the enough colour.
                    price._Amount.text = currentAmount + "/" + requiredAmount;
                    bool enough = currentAmount >= requiredAmount;
                    price._Amount.color = enough ? _EnoughColor : _NoEnoughColor;
                }
            }

            var isAvailable = App.game.currentHero.IsSkillAvailable(skill.skillType);
            var canUpgrade = App.game.CanUpgradeHeroSkill(App.game.currentHeroID, skill.skillType);
            _UpgradeButton.interactable = canUpgrade;
            _ReadyToUpgradeObject.SetActive(canUpgrade);
            _HeroLevel.text = Localization.GetUIText("Lv.") + cost.hero_level;
            // The required hero level is shown only while the skill is neither available nor
            // owned.
            _HeroLevel.gameObject.SetActive(!isAvailable && !skill.hasSkill);

            _QuickPanel.UpdateSlots();
        }

        /// <summary>
        /// Toggles the selected skill in quick-panel slot index: it is assigned if the slot holds
        /// another skill and cleared to None if it already holds this one.
        /// </summary>
        private void OnQuickPanelSlot(int index)
        {
            // Unity's object check, so nothing happens before SetSkill has been called.
            if (!m_skillSlot)
                return;
            var myHero = App.game.currentHero;
            var skill = myHero.GetSkill(m_skillSlot.skillType);
            // Only skills the hero owns can be placed on the quick panel.
            if (!skill.hasSkill)
                return;
            if(myHero.GetQuickSkill(index) != m_skillSlot.skillType)
                QHEvents.SendS2S_SetQuickPanelSkill(App.game.currentHeroID, new QHEvents.SetQuickPanelSkillParams() { slot = index, skillType = m_skillSlot.skillType });
            else
                QHEvents.SendS2S_SetQuickPanelSkill(App.game.currentHeroID, new QHEvents.SetQuickPanelSkillParams() { slot = index, skillType = Hero.SkillType.None });
            // The sound is optional and is skipped when not assigned.
            if (_SetSkillSound)
                _SetSkillSound.Play();
        }
    }
}
