/*
 * Keeps the persistent state of a hero: its level and experience, health, stat points, equipment,
 * quick-panel items and skills. Init builds the hero's single "heroLevel" upgrade parameter from
 * the GameParamManager rows for itemID and creates any missing containers. Init runs from the
 * constructor and again after deserialization. InitHero must then supply the skill table, because
 * skill lookups read it when they create a skill entry. Equipped weapon and hat are stored as
 * backpack slot indices, so swaps and removals update or re-check those indices. Most successful
 * changes are reported through a QHEvents call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using rpg.game;
using pellavel;
using pellavel.store;
using pellavel.store.helpers;
using xlsdata;

namespace rpg.gameitem {

    [DataContract]
    public class Hero : UpgradableGameItem {
        /// <summary>
        /// The stat that UsePoint spends an unused point on. One Health point adds
        /// HEALTH_POINT_COST to maxHealth; Damage and Armor points add one each.
        /// </summary>
        public enum PointType {
            Health,
            Damage,
            Armor
        }
        /// <summary>
        /// None is the first member, so it is the default value. A new quickSkills array therefore
        /// starts with every slot set to None. None also means "no prerequisite" in
        /// IsSkillAvailable.
        /// </summary>
        public enum SkillType {
            None,
            PowerAttack,
            RoundAttack,
            Aura,
            Freeze,
            LightingAttack,
            TornadoAttack,
            FireAttack,
            PoisonAttack,
            Speed,
            Invisible
        }

        /// <summary>
        /// A read-only view of a skill, handed out by GetSkill and GetSkills. Callers cannot change
        /// a skill's level or cooldown through it.
        /// </summary>
        public interface ISkill
        {
            SkillType skillType { get; }
            bool hasSkill { get; }
            int skillLevel { get; }
            bool onCooldown { get; }
            bool onSkill { get; }
            float cooldownNormalized { get; }
            float value { get; }

            SkillsData.Skill.SkillLevelParams GetNextLevelParams();
        }

        /// <summary>
        /// Wraps one row of hero parameters as an upgrade. Its position in the parameter list is
        /// the hero level minus one.
        /// </summary>
        public class Level : Upgrade
        {
            public Level(Heroes.Params param) {
                m_params = param;
            }

            public int experience {
                get { return m_params.experience; }
            }

            public int points {
                get { return m_params.points; }
            }

            public int health {
                get { return m_params.health; }
            }

            public int damage {
                get { return m_params.damage; }
            }

            public int armor {
                get { return m_params.armor; }
            }

            public string defaultWeapon {
                get { return m_params.default_weapon; }
            }

            public string defaultHat {
                get { return m_params.default_hat; }
            }

            Heroes.Params m_params;
        }

        /// <summary>
        /// AddUpgrade appends a row only when p.level equals the current count. Rows must therefore
        /// arrive as level 0, 1, 2 and so on. A row that is null, duplicated or out of order is
        /// dropped, and so is every row after a gap.
        /// </summary>
        private class UpgradeParameter : UpgradeParameter<Level>
        {
            public UpgradeParameter()
                    : base(UPGRADE_PARAMETER_NAME) {
            }

            public void AddUpgrade(Heroes.Params p) {
                if (p == null || p.level != m_upgrades.Count()) {
                    return;
                }
                m_upgrades.Add(new Level(p));
            }
        }

        /// <summary>
        /// Only skillLevel is a data member. The type, the table data and the cooldown times are
        /// rebound or reset to 0 after loading, so a loaded skill starts off cooldown until
        /// InitHero calls Init.
        /// </summary>
        [DataContract]
        private class Skill : ISkill
        {
            private Skill() {}

            public Skill(SkillType sk, SkillsData.Skill skill) {
                skillLevel = 0;
                Init(sk, skill);
            }

            [DataMember]
            public int skillLevel { get; private set; }
            public bool hasSkill { get { return skillLevel > 0; } }
            public int heroLevel { get { return m_skillParams.hero_level; } }
            public SkillType skillType { get; private set; }
            public double cooldownDuration { get { return m_skillParams.cooldown; } }
            public double cooldownEndTime { get; private set; }
            public double skillEndTime { get; set; }
            public bool onCooldown { get { return cooldownEndTime > GameTime.gameTime; } }
            public bool onSkill { get { return skillEndTime > GameTime.gameTime; } }
            /// <summary>
            /// Gives the fraction of the cooldown still left. For example, a 10 s cooldown with 4 s
            /// remaining gives 0.4. Once the cooldown has ended the value is 0.
            /// </summary>
            public float cooldownNormalized {
                get
                {
                    double res = cooldownEndTime - GameTime.gameTime;
                    return (res > 0) ? (float)(res / cooldownDuration) : 0;
                }
            }

            public float value {
                get { return m_skillParams.value; }
            }

            /// <summary>
            /// Selects the params of the current skill level, or level 0 params while the skill is
            /// not learned (skillLevel 0), so heroLevel and cooldown always hold values.
            /// </summary>
            public void Init(SkillType sk, SkillsData.Skill skill) {
                skillType = sk;
                m_skillData = skill;
                m_skillParams = m_skillData.levels[Math.Max(skillLevel - 1, 0)];
            }

            /// <summary>
            /// Takes a 1-based level. With three table levels, level 3 maps to levels[2]. Level 0
            /// or level 4 returns false and leaves the skill unchanged.
            /// </summary>
            public bool SetSkillLevel(int newLevel) {
                newLevel--;
                if (newLevel < 0 || newLevel >= m_skillData.levels.Length) {
                    return false;
                }
                skillLevel = newLevel + 1;
                m_skillParams = m_skillData.levels[newLevel];
                return true;
            }

            public void ResetCooldown() {
                cooldownEndTime = GameTime.gameTime + cooldownDuration;
            }

            public void ClearCooldown() {
                cooldownEndTime = GameTime.gameTime;
            }

            /// <summary>
            /// Because skillLevel is 1-based, levels[skillLevel] is the row for the next level.
            /// Returns null at the top level. For an unlearned skill it returns the first row.
            /// </summary>
            public SkillsData.Skill.SkillLevelParams GetNextLevelParams() {
                if (skillLevel >= m_skillData.levels.Length) {
                    return null;
                }
                return m_skillData.levels[skillLevel];
            }

            SkillsData.Skill m_skillData;
            SkillsData.Skill.SkillLevelParams m_skillParams;
        }

        /// <summary>
        /// The static skill table passed to InitHero. Each skill's levels array is indexed by skill
        /// level minus one.
        /// </summary>
        [DataContract]
        public class SkillsData
        {
            public SkillsData() {
            }

            [DataMember]
            public Dictionary<SkillType, Skill> skills { get; private set; }

            [DataContract]
            public class Skill
            {
                public Skill() {
                }

                [DataMember]
                public SkillType skillType { get; private set; }

                [DataMember]
                public SkillLevelParams[] levels { get; private set; }

                [DataContract]
                public class SkillLevelParams
                {
                    public SkillLevelParams() {
                    }

                    [DataMember]
                    public int hero_level { get; private set; }

                    [DataMember]
                    public float value { get; private set; }

                    [DataMember]
                    public float cooldown { get; private set; }

                    [DataMember]
                    public Dictionary<string, int> upgradeCost { get; private set; }
                }
            }
        }

        public const string UPGRADE_PARAMETER_NAME = "heroLevel";
        public const int HEALTH_POINT_COST = 5;
        public const int DAMAGE_POINT_COST = 1;
        public const int ARMOR_POINT_COST = 1;
        public const int QUICK_SKILL_SLOT_COUNT = 3;

        /// <summary>
        /// Init must run before maxHealth is read, because maxHealth comes from the level rows that
        /// Init loads. A slot index of -1 means nothing is equipped there, so the default item is
        /// used.
        /// </summary>
        public Hero(string itemID, string instanceID)
                : base(itemID, instanceID) {
            Init();
            health = maxHealth;

            weaponSlotIndex = -1;
            hatSlotIndex = -1;
        }

        private Hero() {
        }

        /// <summary>
        /// Falls back to defaultWeapon when no slot is equipped or when the equipped slot does not
        /// hold a Weapon.
        /// </summary>
        public Weapon weapon {
            get {
                Weapon gi = GetFromBackpack<Weapon>(weaponSlotIndex);
                return (gi) ? gi : defaultWeapon;
            }
        }

        public Hat hat {
            get {
                Hat gi = GetFromBackpack<Hat>(hatSlotIndex);
                return (gi) ? gi : defaultHat;
            }
        }

        public float damage {
            get { return heroParams.damage + damagePoints; }
        }

        /// <summary>
        /// Adds the equipped or default weapon's damage, or 0 when there is no weapon at all.
        /// </summary>
        public float fullDamage {
            get { return damage + ((weapon) ? weapon.damage : 0); }
        }

        public float armor {
            get { return heroParams.armor + armorPoints; }
        }

        /// <summary>
        /// Adds the equipped or default hat's armor to the level armor and the spent armor points.
        /// </summary>
        public float fullArmor {
            get { return armor + ((hat) ? hat.armor : 0); }
        }

        public bool alive {
            get { return health > 0; }
        }

        public float radius {
            get { return 0.3f; }
        }

        /// <summary>
        /// Example: level health 100 with 3 health points gives 100 + 3 * 5 = 115.
        /// </summary>
        public int maxHealth {
            get { return heroParams.health + healthPoints * HEALTH_POINT_COST; }
        }

        /// <summary>
        /// The level is 1-based. upgradeIndex is 0 until it is first set, so a new hero is level 1.
        /// </summary>
        public int level {
            get { return (upgradeIndex + 1); }
        }

        public IBackpack backpack {
            get { return m_backpack; }
        }

        public IQuickPanel quickPanel {
            get { return m_quickPanel; }
        }

        /// <summary>
        /// Rounds up, so a live hero with 0.2 health shows 1 rather than 0.
        /// </summary>
        public int uiHealth {
            get {
                return (int)Math.Ceiling(health);
            }
        }

        /// <summary>
        /// The loop lets one grant cross several levels, and each level-up subtracts that level's
        /// threshold. Example: 0 experience plus a grant of 250, with thresholds of 100 and then
        /// 120, gives two level-ups and leaves 30. Health refill and new points come from the new
        /// level's row. At the top level, experience keeps accumulating.
        /// </summary>
        public void AddExperience(int experience) {
            if (experience <= 0) {
                return;
            }

            levelExperience += experience;

            QHEvents.SendS2S_ExperienceAdded(instanceID, experience);

            while (true) {
                int nextExperience = GetNextLevelExperience();
                if (nextExperience <= 0 || levelExperience < nextExperience) {
                    break;
                }

                if (!SetUpgradeIndex(UPGRADE_PARAMETER_NAME, upgradeIndex + 1)) {
                    break;
                }

                levelExperience -= nextExperience;
                health = maxHealth;
                AddHeroPoints(heroParams.points);
                newLevel = true;
            }
        }

        /// <summary>
        /// Returns 0 when there is no row for the next level. AddExperience treats 0 as the maximum
        /// level.
        /// </summary>
        public int GetNextLevelExperience() {
            Level levelParams = GetHeroLevel(level + 1);
            return (levelParams != null) ? levelParams.experience : 0;
        }

        public void DropNewLevelFlag() {
            newLevel = false;
        }

        /// <summary>
        /// The quick panel stores entity IDs, not slot numbers. An item that is no longer in the
        /// backpack yields a null slot and returns false.
        /// </summary>
        public bool UseQuickPanelItem (int slotIndex) {
            if (!alive) {
                return false;
            }

            IBackpackSlot slot = m_backpack.GetSlot(m_quickPanel.GetItem(slotIndex));
            if (slot == null) {
                return false;
            }

            return UseItem(slot.item);
        }

        public bool UseBackpackItem(int backpackSlotIndex) {
            if (!alive) {
                return false;
            }

            IBackpackSlot slot = backpack.GetSlot(backpackSlotIndex);
            if (slot == null || slot.empty) {
                return false;
            }

            return UseItem(slot.item);
        }

        /// <summary>
        /// A null or empty ID clears the panel slot without checking the backpack. Any other ID
        /// must belong to an item in the backpack that GameUtils accepts as a quick-panel item.
        /// </summary>
        public bool SetQuickPanelItem(int slotIndex, string entityID) {
            if (string.IsNullOrEmpty(entityID)) {
                if (!m_quickPanel.SetSlot(slotIndex, entityID)) {
                    return false;
                }

                QHEvents.SendS2S_QuickPanelItemSet(instanceID, new QHEvents.SetQuickPanelItemParams {
                            slot = slotIndex,
                            enityID = entityID
                        });
                return true;
            }

            IBackpackSlot slot = m_backpack.GetSlot(entityID);
            if (slot == null || !GameUtils.IsQuickPanelItem(slot.item)) {
                return false;
            }

            if (!m_quickPanel.SetSlot(slotIndex, entityID)) {
                return false;
            }

            QHEvents.SendS2S_QuickPanelItemSet(instanceID, new QHEvents.SetQuickPanelItemParams {
                        slot = slotIndex,
                        enityID = entityID
                    });
            return true;
        }

        /// <summary>
        /// CheckEquipment runs afterwards because taking an item can empty the slot an equipped
        /// item is tracked by.
        /// </summary>
        public bool TakeFromBackpack(string entityID , int amount) {
            if (!m_backpack.Take(entityID, amount)) {
                return false;
            }

            QHEvents.SendS2S_TakenFromBackpack(instanceID, new QHEvents.TakeFromBackpackParams {
                        entityID = entityID,
                        amount = amount
                    }
                );

            CheckEquipment();
            return true;
        }

        /// <summary>
        /// Quest items are rejected. While there is no default weapon, the first weapon put here
        /// becomes the default weapon and is not stored in the backpack, whatever the amount. A
        /// negative slotIndex lets the backpack pick a slot.
        /// </summary>
        public bool PutToBackpack(GameItem gi, int amount, int slotIndex = -1) {
            if (!gi || amount <= 0 || Game.IsQuestItem(gi)) {
                return false;
            }

            if (!defaultWeapon && gi.type == GameItem.Type.Weapon) {
                defaultWeapon = (Weapon)gi;
                QHEvents.SendS2S_ItemEquipped(instanceID, defaultWeapon.instanceID);
                return true;
            }

            if (slotIndex >= 0) {
                if (!m_backpack.Put(gi, amount, slotIndex)) {
                    return false;
                }
            } else {
                if (!m_backpack.Put(gi, amount)) {
                    return false;
                }
                slotIndex = m_backpack.GetSlotIndex(gi.instanceID);
            }

            QHEvents.SendS2S_OnPutToBackpack(instanceID, QHEvents.PutToBackpackParams.Create(gi, amount));
            return true;
        }

        /// <summary>
        /// After the backpack swap, the equipped indices are remapped so equipped items follow
        /// their slots.
        /// </summary>
        public bool SwapBackpackSlots (int slot1, int slot2) {
            if (!m_backpack.SwapSlots(slot1, slot2)) {
                return false;
            }
            Equipment_OnSwapSlots(slot1, slot2);
            QHEvents.SendS2S_BackpackSlotsSwapped(instanceID, new QHEvents.SwapBackpackSlotsParams { 
                        slot1 = slot1, 
                        slot2 = slot2
                    });
            return true;
        }

        /// <summary>
        /// Only items of type "heal" or "explode" can be used. Every other item or type returns
        /// false.
        /// </summary>
        private bool UseItem(GameItem gi) {
            switch (gi.type) {

                case GameItem.Type.Item: {
                    switch(gi.asItem.itemType) {
                        
                    case "heal":
                        return Heal(gi);

                    case "explode":
                        return UseExplosion(gi);
                }
                break;
                }
            }
            return false;
        }

        /// <summary>
        /// The item stays in the backpack here. This only raises an event asking for it to be taken
        /// into the hand.
        /// </summary>
        private bool UseExplosion(GameItem gi) {
            if (!m_backpack.HasItem(gi.instanceID)) {
                return false;
            }
            QHEvents.SendA2M_TakeToHandFromBackpack(instanceID, gi.instanceID);
            return true;
        }

        /// <summary>
        /// Returns null when the slot does not exist or when its item is not a T.
        /// </summary>
        private T GetFromBackpack<T>(int slotIndex) where T : GameItem {
            IBackpackSlot slot = m_backpack.GetSlot(slotIndex);
            if(slot == null) {
                return null;
            }

            return slot.item as T;
        }

        public override GameItem.Type type {
            get { return GameItem.Type.Hero; }
        }

        /// <summary>
        /// Reads the price of the second level entry, at index 1, so at least two level rows must
        /// exist.
        /// </summary>
        public override IPrice price {
            get {
                return m_upgrades[0].upgrades[1].price;
            }
        }

        public override IUpgradeParameter[] parameters {
            get { return m_upgrades; }
        }

        /// <summary>
        /// The hero has exactly one parameter, so any ID other than UPGRADE_PARAMETER_NAME returns
        /// null.
        /// </summary>
        public override IUpgradeParameter GetParameter(string parameterID) {
            return (parameterID == UPGRADE_PARAMETER_NAME) ? m_upgrades[0] : null;
        }

        public override string upgradeParameterName {
            get { return UPGRADE_PARAMETER_NAME; }
        }

        public override int upgradeIndex {
            get { return GetUpgradeIndex(UPGRADE_PARAMETER_NAME); }
        }

        public Level heroParams {
            get {
                return GetHeroLevel(level);
            }
        }

        /// <summary>
        /// Converts a 1-based level into the 0-based upgrade index.
        /// </summary>
        public Level GetHeroLevel(int level) {
            return m_upgrades[0].GetUpgrade(level - 1);
        }

        /// <summary>
        /// m_upgrades and the default hat may be absent after loading. Init fills only what is null
        /// and keeps the loaded backpack, panel and skills.
        /// </summary>
        protected override void OnDeserialized() {
            Init();
        }

        /// <summary>
        /// Each step fills only a null field, so the same code serves new and loaded heroes. The
        /// level rows are built first because the default hat is read from the current level's row.
        /// The backpack has 24 slots and the quick panel has 4.
        /// </summary>
        private void Init() {
            if (m_upgrades == null) {
                UpgradeParameter p = new UpgradeParameter();
                Heroes.Params[] list = GameParamManager.GetHero(itemID);
                foreach (Heroes.Params i in list) {
                    p.AddUpgrade(i);
                }

                m_upgrades = new UpgradeParameter[1] {
                    p
                };
            }

            if (m_backpack == null) {
                m_backpack = new Backpack(24);
            }

            if (m_quickPanel == null) {
                m_quickPanel = new QuickPanel(4);
            }

            if (skills == null) {
                skills = new Dictionary<SkillType, Skill>();
            }

            if (quickSkills == null) {
                quickSkills = new SkillType[QUICK_SKILL_SLOT_COUNT];
            }

            if (!defaultHat) {
                defaultHat = GameItemManager.CreateGameItem<Hat>(heroParams.defaultHat);
            }
        }

        /// <summary>
        /// Rebinds every stored skill to its table entry. If a stored skill type is missing from
        /// skillsData.skills, the dictionary indexer throws. This call must also come before any
        /// lookup that creates a new skill.
        /// </summary>
        public void InitHero(SkillsData skillsData) {
            m_skillsData = skillsData;

            skills.ForEach((kv) => {
                        kv.Value.Init(kv.Key, skillsData.skills[kv.Key]);
                    });
        }

        /// <summary>
        /// Announces the default weapon as the one now in use.
        /// </summary>
        public void UnequipWeapon() {
            weaponSlotIndex = -1;
            QHEvents.SendS2S_ItemEquipped(instanceID, defaultWeapon.instanceID);
        }

        /// <summary>
        /// An empty slot unequips without sending an event. A slot holding anything other than a
        /// weapon is rejected.
        /// </summary>
        public bool EquipWeapon(int backpackSlot) {
            IBackpackSlot slot = m_backpack.GetSlot(backpackSlot);
            if(slot == null) {
                return false;
            }
            if(slot.empty) {
                weaponSlotIndex = -1;
                // if slot is empty , it is allowed to remove weapon (set default weapon)
                return true;
            }

            GameItem gi = slot.item;
            if(gi.type != GameItem.Type.Weapon) {
                return false;
            }

            weaponSlotIndex = backpackSlot;
            QHEvents.SendS2S_ItemEquipped(instanceID, gi.instanceID);
            return true;
        }

        public void UnequipHat() {
            hatSlotIndex = -1;
            QHEvents.SendS2S_ItemEquipped(instanceID, defaultHat.instanceID);
        }

        /// <summary>
        /// Same rules as EquipWeapon, applied to hats.
        /// </summary>
        public bool EquipHat(int backpackSlot) {
            IBackpackSlot slot = m_backpack.GetSlot(backpackSlot);
            if(slot == null) {
                return false;
            }
            if(slot.empty) {
                hatSlotIndex = -1;
                // if slot is empty , it is allowed to remove hat (set default hat)
                return true;
            }

            GameItem gi = slot.item;
            if(gi.type != GameItem.Type.Hat) {
                return false;
            }
            hatSlotIndex = backpackSlot;
            QHEvents.SendS2S_ItemEquipped(instanceID, gi.instanceID);
            return true;
        }

        /// <summary>
        /// Clears every backpack slot except the two equipped ones, then creates the item and
        /// equips it. A weapon takes the weapon index; any other type takes the hat index.
        /// </summary>
        public void EquipCoop(string itemID) {
            for (int i = 0; i < m_backpack.slotCount; i++) {
                if (i != weaponSlotIndex && i != hatSlotIndex) {
                    m_backpack.ClearSlot(i);
                }
            }

            GameItem gi = GameItemManager.CreateGameItem(itemID);
            if (!gi) {
                return;
            }

            m_backpack.Put(gi, 1);
            if (gi.type == GameItem.Type.Weapon) {
                weaponSlotIndex = m_backpack.GetSlotIndex(gi.instanceID);
            } else {
                hatSlotIndex = m_backpack.GetSlotIndex(gi.instanceID);
            }

            QHEvents.SendS2S_ItemEquipped(instanceID, gi.instanceID);
        }

        private void Equipment_OnSwapSlots (int slot1, int slot2) {
            weaponSlotIndex = UpdateSlotIndex_Swap(weaponSlotIndex, slot1, slot2);
            hatSlotIndex = UpdateSlotIndex_Swap(hatSlotIndex, slot1, slot2);
        }

        /// <summary>
        /// Example: an item equipped at slot 3 after a swap of slots 3 and 7 is now at 7. An index
        /// not involved in the swap, including -1, is returned unchanged.
        /// </summary>
        private int UpdateSlotIndex_Swap (int index, int slot1, int slot2) {
            if (index == slot1) {
                return slot2;
            }
            if (index == slot2) {
                return slot1;
            }
            return index;
        }

        /// <summary>
        /// Reverts to the default weapon or hat when the tracked slot no longer holds an item of
        /// the right type.
        /// </summary>
        private void CheckEquipment() {
            if (weaponSlotIndex != -1) {
                Weapon weapon = GetFromBackpack<Weapon>(weaponSlotIndex);
                if (!weapon) {
                    UnequipWeapon();
                }
            }

            if (hatSlotIndex != -1) {
                Hat hat = GetFromBackpack<Hat>(hatSlotIndex);
                if (!hat) {
                    UnequipHat();
                }
            }
        }

        /// <summary>
        /// Sets health directly, with no clamping and no check that the hero is alive.
        /// </summary>
        public void SetHealth(float _health) {
            health = _health;
        }

        /// <summary>
        /// A dead hero's health is not changed. Only the upper bound maxHealth is enforced, so
        /// damage can push health below 0.
        /// </summary>
        public void ChangeHealth(float _health, DamageType cause) {
            if (!alive) {
                return;
            }
            health += _health;
            // if healed
            if (health > maxHealth) {
                health = maxHealth;
            }
        }

        /// <summary>
        /// Always returns true and always sends the event, even when ChangeHealth ignored the
        /// change for a dead hero. A value of 0 or below is tagged as Curse.
        /// </summary>
        public bool Heal(float healValue) {
            ChangeHealth(healValue, (healValue > 0) ? DamageType.Heal : DamageType.Curse);
            QHEvents.SendS2S_Healed(instanceID, healValue);
            return true;
        }

        /// <summary>
        /// Consumes one unit from the backpack first. The healing itself is not applied here; it is
        /// sent as an event carrying the item's value. UseItem routes only "heal" items here.
        /// </summary>
        private bool Heal(GameItem gi) {
            if (!TakeFromBackpack(gi.instanceID, 1)) {
                return false;
            }

            int hp = 0;
            if (gi.asItem && gi.asItem.itemType == "heal") {
                hp = gi.asItem.itemValue;
            } else {
                return false;
            }

            QHEvents.SendS2S_ItemUsed(instanceID, gi.instanceID);
            QHEvents.SendA2A_Heal(instanceID, hp);
            return true;
        }

        /// <summary>
        /// A Health point also raises current health by the amount maxHealth grew, normally 5. This
        /// goes through ChangeHealth, so a dead hero gains no health.
        /// </summary>
        public bool UsePoint(PointType type) {
            if (unusedPoints <= 0) {
                return false;
            }

            switch (type) {
                case PointType.Health:
                    int oldHealth = maxHealth;
                    healthPoints = UsePoint(healthPoints);
                    if (maxHealth > oldHealth) {
                        ChangeHealth(maxHealth - oldHealth, DamageType.Unknown);
                    }
                    break;

                case PointType.Damage:
                    damagePoints = UsePoint(damagePoints);
                    break;

                case PointType.Armor:
                    armorPoints = UsePoint(armorPoints);
                    break;

                default:
                    return false;
            }

            return true;
        }

        public void AddHeroPoints(int points) {
            if (points <= 0) {
                return;
            }

            unusedPoints += points;
        }

        /// <summary>
        /// Spends one unused point and returns the stat's point count plus one.
        /// </summary>
        private int UsePoint(int points) {
            if (unusedPoints <= 0) {
                return points;
            }
            --unusedPoints;
            return ++points;
        }

        /// <summary>
        /// May create and store an unlearned entry at level 0 as a side effect when the table has
        /// the skill.
        /// </summary>
        public ISkill GetSkill(SkillType skill) {
            return GetSkillInt(skill);
        }

        /// <summary>
        /// Returns only the entries created so far, learned or not.
        /// </summary>
        public ISkill[] GetSkills() {
            return skills.Values.ToArray();
        }

        /// <summary>
        /// Starts the cooldown. Aura also gets an active window of the global aura duration.
        /// Speed's active window lasts the skill's own value, added to game time.
        /// </summary>
        public bool UseSkill(SkillType skillType) {
            if (!alive) {
                return false;
            }

            Skill skill = GetSkillInt(skillType);

            if (skill == null || !skill.hasSkill || skill.onCooldown) {
                return false;
            }

            skill.ResetCooldown();
            switch (skillType) {
                case SkillType.Aura:
                    skill.skillEndTime = GameTime.gameTime + GlobalParams.game.skillAuraDuration;
                    break;
                case SkillType.Speed:
                    skill.skillEndTime = GameTime.gameTime + skill.value;
                    break;
            }

            QHEvents.SendS2S_HeroSkillUsed(instanceID, skillType);
            return true;
        }

        public void ClearSkillCoodowns() {
            skills.Values.ForEach((s) => s.ClearCooldown());
        }

        /// <summary>
        /// Skills form a prerequisite chain, and the prerequisite must already be learned. Example:
        /// Freeze needs Aura. An unlearned skill's heroLevel comes from its first row, set by Init,
        /// so this also checks the level needed to learn it.
        /// </summary>
        public bool IsSkillAvailable(SkillType skillType) {
            SkillType requier;
            switch (skillType) {
                case SkillType.None: return false;
                case SkillType.RoundAttack: requier = SkillType.None; break;
                case SkillType.Aura: requier = SkillType.RoundAttack; break;
                case SkillType.PowerAttack: requier = SkillType.Aura; break;
                case SkillType.FireAttack: requier = SkillType.PowerAttack; break;
                case SkillType.Freeze: requier = SkillType.Aura; break;
                case SkillType.LightingAttack: requier = SkillType.Freeze; break;
                case SkillType.TornadoAttack: requier = SkillType.LightingAttack; break;
                case SkillType.Speed: requier = SkillType.LightingAttack; break;
                case SkillType.PoisonAttack: requier = SkillType.Speed; break;
                case SkillType.Invisible: requier = SkillType.PoisonAttack; break;
                default: return false;
            }
            if (requier != SkillType.None) {
                if (GetSkill(requier) == null || !GetSkill(requier).hasSkill) {
                    return false;
                }
            }

            Skill skill = GetSkillInt(skillType);
            return (skill != null && skill.heroLevel <= level);
        }

        /// <summary>
        /// The hero level must reach the next row's hero_level. On first learning, the skill goes
        /// into the first quick slot still set to None, if there is one.
        /// </summary>
        public bool UpgradeSkill (SkillType skillType) {
            Skill skill = GetSkillInt(skillType);
            if (skill == null) {
                return false;
            }

            SkillsData.Skill.SkillLevelParams nextLevelParams = skill.GetNextLevelParams();
            if (nextLevelParams == null || level < nextLevelParams.hero_level) {
                return false;
            }

            if (!skill.SetSkillLevel(skill.skillLevel + 1)) {
                return false;
            }

            if (skill.skillLevel == 1) {
                int emptySlot = Array.IndexOf(quickSkills, SkillType.None);
                if (emptySlot != -1) {
                    SetQuickSkill(skillType, emptySlot);
                }
            }
            return true;
        }

        /// <summary>
        /// An out-of-range index gives None instead of throwing.
        /// </summary>
        public SkillType GetQuickSkill (int index) {
            return (index < 0 || index >= quickSkills.Length) ? SkillType.None : quickSkills[index];
        }

        public int GetQuickSkillIndex (SkillType skillType) {
            return Array.IndexOf(quickSkills, skillType);
        }

        /// <summary>
        /// Clears the skill from every other slot first, so each skill sits in at most one slot.
        /// Example: moving a skill from slot 0 to slot 2 leaves slot 0 as None.
        /// </summary>
        public bool SetQuickSkill (SkillType skillType, int index) {
            if (index < 0 || index >= quickSkills.Length) {
                return false;
            }
            for (int i = 0; i < quickSkills.Length; ++i) {
                if (quickSkills[i] == skillType) {
                    quickSkills[i] = SkillType.None;
                }
            }
            quickSkills[index] = skillType;

            QHEvents.SendS2S_QuickPanelSkillSet(instanceID, new QHEvents.SetQuickPanelSkillParams {
                        skillType = skillType,
                        slot = index
                    });

            return true;
        }

        /// <summary>
        /// Creates and stores a level-0 entry the first time a type is asked for. Returns null only
        /// when the skill table has no such type.
        /// </summary>
        private Skill GetSkillInt(SkillType type) {
            Skill skill;
            if (!skills.TryGetValue(type, out skill)) {
                SkillsData.Skill skillData;
                if (!m_skillsData.skills.TryGetValue(type, out skillData)) {
                    return null;
                }
                skill = new Skill(type, skillData);
                skills.Add(type, skill);
            }
            return skill;
        }

        /// <summary>
        /// Not serialized. Init rebuilds it from the parameter rows.
        /// </summary>
        UpgradeParameter[] m_upgrades;
        /// <summary>
        /// Not serialized. It stays null until InitHero sets it.
        /// </summary>
        SkillsData m_skillsData;

        [DataMember]
        Backpack m_backpack;

        [DataMember]
        QuickPanel m_quickPanel;

        /// <summary>
        /// -1 means no weapon is equipped, so the default weapon is used.
        /// </summary>
        [DataMember]
        private int weaponSlotIndex { get; set; }

        [DataMember]
        private int hatSlotIndex { get; set; }

        [DataMember]
        public float health { get; private set; }

        [DataMember]
        public int levelExperience { get; private set; }

        /// <summary>
        /// Set on every level-up and stays set until DropNewLevelFlag clears it.
        /// </summary>
        [DataMember]
        public bool newLevel { get; private set; }

        [DataMember]
        public Weapon defaultWeapon { get; private set; }

        [DataMember]
        public Hat defaultHat { get; private set; }

        [DataMember]
        private int healthPoints { get; set; }

        [DataMember]
        private int damagePoints { get; set; }

        [DataMember]
        private int armorPoints { get; set; }

        [DataMember]
        public int unusedPoints { get; private set; }

        [DataMember]
        private Dictionary<SkillType, Hero.Skill> skills { get; set; }

        /// <summary>
        /// Holds QUICK_SKILL_SLOT_COUNT entries, where None marks an empty slot.
        /// </summary>
        [DataMember]
        private SkillType[] quickSkills { get; set; }
    }
}
