/*
 * Behavior Designer shared double variable; the implicit conversion lets tasks assign plain double
 * values directly.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace pellavel.behaviordesigner
{
	[System.Serializable]
	public class SharedDouble : SharedVariable<double>
	{
		public static implicit operator SharedDouble(double value) { return new SharedDouble { mValue = value }; }
	}
}
