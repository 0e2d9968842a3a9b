/*
 * An analytics backend that receives named events, plus pause, quit and flush calls.
 */
namespace pellavel.stat
{
  public interface IStatisticsSystem
  {
    void OnPause( bool pause );
    void OnQuit();
    void FlushEvents();
    void SendEvent( string eventName, EventPropertyCollection properties );
  }
}
