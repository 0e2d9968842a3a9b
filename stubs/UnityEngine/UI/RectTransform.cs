// Stand-in for the engine's RectTransform, RectTransformUtility, Canvas and CanvasGroup: UI rectangles as values, nothing drawn.
namespace UnityEngine
{
	/// <summary>A Transform with a size and a pivot; rect is the size placed around the pivot, in local space.</summary>
	public sealed class RectTransform : Transform
	{
		[SerializeField] Vector2 _SizeDelta = new Vector2(100f, 100f);
		[SerializeField] Vector2 _Pivot = new Vector2(0.5f, 0.5f);

		public Vector2 sizeDelta { get { return _SizeDelta; } set { _SizeDelta = value; } }
		public Rect rect { get { return new Rect(-_Pivot.x * _SizeDelta.x, -_Pivot.y * _SizeDelta.y, _SizeDelta.x, _SizeDelta.y); } }

		/// <summary>The position relative to the parent's anchor point, taken here as the parent's pivot.</summary>
		public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }

		/// <summary>World corners of rect: bottom-left, top-left, top-right, bottom-right.</summary>
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			var r = rect;
			var m = localToWorldMatrix;
			fourCornersArray[0] = m.MultiplyPoint3x4(new Vector3(r.x, r.y, 0f));
			fourCornersArray[1] = m.MultiplyPoint3x4(new Vector3(r.x, r.y + r.height, 0f));
			fourCornersArray[2] = m.MultiplyPoint3x4(new Vector3(r.x + r.width, r.y + r.height, 0f));
			fourCornersArray[3] = m.MultiplyPoint3x4(new Vector3(r.x + r.width, r.y, 0f));
		}
	}

	public sealed class RectTransformUtility
	{
		/// <summary>
		/// Where the screen point meets the rectangle's plane: along the camera's ray, or straight along z
		/// without a camera (an overlay canvas, whose world units are screen pixels).
		/// </summary>
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector3.zero;
			var ray = cam ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -1e4f), Vector3.forward);
			var plane = new Plane(rect.rotation * Vector3.back, rect.position);
			float enter;
			if (!plane.Raycast(ray, out enter))
				return false;
			worldPoint = ray.GetPoint(enter);
			return true;
		}

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			Vector3 world;
			localPoint = Vector2.zero;
			if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world))
				return false;
			localPoint = rect.localToWorldMatrix.inverse.MultiplyPoint3x4(world);
			return true;
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
		public bool overrideSorting { get; set; }
		public int sortingOrder { get; set; }

		// Brings every canvas's layout up to date before it is read: no layout is computed here.
		public static void ForceUpdateCanvases() { }
	}

	public sealed class CanvasGroup : Component
	{
		[SerializeField] bool _BlocksRaycasts = true;

		public bool blocksRaycasts { get { return _BlocksRaycasts; } set { _BlocksRaycasts = value; } }
	}
}
