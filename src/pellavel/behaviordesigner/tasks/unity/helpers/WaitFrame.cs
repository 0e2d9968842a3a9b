/*
 * Stays Running until a set number of frames has passed since start, and moves its start frame
 * forward by the frames spent paused.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace pellavel.behaviordesigner.tasks.unity.helpers
{
	[TaskCategory("Nightowl/Unity/Helpers")]
	public class WaitFrame : Action
	{
		[Tooltip("The amount of frames to wait")]
		[SerializeField]
        private SharedInt _WaitFrameCount = 1;

        private int m_startFrame;
		private int m_waitDuration;
		private int m_pausedFrame;

		// Set the default values
		public override void OnStart ()
		{
			m_startFrame = Time.frameCount;
			m_waitDuration = _WaitFrameCount.Value;
		}

		// Wait until the specified amount of frames have elapsed
		public override TaskStatus OnUpdate ()
		{
			// The comparison is strict: with a count of 1 started at frame 100, frame 101 still
			// runs and frame 102 succeeds.
			if (m_startFrame + m_waitDuration < Time.frameCount) {
				return TaskStatus.Success;
			}
			return TaskStatus.Running;
		}

		// Store when the task is paused.
		public override void OnPause (bool paused)
		{
			if (paused) {
				m_pausedFrame = Time.frameCount;
			} else {
                // Paused at frame 105 and resumed at 110 moves the start forward five frames, so
                // paused frames do not count.
                m_startFrame += Time.frameCount - m_pausedFrame;
			}
		}

        public override void OnReset ()
        {
            _WaitFrameCount = 1;
        }
	}
}
