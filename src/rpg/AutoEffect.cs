using UnityEngine;
using UnityEngine.Audio;

namespace rpg
{
	/// <summary>
	/// A spawned effect that plays its sounds through audioMixerGroup and destroys itself after a
	/// delay: _DestroyDelay when positive, else the longest of its particle durations, autoplay
	/// animation clips and play-on-awake sounds, else 1 s.
	/// </summary>
	public class AutoEffect : MonoBehaviour
	{
		public float _DestroyDelay;

		public static AudioMixerGroup audioMixerGroup { get; set; }

		private void Start()
		{
			float delay = _DestroyDelay;
			foreach (var s in GetComponentsInChildren<AudioSource>()) {
				s.outputAudioMixerGroup = audioMixerGroup;
				if (_DestroyDelay <= 0 && s.playOnAwake && s.clip) delay = Mathf.Max(delay, s.clip.length);
			}
			if (_DestroyDelay <= 0) {
				foreach (var p in GetComponentsInChildren<ParticleSystem>()) delay = Mathf.Max(delay, p.main.duration);
				foreach (var a in GetComponentsInChildren<Animation>())
					if (a.playAutomatically && a.clip) delay = Mathf.Max(delay, a.clip.length);
				if (delay <= 0) delay = 1;
			}
			Destroy(gameObject, delay);
		}

		/// <summary>
		/// At the transform's position and rotation; null when prefab or transform is missing.
		/// </summary>
		public static AutoEffect Create(AutoEffect prefab, Transform at)
		{
			return at ? Create(prefab, at.position, at.rotation) : null;
		}

		public static AutoEffect Create(AutoEffect prefab, Vector3 pos, Quaternion rot)
		{
			return prefab ? Instantiate(prefab, pos, rot) : null;
		}

		/// <summary>
		/// As a child of parent, placed at at (or at the parent's origin when at is null).
		/// </summary>
		public static AutoEffect Create(AutoEffect prefab, Transform at, Transform parent)
		{
			if (!prefab) return null;
			var effect = parent ? Instantiate(prefab, parent) : Instantiate(prefab);
			if (at) {
				effect.transform.position = at.position;
				effect.transform.rotation = at.rotation;
			}
			return effect;
		}

		public static AutoEffect CreateParented(AutoEffect prefab, Transform parent)
		{
			return Create(prefab, null, parent);
		}
	}
}
