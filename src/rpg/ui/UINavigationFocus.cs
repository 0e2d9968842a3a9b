/*
 * Gives this object the navigation selection whenever it is enabled, or whenever Focus is called.
 */
using UnityEngine;

namespace rpg.ui
{
    public class UINavigationFocus : MonoBehaviour
    {
        void OnEnable()
        {
            Focus();
        }

        public void Focus()
        {
            NavigationBuilder.Select(gameObject);
        }
    }
}
