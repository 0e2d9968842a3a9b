/*
 * Shows one hero skill, chosen in the inspector, as a clickable slot. Awake loads its icon, which
 * SkillWindow reuses. Clicks are forwarded to the onClick callback. UpdateSlot redraws
 * availability, level, quick-panel membership and upgrade readiness from the current hero, and
 * hides the slot when that hero has no entry for the skill.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using pellavel;
using rpg.gameitem;
using pellavel.unity;
using rpg.game;

namespace rpg.ui
{
public class UIHeroSkillSlot : MonoBehaviour
{
    [SerializeField]
    private Hero.SkillType _SkillType;
    [SerializeField]
    private Image _SkillIcon;
    [SerializeField]
    private Text _SkillLevel;
    [SerializeField]
    private Color _NotAvailableSkillColor;
    [SerializeField]
    private GameObject _SkillLevelObject;
    [SerializeField]
    private GameObject _InQuickPanelObject;
    [SerializeField]
    private GameObject _ReadyToUpgradeObject;
    [SerializeField]
    private Text _NeededHeroLevel;
    [SerializeField]
    private GameObject _AvailableSkillLineObject;
    [SerializeField]
    private Button _InfoButton;

    private Hero.ISkill m_skill;

    public Hero.SkillType skillType { get { return _SkillType; } }

    public Sprite icon { get; private set; }

    public Action<UIHeroSkillSlot> onClick { private get; set; }

    public Selectable selectable { get { return _InfoButton; } }

    void Awake()
    {
        // The path is built from the enum name, so a type named X loads "Icons/Skills/X".
        icon = ResourceHelper.Load<Sprite>("Icons/Skills/" + skillType.ToString(), false);
        _SkillIcon.sprite = icon;
    }

    public void UI_OnClick()
    {
        // Does nothing when no callback has been set.
        if (onClick != null)
            onClick(this);
    }

    public void UpdateSlot()
    {
        var myHero = App.game.currentHero;
        // The skill is looked up again on each update, so it follows the current hero.
        m_skill = myHero.GetSkill(skillType);
        // With no skill entry for this type, the whole slot is hidden.
        if(m_skill == null)
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);
        var nextSkillParams = m_skill.GetNextLevelParams();
        var hasSkill = m_skill.hasSkill;
        var isAvailable = myHero.IsSkillAvailable(m_skill.skillType);
        var canUpgrade = App.game.CanUpgradeHeroSkill(App.game.currentHeroID, m_skill.skillType);
        
        // The line object is optional.
        if(_AvailableSkillLineObject)
            _AvailableSkillLineObject.SetActive(isAvailable);
        // The icon keeps full colour only when the skill is both available and owned.
        _SkillIcon.color = (isAvailable && hasSkill) ? Color.white : _NotAvailableSkillColor;
        _NeededHeroLevel.gameObject.SetActive(!isAvailable);
        // Without next-level parameters, the level text keeps its previous value.
        if(nextSkillParams != null)
            _NeededHeroLevel.text = Localization.GetUIText("Lv.") + nextSkillParams.hero_level;
        _SkillLevel.text = m_skill.skillLevel.ToString();
        _SkillLevelObject.SetActive(hasSkill);
        // An index of -1 means the skill is not on the quick panel.
        _InQuickPanelObject.SetActive(myHero.GetQuickSkillIndex(m_skill.skillType) != -1);
        _ReadyToUpgradeObject.SetActive(canUpgrade);
    }
}
}
