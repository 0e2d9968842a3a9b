/*
 * Forwards Unity's renderer visibility callbacks as a single event: true when the renderer becomes
 * visible, false when it becomes invisible.
 */
using System;
using UnityEngine;

namespace pellavel.unity
{
    public class VisibleActions : MonoBehaviour
    {
        public event Action<bool> onVisibleChanged;

        protected virtual void OnBecameVisible()
        {
            if (onVisibleChanged != null) onVisibleChanged(true);
        }

        protected virtual void OnBecameInvisible()
        {
            if (onVisibleChanged != null) onVisibleChanged(false);
        }
    }
}
