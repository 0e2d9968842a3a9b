/*
 * Plays sounds for an enemy through its own AudioSource, which is created in Awake and placed at
 * the object's origin. GetSound picks the clip array for the sound type, drops null entries and
 * picks one clip by random index. None and unmatched types give null. Play returns true only when
 * a clip was actually started, and callers use that to decide whether to broadcast the sound.
 */
using System;
using System.Linq;
using UnityEngine;
using pellavel;
using pellavel.math;


namespace rpg.gameobject
{
	public class EnemySounds : MonoBehaviour
	{
		public enum SoundType
		{
			None,
			Idle,
			Attack,
			Melee,
			BattleCry,
			Damage,
			Death,
            WinCry,
            Cast,
		}
		
		
		public AudioClip[] _Idle;
		public AudioClip[] _BattleCry;
		public AudioClip[] _WinCry;
        public AudioClip[] _Cast;
		public AudioClip[] _Attack;
		public AudioClip[] _Melee;
		public AudioClip[] _Damage;
		public AudioClip[] _Death;
		
		
		private AudioSource m_audio;
		
		
		

		public AudioSource audioSource { get { return m_audio; } }
		
		
		private void Awake()
		{
			m_audio = Sound.CreateDefaulAudioSource();
			m_audio.transform.SetParent(transform);
			m_audio.transform.localPosition = Vector3.zero;
		}
		
		
		public AudioClip GetSound(SoundType soundType)
		{
			AudioClip[] clips = null;
			switch(soundType)
			{
            case SoundType.Idle:
                clips = _Idle;
                break;
			
            case SoundType.Attack:
                clips = _Attack;
                break;
			
			case SoundType.Melee:
				clips = _Melee;
				break;
			
            case SoundType.BattleCry:
                clips = _BattleCry;
                break;
			
            case SoundType.WinCry:
                clips = _WinCry;
                break;

            case SoundType.Cast:
                clips = _Cast;
                break;
			
            case SoundType.Damage:
                clips = _Damage;
                break;
			
            case SoundType.Death:
                clips = _Death;
                break;
			
			default:
				return null;
			}
			
			// A partly filled array still works, while an array of only nulls gives no sound.
			clips = clips.Where(c => c != null).ToArray();
			if(clips.Length == 0)
				return null;

			return clips[pellavel.math.Random.Default.Next(clips.Length)];

		}


		public bool Play(SoundType soundType)
		{
			if(!m_audio)
				return false;
			
			AudioClip clip = GetSound(soundType);
			if(!clip)
				return false;
			
			m_audio.PlayOneShot(clip);
			return true;
		}
	}
}
