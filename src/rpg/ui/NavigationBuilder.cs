using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace rpg.ui
{
	/// <summary>
	/// Links the Selectables under a root for keyboard and gamepad navigation, in hierarchy order: a
	/// vertical chain or a matrix of N columns. The static part wraps the event system's selection.
	/// </summary>
	public class NavigationBuilder
	{
		/// <summary>
		/// Serialized in UINavigation: keep the order.
		/// </summary>
		public enum NavigationMode
		{
			Vertical,
			Matrix
		}

		/// <summary>
		/// The last selection made here or moved to from it; null after ClearSelection.
		/// </summary>
		static GameObject s_selection;

		GameObject m_root;
		NavigationMode m_mode;
		int m_columns;
		bool m_includeNotActive;
		Selectable[] m_selectables = new Selectable[0];

		public static Selectable selected
		{
			get { var go = selectedGameObject; return go ? go.GetComponent<Selectable>() : null; }
		}

		public static GameObject selectedGameObject
		{
			get { return EventSystem.current ? EventSystem.current.currentSelectedGameObject : null; }
		}

		public NavigationBuilder(GameObject root)
		{
			m_root = root;
		}

		public static NavigationBuilder Create(GameObject root)
		{
			return new NavigationBuilder(root);
		}

		/// <summary>
		/// Inactive Selectables are linked too, for ones shown and hidden between builds.
		/// </summary>
		public void SetIncludeNotActive()
		{
			m_includeNotActive = true;
		}

		/// <summary>
		/// A Matrix without a column count takes it from the root's GridLayoutGroup.
		/// </summary>
		public void SetNavigationMode(NavigationMode mode, int columns = 0)
		{
			m_mode = mode;
			m_columns = columns;
		}

		public NavigationBuilder BuildNavigation(NavigationMode mode, int columns)
		{
			SetNavigationMode(mode, columns);
			return BuildNavigation();
		}

		/// <summary>
		/// Replaces the navigation of the root's Selectables with explicit links. A Selectable inside
		/// another one (a slot's buttons) is left out: the outer one is the navigation stop.
		/// </summary>
		public NavigationBuilder BuildNavigation(bool selectFirst = false)
		{
			m_selectables = m_root.GetComponentsInChildren<Selectable>(m_includeNotActive).Where(s => !IsNested(s.transform)).ToArray();
			var grid = m_root.GetComponent<GridLayoutGroup>();
			int columns = m_mode == NavigationMode.Vertical ? 1 : m_columns > 0 ? m_columns : grid && grid.constraintCount > 0 ? grid.constraintCount : 1;
			int count = m_selectables.Length;
			for (int i = 0; i < count; i++)
			{
				var nav = m_selectables[i].navigation;
				nav.mode = Navigation.Mode.Explicit;
				nav.selectOnUp = i >= columns ? m_selectables[i - columns] : null;
				// Down from a column that the short last row lacks goes to the last element.
				nav.selectOnDown = i + columns < count ? m_selectables[i + columns] : i / columns < (count - 1) / columns ? m_selectables[count - 1] : null;
				nav.selectOnLeft = i % columns > 0 ? m_selectables[i - 1] : null;
				nav.selectOnRight = i % columns < columns - 1 && i + 1 < count ? m_selectables[i + 1] : null;
				m_selectables[i].navigation = nav;
			}
			if (selectFirst)
				SelectFirst();
			return this;
		}

		/// <summary>
		/// Selects the first built Selectable that is alive, active and interactable.
		/// </summary>
		public void SelectFirst()
		{
			var first = m_selectables.FirstOrDefault(s => s && s.IsActive() && s.interactable);
			if (first)
				Select(first);
		}

		bool IsNested(Transform t)
		{
			for (; t != m_root.transform && t.parent; t = t.parent)
				if (t.parent.GetComponent<Selectable>())
					return true;
			return false;
		}

		public static void Select(GameObject go)
		{
			s_selection = go;
			if (EventSystem.current)
				EventSystem.current.SetSelectedGameObject(go);
		}

		public static void Select(Component c)
		{
			Select(c ? c.gameObject : null);
		}

		public static void ClearSelection()
		{
			Select((GameObject)null);
		}

		public static void SetUp(Selectable s, Selectable up)
		{
			if (!s)
				return;
			var nav = s.navigation;
			nav.mode = Navigation.Mode.Explicit;
			nav.selectOnUp = up;
			s.navigation = nav;
		}

		public static void SetDown(Selectable s, Selectable down)
		{
			if (!s)
				return;
			var nav = s.navigation;
			nav.mode = Navigation.Mode.Explicit;
			nav.selectOnDown = down;
			s.navigation = nav;
		}

		/// <summary>
		/// Once per frame: follows the selection as it moves, and gives it back while it is still
		/// shown when the event system dropped it (a click on empty space), so a keyboard or gamepad
		/// keeps a focus.
		/// </summary>
		public static void Update()
		{
			var es = EventSystem.current;
			if (!es || !s_selection)
				return;
			if (es.currentSelectedGameObject)
				s_selection = es.currentSelectedGameObject;
			else if (s_selection.activeInHierarchy)
				es.SetSelectedGameObject(s_selection);
		}
	}
}
