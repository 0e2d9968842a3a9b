/*
 * Action that plays the EnemySounds clip for the chosen sound type once through the object's
 * AudioSource. It returns Success in every case, including when the component or the clip is
 * missing, so the tree continues either way.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

using rpg.gameobject;


namespace rpg.bd.tasks
{
	[TaskCategory("Quest Hunter")]
	public class PlayEnemySound : Action
	{
		[SerializeField]
		private SharedEnemySound _SoundType;

		private EnemySounds m_sounds;
		private AudioSource m_audio;

		public override void OnAwake()
		{
			m_sounds = GetComponent<EnemySounds>();
			m_audio = GetComponent<AudioSource>();
		}

		public override TaskStatus OnUpdate()
		{
			if(!m_sounds || !m_audio)
				return TaskStatus.Success;
			var sound = m_sounds.GetSound(_SoundType.Value);
			if(!sound)
				return TaskStatus.Success;
			m_audio.PlayOneShot(sound);
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			_SoundType = EnemySounds.SoundType.None;
			m_sounds = null;
			m_audio = null;
		}
	}
}
