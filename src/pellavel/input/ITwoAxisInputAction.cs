/*
 * Two axes read as one vector, built from four button actions.
 */
using UnityEngine;

namespace pellavel.input
{
	public interface ITwoAxisInputAction : IInputAction
	{
		Vector2 axes { get; }
	}
}
