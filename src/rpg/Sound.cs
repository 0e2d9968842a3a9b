/*
 * Central access to the audio mixer groups, the volume settings and one persistent listener. Init
 * must be called once with the mixer before any other member is used. It picks the Sound and Music
 * groups and creates a listener that survives scene loads. It also keeps a template AudioSource
 * copied from the game's default 3D source, which CreateDefaulAudioSource then clones.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

namespace rpg
{
    public static class Sound
    {
        public static AudioMixerGroup soundsGroup { get; private set; }

        public static AudioMixerGroup musicGroup { get; private set; }

		public static float soundVolume
		{
			get
			{
				return GetVolume("sound_volume");
			}
			set
			{
				SetVolume("sound_volume", value);
			}
		}

		public static float musicVolume
		{
			get
			{
				return GetVolume("music_volume");
			}
			set
			{
				SetVolume("music_volume", value);
			}
		}
		private static AudioMixer m_mixer;
		private static AudioSource m_defaulAudioSource;

        public static void Init(AudioMixer mixer)
        {
			m_mixer = mixer;
			// Takes the first match for each group path.
			soundsGroup = mixer.FindMatchingGroups("Master/Sound")[0];
            musicGroup = mixer.FindMatchingGroups("Master/Music")[0];

            AutoEffect.audioMixerGroup = soundsGroup;

            var go = new GameObject("@sound_listener");
            UnityEngine.Object.DontDestroyOnLoad(go);
            m_listener = go.AddComponent<AudioListener>();

            var audioSource = UnityEngine.Object.Instantiate(GlobalParams.game.default3DAudioSource);
            m_defaulAudioSource = audioSource.GetComponent<AudioSource>();
            m_defaulAudioSource.gameObject.name = @"@Sound.Default3DAudioSource";
            m_defaulAudioSource.playOnAwake = false;
            UnityEngine.Object.DontDestroyOnLoad(m_defaulAudioSource.gameObject);

            // Destroys only the copied wrapper component, leaving its AudioSource on the kept
            // template object.
            UnityEngine.Object.Destroy(audioSource);
        }

        public static void SetListenerPos(Vector3 pos, Quaternion rot)
        {
            m_listener.transform.position = pos;
            m_listener.transform.rotation = rot;
        }

        public static void PlaySoundAtPoint(AudioClip clip, Vector3 position, float delay = 0)
        {
            if (!clip)
                return;
            // Each call spawns a new instance and configures it with the clip, position, delay and
            // the sounds group.
            var asObj = UnityEngine.Object.Instantiate(GlobalParams.game.default3DAudioSource);
            asObj.Init(clip, position, delay, 1, soundsGroup);
        }

        public static AudioSource CreateDefaulAudioSource()
        {
            return UnityEngine.Object.Instantiate(m_defaulAudioSource);
        }

		private static float GetVolume(string paramName)
		{
			float value;
			m_mixer.GetFloat(paramName, out value);
			// Maps mixer decibels to a 0 to 1 scale: -80 dB gives 0, -40 dB gives 0.5 and 0 dB
			// gives 1. The success result of GetFloat is not checked.
			return (value + 80f) / 80f;
		}

		private static void SetVolume(string paramName, float volume)
		{
			// Inverse of GetVolume; for example, 0.5 becomes -40 dB.
			m_mixer.SetFloat(paramName, volume * 80 - 80);
		}

        private static AudioListener m_listener = null;
    }
}
