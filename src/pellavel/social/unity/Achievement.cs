/*
 * ScriptableObject asset that holds an achievement's ID, target value and Steam stat settings,
 * exposed read-only through the achievement interfaces; title and description always return null.
 */
using UnityEngine;

namespace pellavel.social.unity
{
  public class Achievement : ScriptableObject, IAchievementParams, IAchievementParams_Steam
  {
    public string id{ get{ return _AchievementID; } }
    public double value { get { return _AchievementValue; } }
    public string title { get { return null; } }
    public string description { get { return null; } }
    /// <summary>
    /// The Steam members are implemented explicitly, so they can only be reached through an
    /// IAchievementParams_Steam reference.
    /// </summary>
    SteamAchievementStatType IAchievementParams_Steam.statType { get { return _SteamStatType; } }
    string IAchievementParams_Steam.statID { get { return _SteamStatID; } }

    public string  _AchievementID;
    public double  _AchievementValue;
    public SteamAchievementStatType _SteamStatType;
    public string _SteamStatID;
  }
}
