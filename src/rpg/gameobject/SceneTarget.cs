/*
 * Wraps a target together with its location object and the game item object found for it, and
 * exposes the target's position, radius and liveness. Reset fills these in, and when no item
 * object is passed it looks one up by the location object's loid. Equality and hashing go only by
 * the wrapped target, so two wrappers around the same target compare equal whatever their location
 * or item.
 */
using rpg.location;
using UnityEngine;

namespace rpg.gameobject
{
    public class SceneTarget
    {
        private GameItemObject gio;

        public SceneTarget(ITarget target, ILocationObject lo, GameItemObject gio = null)
        {
            Reset(target, lo, gio);
        }

        public string loid
        {
            get { return lo.loid; }
        }

        public ILocationObject lo { get; private set; }
        public ITarget target { get; private set; }

        public bool alive
        {
            // Alive only when the target reports alive and the item object still tests true.
            get { return target.alive && gio; }
        }

        public float radius
        {
            get { return target.radius; }
        }

        public void Reset(ITarget target, ILocationObject lo, GameItemObject gio)
        {
            this.target = target;
            // lo must be assigned before the lookup below, because loid reads it.
            this.lo = lo;
            if (gio)
            {
                this.gio = gio;
            }
            else
            {
                this.gio = GameItemObject.GetByLOID(loid);
            }
        }

        public Vector3 GetPosition()
        {
            return lo.transform.position.asVector;
        }

        public static implicit operator bool(SceneTarget instance)
        {
            return instance != null;
        }

        public static bool operator ==(SceneTarget r1, SceneTarget r2)
        {
            if ((object)r1 == null || (object)r2 == null)
            {
                // Two nulls are equal; one null and one non-null are not.
                return (object)r1 == null && (object)r2 == null;
            }

            return r1.target == r2.target;
        }

        public static bool operator !=(SceneTarget r1, SceneTarget r2)
        {
            return !(r1 == r2);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var item = obj as SceneTarget;
            if(item == null)
            {
                return false;
            }
            return this == item;
        }

        public override int GetHashCode()
        {
            return target != null ? target.GetHashCode() : 0;
        }
    }
}
