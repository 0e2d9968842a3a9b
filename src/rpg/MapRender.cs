using UnityEngine;

namespace rpg
{
	/// <summary>
	/// Renders a level from straight above into the map texture: an orthographic camera framing
	/// the bounds renders once into a render texture, which is read back into the texture.
	/// </summary>
	public static class MapRender
	{
		public static void Render(Texture2D texture, Bounds bounds)
		{
			var go = new GameObject("@MapRender");
			var camera = go.AddComponent<Camera>();
			camera.enabled = false;
			camera.orthographic = true;
			camera.orthographicSize = Mathf.Max(bounds.extents.x, bounds.extents.z);
			go.transform.position = bounds.center + Vector3.up * (bounds.extents.y + 1);
			go.transform.rotation = Quaternion.Euler(90, 0, 0);
			var target = new RenderTexture(texture.width, texture.height, 24);
			camera.targetTexture = target;
			camera.Render();
			var active = RenderTexture.active;
			RenderTexture.active = target;
			texture.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
			texture.Apply();
			RenderTexture.active = active;
			camera.targetTexture = null;
			Object.Destroy(target);
			Object.Destroy(go);
		}
	}
}
