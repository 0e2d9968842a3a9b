/*
 * Feeds mouse input to listeners as touch events for finger 0, and emulates a two-finger pinch
 * from the scroll wheel.
 */
using UnityEngine;

namespace pellavel.ui
{
	public class GlobalTouchProvider
	{
		private double m_lastMouseTime = GameTime.realTime;
		public event ProcessTouchDelegate OnTouchEvent;

		public void ProcessTouches()
		{
			ProcessMouseTouches();	
		}
		
		private void ProcessMouseTouches()
		{
			// update delta time
			double realTime = GameTime.realTime;
			float timeDelta = (float)(realTime - m_lastMouseTime);
			m_lastMouseTime = realTime;
			
			Vector2 pos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			
			// Press, release and hold each return early, so the wheel is read only while the left
			// button is idle.
			if (Input.GetMouseButtonDown(0))
			{
				OnTouchEvent(0, Touch.Phase.Begin, pos, timeDelta);
				return;
			}
			else if (Input.GetMouseButtonUp(0))
			{
				OnTouchEvent(0, Touch.Phase.End, pos, timeDelta);
				return;
			}
			else if (Input.GetMouseButton(0))
			{
				OnTouchEvent(0, Touch.Phase.Move, pos, timeDelta);
				return;
			}	
			
			// emulate 2 finger pinch to zoom using mouse wheel
			float scroll = Input.GetAxis("Mouse ScrollWheel");
			if (scroll != 0)
			{
				Vector2 center = new Vector2(Screen.width/2, Screen.height/2);
				Vector2 dist = new Vector2(Screen.width/4, 0);
				Vector2 p1 = center+dist;
				Vector2 p2 = center-dist;
				
				// The two fake fingers start a quarter screen width either side of centre and move
				// along x by scroll * 1000 pixels in opposite directions; a scroll of 0.1 moves
				// each 100 pixels toward the other.
				float dir = scroll * 1000;
				Vector2 axis = new Vector2(1, 0);
				
				OnTouchEvent(0, Touch.Phase.Begin, p1, 0);
				OnTouchEvent(1, Touch.Phase.Begin, p2, 0);
				OnTouchEvent(0, Touch.Phase.Move, p1-axis*dir, 0.01f);
				OnTouchEvent(1, Touch.Phase.Move, p2+axis*dir, 0.01f);
				OnTouchEvent(0, Touch.Phase.End, p1-axis*dir, 0);
				OnTouchEvent(1, Touch.Phase.End, p2+axis*dir, 0);			}
		}
	}
}
