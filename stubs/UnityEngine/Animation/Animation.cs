// Stand-in for the engine's legacy Animation, clips and AnimationCurve: clips keep their length, curves evaluate their keys.
namespace UnityEngine
{
	public class Motion : Object { }

	public sealed class AnimationClip : Motion
	{
		[SerializeField] float _Length;

		public float length { get { return _Length; } }
	}

	/// <summary>Clips only move visuals, and nothing is drawn, so playing them changes no state.</summary>
	public sealed class Animation : Behaviour
	{
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;

		public void AddClip(AnimationClip clip, string newName) { }
		public void CrossFade(string animation, float fadeLength) { }
	}

	public struct Keyframe
	{
		public float time, value;
	}

	/// <summary>Keys in time order, joined by straight lines and held flat before the first and after the last.</summary>
	public sealed class AnimationCurve
	{
		public Keyframe[] keys = new Keyframe[0];

		public float Evaluate(float time)
		{
			if (keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
				if (time <= keys[i].time)
				{
					Keyframe a = keys[i - 1], b = keys[i];
					return b.time > a.time ? Mathf.Lerp(a.value, b.value, (time - a.time) / (b.time - a.time)) : b.value;
				}
			return keys[keys.Length - 1].value;
		}
	}
}
