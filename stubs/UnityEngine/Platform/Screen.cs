// Stand-in for the engine's Screen, Resolution and QualitySettings: values only, nothing is drawn.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class Screen
	{
		static readonly Resolution[] m_resolutions = { new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 } };
		static int m_width = 1920, m_height = 1080;
		static bool m_fullScreen;

		public static int width { get { return m_width; } }
		public static int height { get { return m_height; } }
		public static bool fullScreen { get { return m_fullScreen; } set { m_fullScreen = value; } }
		/// <summary>A copy each time, as the engine returns.</summary>
		public static Resolution[] resolutions { get { return (Resolution[])m_resolutions.Clone(); } }

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			m_width = width;
			m_height = height;
			m_fullScreen = fullscreen;
		}
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; }
		public static int antiAliasing { get; set; }
	}
}
