using rpg.game;
using System;
using UnityEngine;
using UnityEngine.UI;
using pellavel.unity;

namespace rpg.ui
{
    /// <summary>
    /// Shows one skill of the current hero as a button with a cooldown overlay. SetSkillType binds
    /// the skill. Update polls its cooldown, and onPress is invoked with this slot when pressed.
    /// </summary>
    public class UISkillSlot : MonoBehaviour
    {
        [SerializeField]
        private Image _SkillIcon;
        [SerializeField]
        private Button _Button;
        [SerializeField]
        private Image _CooldownIndicator;
        
        public bool empty { get { return m_skill == null; } }
        public Button button { get { return _Button; } }
        public gameitem.Hero.SkillType skillType { get; private set; }
        public Action<UISkillSlot> onPress { private get; set; }
        private bool onCooldown { get; set; }
        private bool hideCooldown { get; set; }

        private gameitem.Hero.ISkill m_skill;

        public void SetSkillType(gameitem.Hero.SkillType skill)
        {
            // None clears the slot through SetEmpty. Note that skillType keeps its previous value
            // in that case.
            if (skill == gameitem.Hero.SkillType.None)
            {
                SetEmpty();
                return;
            }
            skillType = skill;
            // The hero may not have this skill. A null result leaves the slot empty, so Update
            // does nothing.
            m_skill = App.game.currentHero.GetSkill(skill);
            // The icon sprite is loaded by the enum name, for example "Icons/Skills/" followed by
            // the skill name.
            _SkillIcon.sprite = ResourceHelper.Load<Sprite>("Icons/Skills/" + skill, false);
            _SkillIcon.gameObject.SetActive(true);
        }

        public void SetEmpty()
        {
            m_skill = null;
            _SkillIcon.gameObject.SetActive(false);
        }

        /// <summary>
        /// While the cooldown is hidden, Update stops tracking it, and hiding also forces the
        /// button to be interactable.
        /// </summary>
        public void HideCooldown(bool hide)
        {
            hideCooldown = hide;
            _CooldownIndicator.gameObject.SetActive(!hide);
            if (hide)
            {
                _Button.interactable = true;
            }
        }

        private void Update()
        {
            if (empty || hideCooldown)
                return;
            var cooldown = m_skill.onCooldown;
            // Visibility and interactability change only when the cooldown flag flips. The fill
            // amount is updated every frame while the cooldown runs.
            if (cooldown != onCooldown)
            {
                onCooldown = cooldown;
                _CooldownIndicator.gameObject.SetActive(cooldown);
                _Button.interactable = !cooldown;
            }
            if (cooldown)
            {
                _CooldownIndicator.fillAmount = m_skill.cooldownNormalized;
            }
        }

        public void OnPress()
        {
            if (onPress != null)
            {
                onPress(this);
            }
        }
    }
}
