using UnityEngine;

namespace rpg.ui
{
    public static class TransformExtension
    {
        /// <summary>
        /// The transform as a RectTransform, or null when it is a plain Transform.
        /// </summary>
        public static RectTransform AsRT(this Transform transform)
        {
            return transform as RectTransform;
        }
    }
}
