/*
 * Builds navigation over this object's children in the configured mode whenever it is enabled,
 * then selects the first entry.
 */
using UnityEngine;

namespace rpg.ui
{
    public class UINavigation : MonoBehaviour
    {
        [SerializeField]
        private NavigationBuilder.NavigationMode _NavigationMode;

        void OnEnable()
        {
            BuildNavigation();
        }

        public void BuildNavigation()
        {
            var nav = new NavigationBuilder(gameObject);
            nav.BuildNavigation(_NavigationMode, 0).SelectFirst();
        }
    }
}
