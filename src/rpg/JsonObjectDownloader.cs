/*
 * Starts a WWW request when constructed. The caller polls done or Update until it completes, then
 * GetObject deserializes the response text into T. GetObject returns default(T) while the request
 * is pending or after an error.
 */
using UnityEngine;

namespace rpg
{
	public class JsonObjectDownloader<T> : System.IDisposable 
	{
		WWW m_www;

		public JsonObjectDownloader(string url)
		{
			m_www = new WWW (url);
		}

		public bool done
		{
			get { return m_www.isDone; }
		}


		#region IDisposable implementation

		public void Dispose ()
		{
			if (m_www != null) 
			{
				m_www.Dispose ();
				m_www = null;
			}
		}

		#endregion

		public T GetObject()
		{
			if (done && string.IsNullOrEmpty (m_www.error))
				return Serializer.Deserialize<T> (m_www.text);

			return default(T);
		}

		public bool Update()
		{
			return m_www.isDone;
		}
	}
}
