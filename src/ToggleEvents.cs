/*
 * Runs one of two event lists, chosen by whether the passed toggle is on.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ToggleEvents : MonoBehaviour
{
	public UnityEvent _OnEvents;
	public UnityEvent _OffEvents;
	
	public void OnToggle (Toggle toggle)
	{
		if (toggle.isOn)
			_OnEvents.Invoke();
		else
			_OffEvents.Invoke();
	}
}
