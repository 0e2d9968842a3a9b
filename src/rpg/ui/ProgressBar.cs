/*
 * Sets a UI slider's value, clamped to the range 0 to 1. Once Init has supplied a target, it keeps
 * the slider at the target's position plus a fixed offset, updated each LateUpdate.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
	public class ProgressBar : MonoBehaviour
	{
		// ----------------------------------------------------------------
		public float progress
		{
			set
			{
				if(!_Slider)
				{
					return;
				}
				
				float v = Mathf.Clamp01(value);
				_Slider.value = v;
			}
		}

		// ----------------------------------------------------------------
		public void Init(Transform target, Vector3 shift, Gameplay gameplay)
		{	
			// A null target leaves the bar uninitialized, so it never follows anything.
			if(!target)
			{
				return;
			}
			
			m_target = target;
			m_shift = shift;
			
			if(_Slider)
			{
				// The gameplay reference is used only here, to prepare the slider's rect for
				// world-space UI.
				gameplay.InitWorldUI(_Slider.GetComponent<RectTransform>());
			}
			
			m_initialized = true;
		}
		
		// ----------------------------------------------------------------
		private void LateUpdate()
		{
			if(!m_initialized)
			{
				return;
			}
			
			// This runs in LateUpdate, so the bar uses the target's position after that frame's
			// movement.
			_Slider.transform.position = m_target.position + m_shift;
		}
		
		[SerializeField]
		private Slider _Slider;
		
		private Transform m_target;
		private Vector3 m_shift;
		
		private bool m_initialized = false;
	}
}
