using UnityEngine;

namespace rpg
{
	/// <summary>
	/// Runs the handlers assigned to _Actions in the inspector, in their listed order.
	/// </summary>
	public class Actions : MonoBehaviour
    {
        [SerializeField]
        UnityEngine.Events.UnityEvent _Actions;

        public void  DoActions()
        {
            _Actions.Invoke();
        }
    }
}
