using System;
using UnityEngine;
using UnityEngine.UI;
using pellavel.unity;

namespace rpg.ui
{
    /// <summary>
    /// One row of the skill upgrade list. Init fixes the skill type, icon and localized
    /// description. UpdateSlot reads the current hero's skill and dims the row to 20% alpha when
    /// the hero lacks it, and UpgradeSkill forwards the press to the upgradeSkill callback.
    /// </summary>
    public class UISkillUpgradeSlot : MonoBehaviour
    {
        [SerializeField]
        private Image _Back;
        [SerializeField]
        private Image _SkillIcon;
        [SerializeField]
        private Text _SkillLevel;
        [SerializeField]
        private Text _SkillDescription;
        [SerializeField]
        private Button _UpgradeButton;

        [SerializeField]
        private Graphic[] _Graphics;

        public gameitem.Hero.SkillType skillType { get; private set; }
        public Action<UISkillUpgradeSlot> upgradeSkill { private get; set; }

        private gameitem.Hero.ISkill m_skill;

        public void Init(gameitem.Hero.SkillType skillType)
        {
            this.skillType = skillType;
            _SkillIcon.sprite = ResourceHelper.Load<Sprite>("Icons/Skills/" + skillType, false);
            // The skill type's name is used as the localization key for its description.
            _SkillDescription.text = Localization.GetSubstitution(skillType.ToString());
        }

        public void UpgradeSkill()
        {
            if (upgradeSkill != null)
            {
                upgradeSkill(this);
            }
        }

        public void UpdateSlot()
        {
            // The skill is looked up again only while it is still null. Once found, the same
            // instance is kept for later updates.
            if (m_skill == null)
            {
                m_skill = App.game.currentHero.GetSkill(skillType);
            }

            UpdateHasSkill();

            // A hero without the skill shows level "0".
            _SkillLevel.text = m_skill != null ? m_skill.skillLevel.ToString() : "0";
        }

        private void UpdateHasSkill()
        {
            bool hasSkill = m_skill != null;
            // The background is shown only for an owned skill. Every listed graphic gets the same
            // alpha, 1 or 0.2.
            _Back.gameObject.SetActive(hasSkill);
            var alpha = hasSkill ? 1f : 0.2f;
            _SkillIcon.color = _SkillIcon.color.SetAlpha(alpha);
            _SkillLevel.color = _SkillLevel.color.SetAlpha(alpha);
            _SkillDescription.color = _SkillDescription.color.SetAlpha(alpha);
            foreach (var g in _Graphics)
            {
                g.color = g.color.SetAlpha(alpha);
            }
        }
    }
}
