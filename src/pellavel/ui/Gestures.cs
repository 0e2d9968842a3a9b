/*
 * Turns a stream of per-finger touch events into tap, swipe and pinch gestures. AddTouch keeps one
 * state record per finger id, moves it through begin, move, end and cancel, and appends recognized
 * gestures to a list that grows until ClearGestures or Reset empties it. A running count of active
 * fingers decides whether a move is treated as a pinch between the first two moving fingers or
 * tested as a single-finger swipe. Distances given to the constructor are fractions of screen
 * width, read once at construction.
 */
using System.Collections.Generic;
using UnityEngine;

namespace pellavel.ui
{
	public class Gestures
	{
	
		private GestureData[] m_gestureDatas;
		private List<Gesture> m_gestures;
		private int m_numActiveTouches;
		
		private float m_swipeLength;
		private float m_maxTapDist;
		private float m_maxTapTime;
		
	    public Gestures(float swipeLength, float maxTapDist, float maxTapTime)
	    {
			// One reusable record per finger id, so valid ids run from 0 to Touch.MAX_ID - 1.
			m_gestureDatas = new GestureData[Touch.MAX_ID];	
			for (var i=0; i < m_gestureDatas.Length; ++i)
			{
				GestureData d = new GestureData();
				ResetGesture(d);
				m_gestureDatas[i] = d;
			}
			
			m_gestures = new List<Gesture>(16);
			
			// Swipe and tap distances are scaled to pixels by the screen width at construction
			// time, e.g. 0.1 on a 1000-pixel-wide screen gives a 100-pixel swipe.
			m_swipeLength = Screen.width * swipeLength;
			m_maxTapDist = Screen.width * maxTapDist;
			m_maxTapTime = maxTapTime;
			
			m_numActiveTouches = 0;
	    }

		public Gesture[] gestures
		{
			get { return m_gestures.ToArray(); }
		}
		
		public bool onMultitouch
		{
			get { return m_numActiveTouches > 1; }	
		}
		
	    public void Reset()
	    {
			ClearGestures();
			
			foreach (GestureData d in m_gestureDatas)
				ResetGesture(d);
				
			m_numActiveTouches = 0;
	    }
	    
	    public void AddTouch(Touch t)
	    {
			// invalid touchID
			if (t.id < 0 || t.id >= m_gestureDatas.Length)
			{
				Warning("invalid finger id="+t.id);
				return;	
			}
				
			GestureData data = m_gestureDatas[t.id];
			
			// new touch
			if (t.phase == Touch.Phase.Begin)
			{
				// A begin on a finger still marked Began or Move cancels that stale touch and
				// recounts, so the increment below does not count it twice.
				if (data.phase != GestureData.Phase.Ended &&	// hack for unable to test w/ 1 finger on device and Unity remote
					data.phase != GestureData.Phase.Recognized &&		// we can have multiple identical taps
					data.phase != GestureData.Phase.Canceled &&			// ignore outdated canceled states
					data.phase != GestureData.Phase.None)				// repeating begin touch
				{
					Warning("invalid gesture phase="+data.phase+" touch phase="+t.phase);
					data.phase = GestureData.Phase.Canceled;	
					CalculateActiveTouches();
				}
				
				ResetGesture(data);
				data.phase = GestureData.Phase.Began;
				data.startPos = t.pos;
				data.currentPos = data.startPos;
				data.begunTime = GameTime.realTime;
				++m_numActiveTouches;
			}
			// touch moved
			else if (t.phase == Touch.Phase.Move)
			{
				// recognized gesture in progress, ignore the touch
				if (data.phase == GestureData.Phase.Recognized)
					return;
				
				if (data.phase != GestureData.Phase.Began &&
					data.phase != GestureData.Phase.Move)
				{
					Warning("invalid gesture phase="+data.phase+" touch phase="+t.phase);
					return;	
				}
				
				data.phase = GestureData.Phase.Move;
				
				Vector2 pos = t.pos;
				
				// find 2 moving touches
				GestureData moving = null;
				GestureData moving2 = null;
				
				// Picks the first two fingers in id order that are still Began or Move; a finger
				// beyond those two falls through to the swipe test.
				if (m_numActiveTouches > 1)
				{
					foreach (GestureData g in m_gestureDatas)
						if (g.phase == GestureData.Phase.Began || g.phase == GestureData.Phase.Move)
						{
							if (moving == null)
								moving = g;
							else
							{
								moving2 = g;
								break;
							}
						}
				}
				
				// pinch gesture is recognized
				if (m_numActiveTouches > 1 && moving != null && moving2 != null && (moving == data || moving2 == data))
				{
					// Pinch leaves the finger unrecognized, so each later move of either finger
					// adds another incremental pinch gesture.
					Vector2 oPos = moving == data ? moving2.currentPos : moving.currentPos;
					
					// New minus old distance to the other finger: with the other at (0,0), moving
					// from (100,0) to (80,0) gives -20, a PinchIn of value 20 / screen width.
					float pinchDelta = ((pos - oPos).magnitude - (data.currentPos - oPos).magnitude);	
					AddGesture(pinchDelta < 0 ? Gesture.Type.PinchIn : Gesture.Type.PinchOut, data.startPos, Mathf.Abs(pinchDelta) / Screen.width);
				}
				// try swipe gesture
				else if (Vector2.Distance(pos, data.startPos) >= m_swipeLength)
				{
					// Marking Recognized makes later moves return early, so one drag yields at
					// most one swipe.
					data.phase = GestureData.Phase.Recognized;
					
					Vector2 dir = pos - data.startPos;
					dir.Normalize();
					
					// The larger axis wins and ties go horizontal: a direction of (0.7, -0.7) is a
					// SwipeRight.
					if (Mathf.Abs(dir.x) >= Mathf.Abs(dir.y))
						AddGesture(dir.x < 0 ? Gesture.Type.SwipeLeft : Gesture.Type.SwipeRight, data.startPos);
					else
						AddGesture(dir.y < 0 ? Gesture.Type.SwipeDown : Gesture.Type.SwipeUp, data.startPos);
				}
							
				data.currentPos = pos;
			}
			// touch ended
			else if (t.phase == Touch.Phase.End)
			{
				// A swiped finger only stops counting as active; it cannot also become a tap.
				if (data.phase == GestureData.Phase.Recognized)
				{
					--m_numActiveTouches;
					data.phase = GestureData.Phase.Ended;
				}
				else
				{
					if (data.phase != GestureData.Phase.Began && data.phase != GestureData.Phase.Move)
					{
						Warning("invalid gesture phase="+data.phase+" touch phase="+t.phase);
						data.phase = GestureData.Phase.Ended;
						CalculateActiveTouches();
					}
					else
					{
						// try tap
						float dist = Vector2.Distance(data.startPos, t.pos);
						// A tap needs both a short travel and a short hold, measured from the
						// begin position and time.
						if (dist <= m_maxTapDist && (GameTime.realTime - data.begunTime) <= m_maxTapTime)
							AddGesture(Gesture.Type.Tap, data.startPos);
						
						--m_numActiveTouches;
						data.phase = GestureData.Phase.Ended;
					}
				}
			}
			// touch canceled
			else if (t.phase == Touch.Phase.Abort)
			{
				if (data.phase != GestureData.Phase.Began && data.phase != GestureData.Phase.Move && data.phase != GestureData.Phase.Recognized)
					Warning("invalid gesture phase="+data.phase+" touch phase="+t.phase);

				// Recounting instead of decrementing keeps the count right whatever phase the
				// finger was in.
				data.phase = GestureData.Phase.Canceled;	
				CalculateActiveTouches();
			}
	    }
	    
	    public void ClearGestures()
	    {
			m_gestures.Clear();
	    }
	    
	    private void AddGesture(Gesture.Type type, Vector2 origin)
	    {
			Gesture g = new Gesture();
			g.type = type;
			g.x = (int)origin.x;
			g.y = (int)origin.y;
			g.value = 0;
			
			m_gestures.Add(g);
	    }
	    
	    private void AddGesture(Gesture.Type type, Vector2 origin, float value)
	    {
			Gesture g = new Gesture();
			g.type = type;
			g.x = (int)origin.x;
			g.y = (int)origin.y;
			g.value = value;
			
			m_gestures.Add(g);
	    }
	    
	    private void ResetGesture(GestureData g)
	    {
			g.phase = GestureData.Phase.None;
			g.startPos = Vector2.zero;
			g.currentPos = Vector2.zero;
			g.distance = 0;
			g.begunTime = 0;
	    }
	    
	    private void CalculateActiveTouches()
	    {
			m_numActiveTouches = 0;
			
			foreach (GestureData g in m_gestureDatas)
				if (g.phase == GestureData.Phase.Began || g.phase == GestureData.Phase.Move || g.phase == GestureData.Phase.Recognized)
					++m_numActiveTouches;
	    }
	    
		class GestureData
		{
			public enum Phase
			{
				None = 0,
				Began,
				Move,
				Ended,
				Recognized,
				Canceled
			}
			
			public Phase phase;
			public Vector2 startPos;
			public Vector2 currentPos;
			public float distance;
			public double begunTime;
		}
		
		private void Warning(string warning)
		{
		}
	}
}
