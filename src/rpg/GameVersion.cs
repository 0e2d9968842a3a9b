using System;
using System.Runtime.Serialization;

namespace rpg
{
	/// <summary>
	/// A dotted version such as "0.9.11", ordered part by part as numbers (a missing part counts as
	/// 0). Null is lower than any version. Saved as its text.
	/// </summary>
	[DataContract]
	public class GameVersion
	{
		[DataMember] private string v;
		private int[] m_parts;

		private GameVersion() {}

		public GameVersion(string version)
		{
			v = version;
		}

		/// <summary>
		/// Clients meet only with the same networkVersion: the numeric parts, e.g. "0.9.11".
		/// </summary>
		public string networkVersion { get { return string.Join(".", parts); } }

		private int[] parts
		{
			get {
				if (m_parts == null) {
					// Each part is read up to its first non-digit: "1.2b" gives 1.2.
					var texts = (v ?? string.Empty).Split('.');
					m_parts = new int[texts.Length];
					for (int i = 0; i < texts.Length; ++i)
						foreach (var c in texts[i]) {
							if (c < '0' || c > '9') break;
							m_parts[i] = m_parts[i] * 10 + (c - '0');
						}
				}
				return m_parts;
			}
		}

		private static int Compare(GameVersion a, GameVersion b)
		{
			if (ReferenceEquals(a, b)) return 0;
			if (ReferenceEquals(a, null)) return -1;
			if (ReferenceEquals(b, null)) return 1;
			int[] pa = a.parts, pb = b.parts;
			for (int i = 0; i < Math.Max(pa.Length, pb.Length); ++i) {
				int d = (i < pa.Length ? pa[i] : 0) - (i < pb.Length ? pb[i] : 0);
				if (d != 0) return d;
			}
			return 0;
		}

		public static bool operator ==(GameVersion a, GameVersion b) { return Compare(a, b) == 0; }
		public static bool operator !=(GameVersion a, GameVersion b) { return Compare(a, b) != 0; }
		public static bool operator <(GameVersion a, GameVersion b) { return Compare(a, b) < 0; }
		public static bool operator <=(GameVersion a, GameVersion b) { return Compare(a, b) <= 0; }
		public static bool operator >(GameVersion a, GameVersion b) { return Compare(a, b) > 0; }
		public static bool operator >=(GameVersion a, GameVersion b) { return Compare(a, b) >= 0; }
	}
}
