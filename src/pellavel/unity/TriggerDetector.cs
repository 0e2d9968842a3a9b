/*
 * Tracks which GameObjects are currently inside this trigger, adding them on entry and removing
 * them on exit, then forwards each callback to the base events.
 */
using System.Collections.Generic;
using UnityEngine;

namespace pellavel.unity
{
    public class TriggerDetector : TriggerActions
    {
        private List<GameObject> m_gameObjects = new List<GameObject>();
        public List<GameObject> triggedGameObjecs { get { return m_gameObjects; } }

        protected override void OnTriggerEnter(Collider c)
        {
            var go = c.gameObject;
            // The Contains check keeps each GameObject in the list at most once.
            if (!m_gameObjects.Contains(go))
                m_gameObjects.Add(go);

            // The base events fire after the list update, so subscribers already see the new
            // contents.
            base.OnTriggerEnter(c);
        }


        protected override void OnTriggerExit(Collider c)
        {
            var go = c.gameObject;
            var index = m_gameObjects.IndexOf(go);
            if (index != -1)
                m_gameObjects.RemoveAt(index);

            base.OnTriggerExit(c);
        }
    }
}
