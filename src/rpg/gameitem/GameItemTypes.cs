/*
 * Defines item kinds that read their stats from spreadsheet parameter rows. Enemies and health
 * pickups look up one row by item ID, while hats build an upgrade table whose levels carry armor,
 * hero level and a resource price. The parameter fields carry no DataMember. Each class fetches
 * them again in its constructor and in OnDeserialized, so only the item ID and, for instance
 * items, the instance ID need to be stored. GameItemInstance marks items that have their own
 * instance ID and always report needing a save.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using UnityEngine;

using pellavel;

using pellavel.store;
using pellavel.store.helpers;

using xlsdata;

#pragma warning disable 659

namespace rpg.gameitem
{
	#region class Enemy : GameItem

	[DataContract]
	public class Enemy : GameItem
	{
		/// <summary>
		/// Not serialized; Init refills it from the item ID.
		/// </summary>
		private Enemies.Params m_params;

        public Enemy (string itemID) : base(itemID)
		{
			Init ();
		}

		/// <summary>
		/// Leaves m_params unset; the OnDeserialized override fills it.
		/// </summary>
		private Enemy ()
		{ }

        protected override void OnDeserialized()
        {
           Init(); 
        }

        private void Init()
        {
			m_params = GameParamManager.GetEnemy (itemID);
        }

		/// <summary>
		/// Shared by all enemies and 0 until set, so maxHealth and damage read 0 before assignment.
		/// Example: health 100 with multiplier 1.5 gives 150.
		/// </summary>
		public static float healthMultilier {private get; set;}
		public static float damageMultilier {private get; set;}
		
		public override Type type {
			get {
				return Type.Enemy;
			}
		}

		public float radius {
			get {
				return (float)m_params.radius;
			}
		}

		public bool fearsLight {
			get {
				// Any nonzero column value means the enemy fears light.
				return 0 != m_params.fearLight;
			}
		}


		public float maxHealth {
			get {
				return (float)m_params.health * healthMultilier;
			}
		}

		public float speed {
			get {
				return (float)m_params.speed;
			}
		}

		public float damage {
			get {
				return (float)m_params.damage * damageMultilier;
			}
		}

		public float pushBack {
			get {
				return (float)m_params.push_back;
			}
		}

		public float maxAttackDistance {
			get {
				return (float)m_params.max_attack_distance;
			}
		}

		public float attackInterval {
			get {
				return (float)m_params.attack_interval;
			}
		}

		public int experience {
			get {
				return (int)m_params.experience;
			}
		}

		public string drop {
			get {
				return m_params.drop;
			}
		}

	}
	
	#endregion

	#region abstract class GameItemInstance : GameItem, IGoodInstance
	
	public abstract class GameItemInstance : GameItem, IGoodInstance
	{
		protected GameItemInstance ()
		{}
		
		protected GameItemInstance (string itemID, string instanceID)
			: base(itemID)
		{
			iid = instanceID;
		}

		/// <summary>
		/// The only per-instance state stored; the item ID comes from the base class.
		/// </summary>
		[DataMember]
		private string iid;
		
		public override bool instance {
			get {				
				return true;
			}
		}

		public override string instanceID {
			get {
				return iid;
			}
		}

		public override bool needSave {
			get {
				return true;
			}
		}
	}
	
	#endregion

	#region class HP : GameItem

	[DataContract]
	public class HP : GameItem
	{
		/// <summary>
		/// Not serialized; Init reloads it after deserialization.
		/// </summary>
		private xlsdata.HP.Params m_hp;
		
		public HP (string itemID) : base(itemID)
		{			
			Init ();
		}
		
		private HP ()
		{ }
		
		protected override void OnDeserialized()
        {
           Init(); 
        }
		
		private void Init()
		{
			m_hp = GameParamManager.GetHP (itemID);
		}
		
		public override Type type {
			get {
				return Type.HP;
			}
		}
		
		public float health {
			get {
				return m_hp.health;
			}
		}	
		
		public float radius {
			get {
				return m_hp.radius;
			}
		}
		
		public string drop {
			get {
				return m_hp.drop;
			}
		}
	}

	#endregion

	#region class Hat : UpgradableGameItem

	public class Hat : UpgradableGameItem
	{
		/// <summary>
		/// Always a single-element array, holding the hat's one upgrade track.
		/// </summary>
		private UpgradeParameter[] m_upgrades;

		public Hat (string itemID, string instanceID) : base (itemID, instanceID)
		{
			Init ();
		}

		private Hat ()
		{ }

		protected override void OnDeserialized()
        {
           Init(); 
        }

		private void Init()
        {
            // Rows are kept only while their upgrade numbers run 1, 2, 3 in order. Example: rows
            // 1,2,2,3 give levels 1, 2 and 3, with the second 2 dropped; rows 1,3 keep only level
            // 1.
            UpgradeParameter param = new UpgradeParameter();
            var hatParams = GameParamManager.GetHat(itemID);
            foreach( var p in hatParams ) {
                param.AddUpgrade(p);
            }
			
	        m_upgrades = new UpgradeParameter [1] {param};
		}
		
		
		public class Upgrade : pellavel.store.helpers.Upgrade
		{
			private xlsdata.Hats.Params m_params;

			public Upgrade(xlsdata.Hats.Params param)
			{
				this.m_params = param;
				m_params = param;
				m_price = new Price();
				// Only positive amounts create a price entry, so zero columns add no cost.
				AddPrice(m_params.sc, "item_sc");
				AddPrice(m_params.wood, "item_wood");
				AddPrice(m_params.stone, "item_stone");
				AddPrice(m_params.leather, "item_leather");
				AddPrice(m_params.skin, "item_skin");
				AddPrice(m_params.cloth, "item_cloth");
				AddPrice(m_params.silver, "item_silver");
				AddPrice(m_params.gold, "item_gold");
				AddPrice(m_params.hc, "item_hc");
				AddPrice(m_params.crystal_blue, "item_crystal_blue");
				AddPrice(m_params.crystal_green, "item_crystal_green");
				AddPrice(m_params.crystal_yellow, "item_crystal_yellow");
				AddPrice(m_params.crystal_red, "item_crystal_red");
				AddPrice(m_params.crystal_red_purple, "item_crystal_red_purple");
			}

			private void AddPrice(int amount, string itemID)
			{
				if (amount > 0) {
					(m_price as Price).AddPrice(itemID, amount);
				}
			}
			
			public int armor{
				get{
					return m_params.armor;
				}
			}
			public int heroLevel{
				get{
					return m_params.hero_level;
				}
			}
		}

		private class UpgradeParameter : UpgradeParameter<Upgrade>
		{
			public UpgradeParameter ()
				: base (UPGRADE_PARAMETER_NAME)
			{	}

            public void AddUpgrade(xlsdata.Hats.Params p)
            {
                if (p == null) {
                    return;
                }
                int upgradeIndex = p.upgrade - 1;
                // This m_upgrades is the list inherited from UpgradeParameter<Upgrade>, not Hat's
                // array. A row is added only when its level is exactly the next one.
                if (upgradeIndex == m_upgrades.Count) {
                    m_upgrades.Add(new Upgrade(p));
                }
            }
		}


		#region Upgrade-Downgrade

		public override Type type
		{
			get
			{
				return Type.Hat;
			}
		}

		public override IPrice price 
		{ 
			get {
				// The purchase price is the first upgrade level's price.
				return m_upgrades[0].upgrades[0].price;
			}
		}

		public override IUpgradeParameter[] parameters 
		{
			get { 
				return m_upgrades;
			}
		}

        public override IUpgradeParameter GetParameter(string parameterID)
        {
            // Only the name "hatUpgrade" resolves; any other ID gives null.
            return parameterID == UPGRADE_PARAMETER_NAME ? m_upgrades[0] : null;
        }

        public const string UPGRADE_PARAMETER_NAME = "hatUpgrade";

		public override string upgradeParameterName
		{
			get
			{
				return UPGRADE_PARAMETER_NAME;
			}
		}
		public override int upgradeIndex
		{
			get
			{
				return GetUpgradeIndex(UPGRADE_PARAMETER_NAME);
			}
		}		

		public Upgrade hatParams
		{
			get
			{
				// Looks up the level at the current upgrade index. Both armor and minHeroLevel
				// read this level.
				return GetUpgrade (upgradeIndex);
			}
		}

		public int armor
		{
			get
			{
				return hatParams.armor;
			}
		}

		public override int minHeroLevel
		{
			get
			{
				return hatParams.heroLevel;
			}
		}
		
		public Upgrade GetUpgrade (int index)
		{
			return m_upgrades[0].GetUpgrade (index);
		}
		#endregion	//	Upgrade-Downgrade

	}

	#endregion
}
