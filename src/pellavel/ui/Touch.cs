/*
 * Defines the touch record passed from input providers to gesture recognition, with its own phase
 * set and a mapping from Unity's touch phases.
 */
namespace pellavel.ui
{	
	public struct Touch
	{
		public const int MAX_ID = 8;
		
		public enum Phase
		{	
			None = 0,
			Begin,
			Move,
			End,
			Abort
		}
		
		public int id;
		public UnityEngine.Vector2 pos;
		public float deltaTime;
		public Phase phase;
		
		public static Phase ToPhase(UnityEngine.TouchPhase p)
		{	
			switch (p)
			{
				case UnityEngine.TouchPhase.Began:
					return Phase.Begin;
					
				case UnityEngine.TouchPhase.Moved:
					return Phase.Move;
					
				case UnityEngine.TouchPhase.Ended:
					return Phase.End;
					
				case UnityEngine.TouchPhase.Canceled:
					return Phase.Abort;
					
				// Stationary and any other phase map to None.
				default:
					return Phase.None;
			}
		}
	}
}
