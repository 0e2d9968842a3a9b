/*
 * Queues actions from any thread and runs them on whichever thread calls Run. Enqueueing and
 * draining share a lock on the list. A volatile flag lets Run return early without taking the lock
 * when nothing is queued.
 */
using System.Collections.Generic;

using UnityEngine;

namespace pellavel.unity
{
  public static class ThreadHelper
  {
    public static void RunOnGameThread( System.Action action )
    {
      if( action == null )
      {
        return;
      }

      lock( m_queue )
      {
        m_queue.Add( action );
        m_queueEmpty = false;
      }
    }

    public static void Run()
    {
      if( m_queueEmpty )
      {
        return;
      }

      // The batch is copied out and cleared under the lock, then invoked outside it, so actions
      // can queue more work without blocking; that work runs on the next Run.
      var queue = new List<System.Action>();
      lock( m_queue )
      {
        queue.AddRange( m_queue );
        m_queue.Clear();
        m_queueEmpty = true;
      }

      foreach( var a in queue )
      {
        // An exception from one action stops the rest of this batch, which has already been
        // removed from the queue.
        a.Invoke();
      }
    }

    static List<System.Action>  m_queue = new List<System.Action>();
    static volatile bool        m_queueEmpty = true;
  }

}
