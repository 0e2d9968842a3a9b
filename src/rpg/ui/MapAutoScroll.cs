using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {

/// <summary>
/// Centres the world map's ScrollRect on a target on both axes: ScrollTo eases there over the next
/// frames (following the target if it moves), ScrollImmediately jumps there. rpg.ui.AutoScroll does
/// not fit: it scrolls only vertically, into a band, and needs an Update call every frame.
/// </summary>
public class MapAutoScroll {
	const float SPEED = 5.0f;
	const float EPSILON = 0.001f;

	/// <summary>
	/// Raises the centred point by this much, in the map's world units.
	/// </summary>
	public float yScrollShift { set { m_yScrollShift = value; } }

	ScrollRect m_scrollRect;
	Transform m_target;
	float m_yScrollShift;
	int m_scrollID;

	public void Init(ScrollRect scrollRect) {
		m_scrollRect = scrollRect;
	}

	public void ScrollTo(Transform target) {
		m_target = target;
		// The ease runs on the ScrollRect; a newer scroll ends it.
		m_scrollRect.StartCoroutine(Scroll(++m_scrollID));
	}

	public void ScrollImmediately() {
		++m_scrollID;
		if (m_target) {
			m_scrollRect.normalizedPosition = GetPosition(m_target);
		}
	}

	IEnumerator Scroll(int id) {
		while (id == m_scrollID && m_target && m_scrollRect) {
			var pos = m_scrollRect.normalizedPosition;
			var delta = GetPosition(m_target) - pos;
			if (delta.magnitude < EPSILON) {
				yield break;
			}
			m_scrollRect.normalizedPosition = pos + delta * Mathf.Min(1f, SPEED * Time.unscaledDeltaTime);
			yield return null;
		}
	}

	/// <summary>
	/// The normalized position that puts the target in the middle of the view, clamped to the
	/// content; an axis on which the content fits the view keeps its position.
	/// </summary>
	Vector2 GetPosition(Transform target) {
		Canvas.ForceUpdateCanvases();
		var view = new Vector3[4];
		var content = new Vector3[4];
		(m_scrollRect.viewport ? m_scrollRect.viewport : (RectTransform)m_scrollRect.transform).GetWorldCorners(view);
		m_scrollRect.content.GetWorldCorners(content);

		// Corners 0 and 2 are bottom-left and top-right.
		var point = target.position;
		var pos = m_scrollRect.normalizedPosition;
		pos.x = Centre(point.x, content[0].x, content[2].x, view[2].x - view[0].x, pos.x);
		pos.y = Centre(point.y + m_yScrollShift, content[0].y, content[2].y, view[2].y - view[0].y, pos.y);
		return pos;
	}

	static float Centre(float point, float contentMin, float contentMax, float viewSize, float current) {
		// The point's offset from the content's start does not change as the content scrolls.
		float scrollable = contentMax - contentMin - viewSize;
		return scrollable > 0f ? Mathf.Clamp01((point - contentMin - viewSize * 0.5f) / scrollable) : current;
	}
} // class MapAutoScroll

} // namespace rpg.ui
