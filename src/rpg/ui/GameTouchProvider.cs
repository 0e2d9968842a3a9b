/*
 * Exposes the LocalTouchProvider assigned in the Inspector through a read-only property.
 */
using pellavel.ui;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class GameTouchProvider : MonoBehaviour
    {
        [SerializeField] private LocalTouchProvider _LocalTouchProvider;

        public LocalTouchProvider localTouchProvider => _LocalTouchProvider;

    }
}
