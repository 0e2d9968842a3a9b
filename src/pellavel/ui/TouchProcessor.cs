/*
 * Checks touch phases for each finger and records the accepted ones as Touch entries in a list
 * that callers read and clear. Each finger ID from 0 to 7 keeps its last phase. Begin is always
 * recorded and restarts the finger. Move, End and Abort are recorded only after a Begin or Move;
 * any other event is dropped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace pellavel.ui
{
  public class TouchProcessor
  {
    class TouchState
    {
      public Touch.Phase state;
    }

    /// <summary>
    /// TouchState is a class and array elements start null, so every slot is filled with a state
    /// set to None.
    /// </summary>
    public TouchProcessor()
    {
      for( int i = 0; i < m_touchStates.Length; i++ )
      {
        var ts = new TouchState();
        ResetTouchState( ref ts );
        m_touchStates[i] = ts;
      }
    }

    /// <summary>
    /// ToArray returns a copy, which stays valid after ClearTouches; entries accumulate across
    /// calls until ClearTouches is called.
    /// </summary>
    public Touch[] touches{ get{ return m_touches.ToArray(); } }
    public void ClearTouches(){ m_touches.Clear(); }
    /// <summary>
    /// Finger IDs outside 0 to MAX_TOUCHES - 1 are ignored.
    /// </summary>
    public void ProcessTouch( int fingerId, Touch.Phase phase, Vector2 position, float deltaTime )
    {
      if( fingerId < 0 || fingerId >= MAX_TOUCHES )
      {
        Warning( "invalid finger id=" + fingerId );
        return;
      }
      var ts = m_touchStates[fingerId];
      switch( phase )
      {
        case Touch.Phase.Begin:
         // A Begin arriving while a finger is in Begin or Move is still accepted, so the earlier
         // touch ends without an End or Abort entry.
         if( ts.state != Touch.Phase.End && ts.state != Touch.Phase.Abort && ts.state != Touch.Phase.None )
          {
            Warning( "invalid touch state=" + ts.state + " touch phase=" + phase );
          }
          AddTouch( fingerId, position, deltaTime, Touch.Phase.Begin );
          ResetTouchState( ref ts );
          ts.state = Touch.Phase.Begin;
          break;
        case Touch.Phase.Move:
          // Example: finger 2 gets Begin, Move, End, Move; the last Move finds state End and
          // records nothing.
          if( ts.state != Touch.Phase.Begin && ts.state != Touch.Phase.Move )
          {
            Warning( "invalid toush state=" + ts.state + " touch phase=" + phase );
          }
          else
          {
            AddTouch( fingerId, position, deltaTime, Touch.Phase.Move );
            ts.state = Touch.Phase.Move;
          }
          break;
        case Touch.Phase.End:
          if( ts.state != Touch.Phase.Begin && ts.state != Touch.Phase.Move )
          {
            Warning( "invalid toush state=" + ts.state + " touch phase=" + phase );
          }
          else
          {
            AddTouch( fingerId, position, deltaTime, Touch.Phase.End );
            ts.state = Touch.Phase.End;
          }
          break;
        case Touch.Phase.Abort:
          if( ts.state != Touch.Phase.Begin && ts.state != Touch.Phase.Move )
          {
            Warning( "invalid toush state=" + ts.state + " touch phase=" + phase );
          }
          else
          {
            AddTouch( fingerId, position, deltaTime, Touch.Phase.Abort );
            ts.state = Touch.Phase.Abort;
          }
          break;
      }
    }

    void AddTouch( int id, Vector2 pos, float deltaTime, Touch.Phase phase )
    {
      Touch t;
      t            = new Touch();
      t.id         = id;
      t.pos        = pos;
      t.deltaTime  = deltaTime;
      t.phase      = phase;
      m_touches.Add( t );
    }

    void ResetTouchState( ref TouchState ts )
    {
      ts.state = Touch.Phase.None;
    }

    void Warning( string message )
    {
    }

    /// <summary>
    /// MAX_TOUCHES bounds the finger IDs. The list capacity is only an initial size, and the list
    /// grows past it.
    /// </summary>
    const int MAX_TOUCHES        = 8;
    const int TOUCH_LIST_CAPCITY = 64;

    TouchState[] m_touchStates = new TouchState[MAX_TOUCHES];
    List<Touch>  m_touches    = new List<Touch>(TOUCH_LIST_CAPCITY);

  }
}
