/*
 * Holds a name, id and currency string, all set by the constructor and read-only afterward.
 */
using System;

namespace pellavel.ads
{
	public class VideoZone
	{
		private String m_name = null;
		private String m_id = null;
		private String m_currency = null;

		public VideoZone(String _name, String _id, String _currency)
		{
			m_name = _name;
			m_id = _id;
			m_currency = _currency;
		}

		public String name
		{
			get { return m_name; }
		}

		public String id
		{
			get { return m_id; }
		}

		public String currency
		{
			get { return m_currency; }
		}

		/// <summary>
		/// Allows use in conditions; null gives false, any instance true.
		/// </summary>
		public static implicit operator Boolean(VideoZone o)
		{
			return(o != null);
		}
	}
}
