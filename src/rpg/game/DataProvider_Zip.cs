/*
 * Reads and writes string entries in an in-memory zip archive through Ionic.Zip. Entry names are
 * built from a subpath prefix plus an optional path modifier, as in the dictionary provider.
 * Subproviders share one wrapper object, so when Save() swaps in a reloaded archive, every
 * provider made from the same root sees it. Only strings are supported; other types throw
 * NotSupportedException. Save() returns the archive bytes and leaves the wrapper holding a copy
 * read back from them.
 */
namespace rpg.game
{
	using System;
	using System.IO;
	using Ionic.Zip;
	using pellavel;
	using pellavel.utils;

	//============================================================================
	public class DataProvider_Zip : IDataProviderExt
	{
		/// <summary>
		/// Holding the ZipFile in a shared object lets Save() replace the archive for all
		/// subproviders at once. The password is kept as bytes so it can be set again on the
		/// reloaded archive.
		/// </summary>
		private class ZipFileWrapper
		{
			public Ionic.Zip.ZipFile zip;
			public byte[] passwordBytes;
		}

		private ZipFileWrapper m_zip;
		private Func<string, string> m_pathModifier;
		private string m_subpath = string.Empty;

		private DataProvider_Zip(ZipFileWrapper zip, string subpath, Func<string, string> pathModifier = null)
		{
			m_zip = zip;
			m_subpath = subpath;
			m_pathModifier = pathModifier;
		}

		//========================================================
		public DataProvider_Zip(byte[] data, string password)
		{
			// Null data starts an empty archive. If reading fails, the exception is logged and an
			// empty archive is used instead, so the constructor does not throw on bad input.
			try
			{
			if (data == null) {
				m_zip = new ZipFileWrapper { zip = new ZipFile() };
			} else {
				m_zip = new ZipFileWrapper { zip = ZipFile.Read(new MemoryStream(data)) };
			}
			} catch( Exception ex)
			{
				LOG.Exception("DataProvider_Zip", ex);
				m_zip = new ZipFileWrapper { zip = new ZipFile() };
			}
			
			// A null or empty password leaves the archive without one and leaves passwordBytes
			// null, so Save() does not reapply it.
			if (!string.IsNullOrEmpty(password)) {
				m_zip.passwordBytes = pellavel.utils.String.AsciiStringToBytes(password);
				m_zip.zip.Password = password;
			}
		}

		//========================================================
		public byte[] Save()
		{
			// The archive is written to memory and then read back into a new ZipFile. The password
			// is set again on that new object, because a freshly read ZipFile does not carry the
			// password set on the old one.
			using (MemoryStream ms = new MemoryStream()) {
				m_zip.zip.Save(ms);
				var data = ms.ToArray();
				m_zip.zip = ZipFile.Read(new MemoryStream(data));
				if (m_zip.passwordBytes != null) {
					m_zip.zip.Password = pellavel.utils.String.AsciiBytesToString(m_zip.passwordBytes);
				}
				return data;
			}
		}

		//========================================================		
		private string GetPath(string sub)
		{
			if (m_pathModifier != null)
				sub = m_pathModifier(sub);
			// Unlike the dictionary provider, the path is not slash-normalised; Path.Combine uses
			// the platform's separator.
			return System.IO.Path.Combine(m_subpath, sub);
		}
		private ZipEntry Get(string id)
		{
			return m_zip.zip[GetPath(id)];
		}

		//========================================================
		public bool Exist(string id)
		{
			var f = Get(id);
			// Directory entries count as absent, so only file entries exist.
			return f != null && !f.IsDirectory;
		}
		public T Load<T>(string id)
		{
			if (typeof(T) == typeof(string))
				return (T)(object)LoadString(id);
			throw new NotSupportedException();
		}
		private string LoadString(string id)
		{
			var f = Get(id);
			if (f == null)
				return null;
			// The stream's capacity comes from the entry's uncompressed size cast to int. The
			// stream is rewound after extraction so the reader starts at the first byte. A missing
			// entry returns null.
			using (var ms = new MemoryStream((int)f.UncompressedSize)) {
				f.Extract(ms);
				ms.Position = 0;
				using (var sr = new StreamReader(ms)) {
					return sr.ReadToEnd();
				}
			}
		}

		//========================================================
		public void Save<T>(string id, T data)
		{
			if (typeof(T) == typeof(string))
				SaveString(id, (string)(object)data);
			else
				throw new NotSupportedException();
		}
		private void SaveString(string id, string data)
		{
			// UpdateEntry adds the entry or replaces an existing one under the same name, so
			// saving twice to one id keeps a single entry.
			m_zip.zip.UpdateEntry(GetPath(id), data);
		}
		
		//========================================================
		public void Delete(string id)
		{
			// The existence check skips missing ids and directory entries, so nothing is removed
			// for them.
			if (Exist(id))
				m_zip.zip.RemoveEntry(GetPath(id));
		}

		//========================================================
		public IDataProviderExt GetSubprovider(string path, Func<string, string> pathModifier = null)
		{
			// The child shares m_zip rather than a copy. It inherits the modifier when none is
			// given, and its subpath already has this provider's modifier applied.
			return new DataProvider_Zip(m_zip, GetPath(path), pathModifier ?? m_pathModifier);
		}
	}
}
