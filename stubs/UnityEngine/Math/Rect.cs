// Stand-in for the engine's Rect: a 2D rectangle from its minimum corner and size.
namespace UnityEngine
{
	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public Vector2 size { get { return new Vector2(width, height); } }
		public Vector2 min { get { return new Vector2(x, y); } }

		/// <summary>Minimum edges inclusive, maximum edges exclusive.</summary>
		public bool Contains(Vector2 p) { return p.x >= x && p.x < x + width && p.y >= y && p.y < y + height; }
	}
}
