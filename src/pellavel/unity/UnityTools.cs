/*
 * Helpers for finding Unity objects: one builds a slash-separated hierarchy path for an object,
 * and the other collects every component of one type under the roots of the active scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace pellavel.unity
{
    public static class UnityTools
    {
        public static string GetFullObjectPathName(this UnityEngine.Object obj)
        {
            Transform t;
            // Unity's bool conversion treats null and destroyed objects as false. Objects that are
            // neither a component nor a GameObject return just their own name.
            if (obj as Component)
            {
                t = (obj as Component).transform;
            }
            else if (obj as GameObject)
            {
                t = (obj as GameObject).transform;
            }
            else
            {
                return obj.name;
            }

            string path = t.name;
            // Walks up to the root, prepending each parent's name; for example, Hand under Arm
            // under Root gives Root/Arm/Hand.
            while (t.parent)
            {
                var parent = t.parent;
                path = parent.name + '/' + path;
                t = parent;
            }
            return path;
        }

        public static T[] GetAllObjects<T>() where T : Behaviour
        {
            var components = new List<T>();

            var rootGameObjects = SceneManager.GetActiveScene().GetRootGameObjects();
            foreach (var go in rootGameObjects)
            {
                // Passing true includes inactive children. Only the active scene is searched, so
                // other loaded scenes are skipped.
                var scripts = go.GetComponentsInChildren<T>(true);
                components.AddRange(scripts);
            }

            return components.ToArray();
        }
    }
}
