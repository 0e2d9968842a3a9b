// Stand-in for the engine's audio: sources, clips, listener and mixer keep their settings; nothing is heard.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		[SerializeField] float _Length;

		public float length { get { return _Length; } }
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

		public void Play() { }
		public void Play(ulong delay) { }
		public void PlayOneShot(AudioClip clip) { }
		public void Stop() { }
	}

	public sealed class AudioListener : Behaviour { }
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object { }

	/// <summary>Groups are made on first request by path; exposed parameters keep the values set.</summary>
	public class AudioMixer : Object
	{
		Dictionary<string, AudioMixerGroup> m_groups = new Dictionary<string, AudioMixerGroup>();
		Dictionary<string, float> m_values = new Dictionary<string, float>();

		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			AudioMixerGroup group;
			if (!m_groups.TryGetValue(subPath, out group)) m_groups[subPath] = group = new AudioMixerGroup { name = subPath.Substring(subPath.LastIndexOf('/') + 1) };
			return new[] { group };
		}

		public bool SetFloat(string name, float value)
		{
			m_values[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value) { return m_values.TryGetValue(name, out value); }
	}
}
