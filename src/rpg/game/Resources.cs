/*
 * Holds four integer amounts, one per Type member before Count, as an immutable value object.
 * Arithmetic operators always build new instances, so ZERO and any operand are never modified.
 * Callers typically subtract a cost from a stock and test the result through the implicit bool
 * conversion, or ask a cost whether a stock covers it with Enough. Equality compares all four
 * amounts, and null is handled without dereferencing.
 */
namespace rpg.game {
	public class Resources {
		/// <summary>
		/// Count and None are not stored amounts, so Get returns 0 for them.
		/// </summary>
		public enum Type { SC, HC, R1, R2, Count, None }
		public static readonly Resources ZERO = new Resources();

		private int m_sc;
		private int m_hc;
		private int m_r1;
		private int m_r2;

		public Resources() {
			Reset();
		}
		public Resources( int sc, int hc, int r1, int r2 ) {
			m_sc = sc;
			m_hc = hc;
			m_r1 = r1;
			m_r2 = r2;
		}

		public int sc { get { return m_sc; } }
		public int hc { get { return m_hc; } }
		public int r1 { get { return m_r1; } }
		public int r2 { get { return m_r2; } }

		/// <summary>
		/// False when any amount is negative, such as after subtracting a larger cost.
		/// </summary>
		public bool valid { get { return m_sc >= 0 && m_hc >= 0 && m_r1 >= 0 && m_r2 >= 0; } }

		public int Get( Type type ) {
			switch( type ) {
			case Type.SC:
				return m_sc;
			case Type.HC:
				return m_hc;
			case Type.R1:
				return m_r1;
			case Type.R2:
				return m_r2;
			}

			return 0;
		}

		/// <summary>
		/// True when r holds at least this amount in every field; cost (10,0,0,0) against stock
		/// (5,0,0,0) fails on the first field.
		/// </summary>
		public bool Enough( Resources r ) {
			if( r.m_hc < m_hc )
				return false;
			if( r.m_sc < m_sc )
				return false;
			if( r.m_r1 < m_r1 )
				return false;
			if( r.m_r2 < m_r2 )
				return false;

			return true;
		}

		public bool Insufficient( Resources r ) {
			return !Enough( r );
		}

		static public Resources operator +( Resources r1, Resources r2 ) {
			return new Resources( r1.m_sc + r2.m_sc, r1.m_hc + r2.m_hc, r1.m_r1 + r2.m_r1, r1.m_r2 + r2.m_r2 );
		}

		static public Resources operator -( Resources r1, Resources r2 ) {
			return new Resources( r1.m_sc - r2.m_sc, r1.m_hc - r2.m_hc, r1.m_r1 - r2.m_r1, r1.m_r2 - r2.m_r2 );
		}

		/// <summary>
		/// The object casts avoid recursing into this operator; two nulls are equal, one null is
		/// not.
		/// </summary>
		static public bool operator ==( Resources r1, Resources r2 ) {
			if( (object)r1 == null || (object)r2 == null ) {
				return (object)r1 == null && (object)r2 == null;
			}

			return r1.m_sc == r2.m_sc && r1.m_hc == r2.m_hc && r1.m_r1 == r2.m_r1 && r1.m_r2 == r2.m_r2;
		}

		static public bool operator !=( Resources r1, Resources r2 ) {
			if( (object)r1 == null || (object)r2 == null ) {
				return (object)r1 != null || (object)r2 != null;
			}

			return r1.m_sc != r2.m_sc || r1.m_hc != r2.m_hc || r1.m_r1 != r2.m_r1 || r1.m_r2 != r2.m_r2;
		}

		/// <summary>
		/// Null or any negative field converts to false, so (stock - cost) is false whenever the
		/// cost exceeds the stock in any field.
		/// </summary>
		static public implicit operator bool( Resources r ) {
			return r != null && r.valid;
		}

		public override bool Equals( object obj ) {
			if( obj == null ) {
				return false;
			}

			var t = obj as Resources;
			if( t == null ) {
				return false;
			}

			return this == t;
		}

		/// <summary>
		/// Equal values give equal hashes, though (1,0,0,0) and (0,1,0,0) also share one.
		/// </summary>
		public override int GetHashCode() {
			return m_sc + m_hc + m_r1 + m_r2;
		}

		private void Reset() {
			m_sc = 0;
			m_hc = 0;
			m_r1 = 0;
			m_r2 = 0;
		}
	}
}
