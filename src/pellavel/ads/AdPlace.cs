/*
 * Holds a name and id, set by the constructor and read-only afterward.
 */
using System;

namespace pellavel.ads
{
	public class AdPlace
	{
		private String m_name = null;
		private String m_id = null;

		public AdPlace(String _name, String _id)
		{
			m_name = _name;
			m_id = _id;
		}

		public String name
		{
			get { return m_name; }
		}

		public String id
		{
			get { return m_id; }
		}

		/// <summary>
		/// Allows use in conditions; null converts to false.
		/// </summary>
		public static implicit operator Boolean(AdPlace o)
		{
			return (o != null);
		}
	}
}
