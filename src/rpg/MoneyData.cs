/*
 * Stores one integer for every value of the Type enum and provides arithmetic, comparisons and
 * affordability checks over these sets. Each constructor goes through Reset, so every enum key is
 * present before any read, and Set raises negative amounts to zero. Results of +, - and * come
 * back as new Money objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace rpg
{
	public class MoneyData
	{
        /// <summary>
        /// Count and None are enum values too, so Reset gives them dictionary entries and the
        /// arithmetic loops include them.
        /// </summary>
        public enum Type
        {
            Coins,
            HC,
            Wood,
            Stone,
            Count,
            None = 5

        }

		/// <summary>
		/// Shared all-zero instance.
		/// </summary>
		public readonly static MoneyData ZERO = new MoneyData ();

		protected Dictionary<Type, int> m_money = new Dictionary<Type, int>(4);

		private MoneyData(Dictionary<Type, int> m)
		{
			m_money = new Dictionary<Type, int> (m);
		}

		public MoneyData ()
		{
			Reset ();
		}

        public MoneyData(Type type, int amount)
        {
            Reset();
            Set(type, amount);
        }

        public MoneyData(int coins, int wood, int stone)
        {
            Reset();
            Set(Type.Coins, coins);
            Set(Type.Wood, wood);
            Set(Type.Stone, stone);
        }

		public int coins
		{
			get { return m_money[Type.Coins]; }
		}

		public int hc
        {
			get { return m_money[Type.HC]; }
        }

		public int wood
		{
			get { return m_money[Type.Wood]; }
		}

		public int stone
		{
			get { return m_money[Type.Stone]; }
		}

		public int Get(Type type)
		{
			int ret;
            return m_money.TryGetValue(type, out ret) ? ret : 0;
		}

		/// <summary>
		/// True when this set holds at least as much of every type as m; for example 10 coins
		/// against a cost of 12 coins is false.
		/// </summary>
		public bool Enough(MoneyData m)
		{
			foreach (var i in m.m_money)
			{
				if (i.Value > m_money[i.Key])
				{
					return false;
				}
			}
			return true;
		}

		public bool Insufficient(MoneyData m)
		{
			return !Enough (m);
		}

		public static Money operator +(MoneyData m1, MoneyData m2)
		{
			var ret = new Money();
            foreach (Type t in System.Enum.GetValues(typeof(Type)))
			{
				ret.Set(t, m1.m_money[t] + m2.m_money[t]);
			}
			return ret;
		}

		public static Money operator -(MoneyData m1, MoneyData m2)
		{
			var ret = new Money();
            foreach (Type t in System.Enum.GetValues(typeof(Type)))
			{
				// Set raises negative differences to zero, so 5 coins minus 8 coins gives 0 coins,
				// not -3.
				ret.Set(t, m1.m_money[t] - m2.m_money[t]);
			}
			return ret;
		}

		/// <summary>
		/// Scales every entry; with a negative factor Set turns every nonzero result into 0.
		/// </summary>
		public static Money operator *(MoneyData md, int v)
		{
			var m = new Money();
			foreach(var t in md.m_money)
			{
				m.Set(t.Key, t.Value * v);
			}
			return m;
		}

		public static bool operator == (MoneyData m1, MoneyData m2)
		{
			// Two null references are equal and a null is never equal to an instance.
			if(ReferenceEquals(m1, null) || ReferenceEquals(m2, null))
			{
				return ReferenceEquals(m1, null) && ReferenceEquals (m2, null);
			}
			// Every instance has the same keys from Reset, so a lookup for each m1 key also exists
			// in m2.
			foreach (var i in m1.m_money)
			{
				if (i.Value != m2.m_money [i.Key])
				{
					return false;
				}
			}
			return true;
		}

		public static bool operator != (MoneyData m1, MoneyData m2)
		{
            if (ReferenceEquals(m1, null) || ReferenceEquals(m2, null))
			{
				return !ReferenceEquals(m1, null) || !ReferenceEquals (m2, null);
			}
			foreach (var i in m1.m_money)
			{
				if (i.Value != m2.m_money [i.Key])
				{
					return true;
				}
			}
			return false;
		}

		public static implicit operator bool(MoneyData m)
		{
            // Uses the overloaded != above, so this is a null test.
            return m != null;
		}

		public override bool Equals (object obj)
		{
			if (obj == null)
			{
				return false;
			}

			var money = obj as MoneyData;

			if (money == null)
			{
				return false;
			}

			return this == money;
		}

		public override int GetHashCode ()
		{
			// The hash is the sum of all amounts, so equal sets get equal hashes; different sets
			// with the same total collide.
			int hashcode = 0;
			foreach (var i in m_money)
			{
				hashcode += i.Value;
			}
			return hashcode;
		}

        private void Reset()
        {
            m_money.Clear();
            // Gives every enum value, including Count and None, a zero entry so later indexer
            // reads cannot miss.
            foreach (Type t in System.Enum.GetValues(typeof(Type)))
            {
				m_money.Add(t, 0);
			}
        }

		protected void Set(Type t, int amount)
        {
            // Negative amounts are stored as 0.
            if (amount < 0)
            {
                amount = 0;
            }
			m_money[t] = amount;
        }
	}
}
