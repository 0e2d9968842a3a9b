/*
 * The implicit conversion wraps a plain BehaviourType in a new shared variable, as the OnReset
 * assignments use.
 */
using System;
using BehaviorDesigner.Runtime;

namespace pellavel.behaviordesigner.unity
{
    [Serializable]
    public class SharedBehaviourType : SharedVariable<BehaviourType>
    {
        public static implicit operator SharedBehaviourType (BehaviourType value)
        {
            return new SharedBehaviourType () { mValue = value };
        }
    }
}
