/*
 * Plays one clip at a world position, optionally through a mixer group, then destroys its own
 * GameObject after the delay plus the clip length; with no clip it destroys the object at once.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent(typeof(AudioSource))]
public class AutoSound : MonoBehaviour
{
	[SerializeField]
	private AudioSource _AudioSource;

	public void Init(AudioClip clip, Vector3 position, float delay, float volume, AudioMixerGroup group = null)
	{
		if (!(bool)clip)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		base.transform.position = position;
		AudioSource audioSource = _AudioSource;
		if (!audioSource)
		{
			audioSource = GetComponent<AudioSource>();
		}
		audioSource.clip = clip;
		audioSource.volume = volume;
		if ((bool)group)
		{
			audioSource.outputAudioMixerGroup = group;
		}
		// The delay in seconds becomes samples at 44100 per second, so 0.5 becomes 22050.
		audioSource.Play((ulong)(delay * 44100f));
		UnityEngine.Object.Destroy(base.gameObject, clip.length + delay);
	}
}
