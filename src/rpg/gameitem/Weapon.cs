/*
 * Defines a weapon item with one upgrade track named weaponUpgrade, whose levels are built from
 * the weapon's parameter rows. The track is rebuilt in the constructor and after deserialization.
 * Each level becomes an Upgrade holding the row and a Price made from its resource columns. Level
 * stats such as damage, pushback and required hero level are read from the level at the current
 * upgrade index.
 */
using System;
using pellavel.store;
using pellavel.store.helpers;
using xlsdata;

namespace rpg.gameitem
{
    public class Weapon : UpgradableGameItem
    {
        /// <summary>
        /// A single-element array holding the one upgrade track; every accessor reads element 0.
        /// </summary>
        private UpgradeParameter[] m_upgrades;

        public const string UPGRADE_PARAMETER_NAME = "weaponUpgrade";

        public Weapon(string itemID, string instanceID) : base(itemID, instanceID)
        {
            Init();
        }
        private Weapon() { }

        public override GameItem.Type type { get { return GameItem.Type.Weapon; } }
        /// <summary>
        /// The item's price is the price of the first upgrade level.
        /// </summary>
        public override IPrice price { get { return m_upgrades[0].upgrades[0].price; } }

        public override IUpgradeParameter[] parameters { get { return m_upgrades; } }
        /// <summary>
        /// Only weaponUpgrade is recognised; any other parameter id returns null.
        /// </summary>
        public override IUpgradeParameter GetParameter(string parameterID)
        {
            return parameterID == UPGRADE_PARAMETER_NAME ? m_upgrades[0] : null;
        }

        public override string upgradeParameterName { get { return UPGRADE_PARAMETER_NAME; } }
        public override int upgradeIndex { get { return GetUpgradeIndex(UPGRADE_PARAMETER_NAME); } }

        /// <summary>
        /// The upgrade index is zero-based, so index 0 shows as weapon level 1.
        /// </summary>
        public int weaponLevel { get { return upgradeIndex + 1; } }
        public Upgrade weaponParams { get { return GetUpgrade(upgradeIndex); } }
        public int damage { get { return weaponParams.damage; } }
        public float pushBack { get { return weaponParams.pushBack; } }
        public override int minHeroLevel { get { return weaponParams.heroLevel; } }

        public Upgrade GetUpgrade(int index)
        {
            return m_upgrades[0].GetUpgrade(index);
        }

        protected override void OnDeserialized()
        {
            Init();
        }

        /// <summary>
        /// Builds the track from GameParamManager.GetWeapon, whose rows are already in upgrade
        /// order without gaps, so each row is accepted in turn.
        /// </summary>
        private void Init()
        {
            UpgradeParameter p = new UpgradeParameter();

            Weapons.Params[] list = GameParamManager.GetWeapon(itemID);
            foreach (Weapons.Params param in list)
            {
                p.AddUpgrade(param);
            }

            m_upgrades = new UpgradeParameter[] {
                p
            };
        }

        public class Upgrade : pellavel.store.helpers.Upgrade
        {
            private Weapons.Params m_params;

            /// <summary>
            /// Adds one price entry per resource column. Only positive amounts are recorded, so a
            /// row with sc 100 and every other column 0 costs just 100 item_sc.
            /// </summary>
            public Upgrade(Weapons.Params param)
            {
                m_params = param;
                m_price = new Price();
                AddPrice(m_params.sc, "item_sc");
                AddPrice(m_params.wood, "item_wood");
                AddPrice(m_params.stone, "item_stone");
                AddPrice(m_params.metal, "item_metal");
                AddPrice(m_params.silver, "item_silver");
                AddPrice(m_params.gold, "item_gold");
                AddPrice(m_params.hc, "item_hc");
                AddPrice(m_params.crystal_blue, "item_crystal_blue");
                AddPrice(m_params.crystal_green, "item_crystal_green");
                AddPrice(m_params.crystal_yellow, "item_crystal_yellow");
                AddPrice(m_params.crystal_red, "item_crystal_red");
                AddPrice(m_params.crystal_red_purple, "item_crystal_red_purple");
            }

            public int damage { get { return m_params.damage; } }
            public float pushBack { get { return m_params.push_back; } }
            public int heroLevel { get { return m_params.hero_level; } }

            private void AddPrice(int amount, string itemID)
            {
                if (amount > 0)
                {
                    (m_price as Price).AddPrice(itemID, amount);
                }
            }
        }
        private class UpgradeParameter : UpgradeParameter<Upgrade>
        {
            public UpgradeParameter() : base(UPGRADE_PARAMETER_NAME) { }

            /// <summary>
            /// Accepts a row only when its one-based upgrade equals the next free slot. Rows 1, 2,
            /// 3 are appended in turn, while a repeated or skipped number is ignored along with
            /// anything after the gap.
            /// </summary>
            public void AddUpgrade(Weapons.Params p)
            {
                int index = p.upgrade - 1;
                if (p != null && index == m_upgrades.Count)
                {
                    m_upgrades.Add(new Upgrade(p));
                }
            }
        }
    }
}
