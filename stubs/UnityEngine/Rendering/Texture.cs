// Stand-in for the engine's textures, sprites and fonts: size, format and raw pixel bytes kept in memory.
namespace UnityEngine
{
	public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

	public class Texture : Object
	{
		internal int m_width, m_height;

		public int width { get { return m_width; } }
		public int height { get { return m_height; } }
		public TextureWrapMode wrapMode { get; set; }
	}

	/// <summary>Four bytes a pixel in both formats.</summary>
	public sealed class Texture2D : Texture
	{
		byte[] m_data = new byte[0];

		internal Texture2D() { }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			m_width = width;
			m_height = height;
			format = textureFormat;
			m_data = new byte[width * height * 4];
		}

		public TextureFormat format { get; private set; }

		/// <summary>A copy, as the engine returns.</summary>
		public byte[] GetRawTextureData() { return (byte[])m_data.Clone(); }

		public void LoadRawTextureData(byte[] data) { m_data = (byte[])data.Clone(); }

		/// <summary>Copies from the active render texture, which nothing draws into, so the pixels read are cleared (zero).</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = destY; y < destY + (int)source.height && y < m_height; y++)
				for (int x = destX; x < destX + (int)source.width && x < m_width; x++)
					System.Array.Clear(m_data, (y * m_width + x) * 4, 4);
		}

		/// <summary>Uploads to the graphics card: nothing to do here.</summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { m_width = width; m_height = height; }

		public static RenderTexture active { get; set; }
	}

	public sealed class Sprite : Object
	{
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { name = texture.name }; }
	}

	public sealed class Font : Object { }
}
