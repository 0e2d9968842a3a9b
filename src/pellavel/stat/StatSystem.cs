using System.Collections.Generic;

namespace pellavel.stat
{
  /// <summary>
  /// Hands every event to each added statistics system.
  /// </summary>
  public static class StatSystem
  {
    private static List<IStatisticsSystem> m_systems = new List<IStatisticsSystem>();

    /// <summary>
    /// Starts with no systems.
    /// </summary>
    public static void Init()
    {
      m_systems.Clear();
    }

    public static void AddSystem( IStatisticsSystem system )
    {
      m_systems.Add( system );
    }

    public static void SendEvent( string eventName, EventPropertyCollection properties )
    {
      foreach( var system in m_systems )
      {
        system.SendEvent( eventName, properties );
      }
    }
  }
}
