/*
 * Maps a BehaviourType to a Unity component type, using the enum's integer value as an index into
 * a fixed table. Position 0 holds null, and any index outside the table also returns null.
 */
using System;

namespace pellavel.behaviordesigner.unity
{
    public static class Common
    {
        private static readonly Type[] BEHAVIOUR_TYPES = 
        {
            null,
            typeof (UnityEngine.AI.NavMeshAgent),
            typeof (UnityEngine.Renderer),
            typeof (UnityEngine.AI.NavMeshObstacle),
            typeof (UnityEngine.Collider),
        };

        public static Type GetBehaviourType (BehaviourType type)
        {
            var index = (int)type;
            return (index < 0 || index >= BEHAVIOUR_TYPES.Length) ? null : BEHAVIOUR_TYPES[index];
        }
    }
}
