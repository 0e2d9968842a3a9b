/*
 * Component exposing a serialized leaderboard ID through ILeaderboardParams; title and description
 * always return null.
 */
using UnityEngine;

namespace pellavel.social.unity
{
  public class PellaVelLeaderboard : MonoBehaviour, ILeaderboardParams
  {
    public string title { get { return null; } }
    public string description { get { return null; } }
    public string id { get { return _LeaderboardID; } }

    public string _LeaderboardID;
  }
}
