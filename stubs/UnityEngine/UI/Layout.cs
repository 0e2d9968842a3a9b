// Stand-in for the engine's UnityEngine.UI scroll view and layout groups: their settings as values; no layout is computed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		[SerializeField] RectTransform _Content;
		[SerializeField] RectTransform _Viewport;
		[SerializeField] float _ScrollSensitivity = 1f;
		Vector2 m_normalizedPosition;

		public RectTransform content { get { return _Content; } }
		public RectTransform viewport { get { return _Viewport; } }
		public float scrollSensitivity { get { return _ScrollSensitivity; } }

		/// <summary>0 is the left/bottom end of the content, 1 the right/top end.</summary>
		public Vector2 normalizedPosition { get { return m_normalizedPosition; } set { m_normalizedPosition = value; } }
		public float horizontalNormalizedPosition { get { return m_normalizedPosition.x; } set { m_normalizedPosition.x = value; } }
		public float verticalNormalizedPosition { get { return m_normalizedPosition.y; } set { m_normalizedPosition.y = value; } }
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	public class GridLayoutGroup : LayoutGroup
	{
		[SerializeField] int _ConstraintCount = 2;

		/// <summary>The number of columns (or rows) the grid is held to.</summary>
		public int constraintCount { get { return _ConstraintCount; } }
	}
}
