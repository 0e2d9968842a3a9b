/*
 * A window that shows the current hero's stats, experience, level, equipped hat and weapon,
 * unspent points and skill slots. Init must run before the window opens, because it fills the
 * skill slot array that opening and refreshing use. Init also subscribes to hero events. The point
 * buttons only send a request, and the labels change when the S2S_HeroPointUsed event comes back
 * to the handler. Opening calls UpdateSkills, which clears the hero's new-level flag and rebuilds
 * every display. While a skill popup is shown, m_onSkillWindow makes cancel close the popup rather
 * than the window.
 */
namespace rpg.ui
{

    using pellavel;
    using pellavel.unity;
    using rpg.game;
    using rpg.gameitem;
    using UnityEngine;
    using UnityEngine.UI;

    public class UISkills : Window
    {

        [SerializeField] private Image _HeroIcon;
        [SerializeField] private Text _Health;
        [SerializeField] private Text _Damage;
        [SerializeField] private Text _Armor;
        [SerializeField] private Slider _ExperienceProgress;
        [SerializeField] private Text _Experience;
        [SerializeField] private Text _HeroLevel;
        [SerializeField] private UISlot _HatSlot;
        [SerializeField] private UISlot _WeaponSlot;
        [SerializeField] private Text _PointsLeft;
        [SerializeField] private Button _FirstUsePointButton;
        [SerializeField] private GameObject _UnusedPoints;
        [SerializeField] private Text _AddHealthAmount;
        [SerializeField] private Text _AddDamageAmount;
        [SerializeField] private Text _AddArmorAmount;
        [SerializeField] private Transform _Skills;
        [SerializeField] private ScrollRect _ScrollRect;
        [SerializeField] private SkillWindow _SkillWindow;
        [SerializeField] private GameObject _SkillWindowBack;
        [SerializeField] private Button _FirstSkillButton;

        /// <summary>
        /// Filled by Init from the children of _Skills. OnOpenWindow indexes element 0, so at least
        /// one slot must exist.
        /// </summary>
        private UIHeroSkillSlot[] m_skills;
        /// <summary>
        /// True while the skill popup is shown. OnCancel checks it so that cancel closes the popup
        /// first.
        /// </summary>
        private bool m_onSkillWindow;

        public void Init()
        {
            // Outside coop the icon keeps whatever sprite the scene assigned.
            if (App.isCoop)
            {
                _HeroIcon.sprite = GameHelpers.LoadHeroFullIcon(App.coop.player.coopID);
            }

            // These texts show how much one point adds.
            _AddHealthAmount.text = rpg.gameitem.Hero.HEALTH_POINT_COST.ToString();
            _AddDamageAmount.text = rpg.gameitem.Hero.DAMAGE_POINT_COST.ToString();
            _AddArmorAmount.text = rpg.gameitem.Hero.ARMOR_POINT_COST.ToString();

            m_skills = _Skills.GetComponentsInChildren<UIHeroSkillSlot>();
            m_skills.ForEach(s => s.onClick = ShowSkillWindow);

            // The subscription is tied to the hero id that is current when Init runs. Only the
            // point-used event is handled: it refreshes the one stat that received the point, then
            // the points display.
            GameEvents.SubscribeForReceiver(App.game.currentHeroID, this, (me, e) =>
            {
                switch (e.eventType)
                {
                case QHEventType.S2S_HeroPointUsed:
                    // The event payload is read as the point type that was spent.
                    switch (e.As<rpg.gameitem.Hero.PointType>())
                    {
                    case rpg.gameitem.Hero.PointType.Health:
                        me._Health.text = App.game.currentHero.maxHealth.ToString();
                        STAT.HeroUsePoint_Health();
                        break;
                    case rpg.gameitem.Hero.PointType.Damage:
                        me._Damage.text = App.game.currentHero.fullDamage.ToString();
                        STAT.HeroUsePoint_Damage();
                        break;
                    case rpg.gameitem.Hero.PointType.Armor:
                        me._Armor.text = App.game.currentHero.fullArmor.ToString();
                        STAT.HeroUsePoint_Armor();
                        break;
                    }

                    // Passing true moves focus to the first skill button once the last point is
                    // spent, because the point buttons are then hidden.
                    me.UpdatePoints(true);
                    break;
                }
            });
        }

        protected override void OnOpenWindow()
        {
            // With no earlier selection, fall back to the first skill button so that
            // UI_HideSkillWindow has somewhere to return focus.
            if (!lastSelected)
            {
                lastSelected = _FirstSkillButton.gameObject;
            }

            // Read before UpdateSkills, because UpdateSkills drops the flag. After a level-up,
            // focus goes to the first use-point button; otherwise it goes to the first skill slot.
            bool hadNewLevel = App.game.currentHero.newLevel;

            UpdateSkills();

            NavigationBuilder.Select(hadNewLevel ? _FirstUsePointButton : m_skills[0].selectable);
        }

        public void UsePoint_Health()
        {
            // Spending is only requested here. Stats and the points count update when
            // S2S_HeroPointUsed arrives in the handler set up by Init.
            if (App.game.currentHero.unusedPoints > 0)
            {
                QHEvents.SendS2S_UseHeroPoint(App.game.currentHeroID, rpg.gameitem.Hero.PointType.Health);
            }
        }

        public void UsePoint_Damage()
        {
            if (App.game.currentHero.unusedPoints > 0)
            {
                QHEvents.SendS2S_UseHeroPoint(App.game.currentHeroID, rpg.gameitem.Hero.PointType.Damage);
            }
        }

        public void UsePoint_Armor()
        {
            if (App.game.currentHero.unusedPoints > 0)
            {
                QHEvents.SendS2S_UseHeroPoint(App.game.currentHeroID, rpg.gameitem.Hero.PointType.Armor);
            }
        }

        /// <summary>
        /// Hides the popup and its backdrop, returns focus to the control saved by ShowSkillWindow,
        /// then redraws all stats and skills.
        /// </summary>
        public void UI_HideSkillWindow()
        {
            _SkillWindowBack.SetActive(false);
            _SkillWindow.Display(false);
            m_onSkillWindow = false;

            NavigationBuilder.Select(lastSelected);

            UpdateSkills();
        }

        public override bool OnCancel()
        {
            // Closing the popup consumes the cancel. Otherwise Window's default returns false.
            if (m_onSkillWindow)
            {
                UI_HideSkillWindow();
                return true;
            }

            return base.OnCancel();
        }

        private void ShowSkillWindow(UIHeroSkillSlot slot)
        {
            // Saved so that hiding the popup returns focus to the control that opened it.
            lastSelected = NavigationBuilder.selectedGameObject;

            // The popup is placed at the clicked slot's world position.
            _SkillWindowBack.SetActive(true);
            ((RectTransform) _SkillWindow.transform).position = ((RectTransform) slot.transform).position;
            _SkillWindow.SetSkill(slot);
            _SkillWindow.Display(true);
            m_onSkillWindow = true;
        }

        private void UpdateSkills()
        {
            // Each refresh treats the new level as seen, so the flag is cleared on every open and
            // whenever the popup is hidden.
            if (App.game.currentHero.newLevel)
            {
                App.game.currentHero.DropNewLevelFlag();
            }

            // UISlot.Init returns early once the slot is initialized, so these calls only set the
            // type if the slot has not already run Init.
            _HatSlot.Init(UISlot.SlotType.Hat);
            _WeaponSlot.Init(UISlot.SlotType.Weapon);

            var hero = App.game.currentHero;
            _Health.text = hero.maxHealth.ToString();
            _Damage.text = hero.fullDamage.ToString();
            _Armor.text = hero.fullArmor.ToString();

            var experience = hero.levelExperience;
            var nextLevelExperience = hero.GetNextLevelExperience();
            _ExperienceProgress.maxValue = nextLevelExperience;
            // Clamped so the bar never goes past full. For example, 120 experience against 100
            // needed shows a full bar while the text reads "120/100".
            _ExperienceProgress.value = Mathf.Min(experience, nextLevelExperience);
            _Experience.text = experience + "/" + nextLevelExperience;
            _HeroLevel.text = hero.level.ToString();

            // A slot is rebuilt only when the hero's item differs from the one shown. No item
            // clears the slot, and the same item is left as it is.
            if (!hero.hat)
            {
                _HatSlot.ClearSlot();
            }
            else if (!_HatSlot.item || _HatSlot.item.gameItem != hero.hat)
            {
                _HatSlot.ClearSlot();
                _HatSlot.SetItem(CreateItem(hero.hat));
            }

            if (!hero.weapon)
            {
                _WeaponSlot.ClearSlot();
            }
            else if (!_WeaponSlot.item || _WeaponSlot.item.gameItem != hero.weapon)
            {
                _WeaponSlot.ClearSlot();
                _WeaponSlot.SetItem(CreateItem(hero.weapon));
            }

            UpdatePoints(false);

            m_skills.ForEach(s => s.UpdateSlot());
        }

        /// <summary>
        /// The unused-points block is visible only while the hero has more than zero points.
        /// </summary>
        private void UpdatePoints(bool updateNavigation)
        {
            _PointsLeft.text = App.game.currentHero.unusedPoints.ToString();
            var unused = App.game.currentHero.unusedPoints > 0;
            _UnusedPoints.SetActive(unused);

            if (updateNavigation && !unused)
            {
                NavigationBuilder.Select(_FirstSkillButton.gameObject);
            }
        }

        private UIItem CreateItem(GameItem gi)
        {
            // Returns null for a missing item. SetItem refuses a null item and returns false.
            if (!gi)
            {
                return null;
            }

            var ui = ObjectCreator.CreateSlotItem();
            ui.Init(null, gi, 1);
            return ui;
        }

    }
}
