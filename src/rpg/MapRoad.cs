/*
 * Moves a hero marker along a spline road between two map levels. Awake takes the distance math,
 * cursor and linear-movement components from the same GameObject, so they must be present before
 * any other member is used. Reset picks the start end and the direction from the level being left.
 * The movement component then advances the cursor while callers poll arrived and GetPosition. Each
 * point the movement reaches is passed on through onUnexpectedPoint.
 */
using System;
using UnityEngine;
using BansheeGz.BGSpline.Components;
using BansheeGz.BGSpline.Curve;

namespace rpg
{
    public class MapRoad : MonoBehaviour
    {
        [SerializeField]
        private MapLevel _Level1;
        [SerializeField]
        private MapLevel _Level2;

        BGCcMath m_math;
        BGCcCursor m_cursor;
        BGCcCursorChangeLinear m_linear;

        public MapLevel level1 { get { return _Level1; } }

        public MapLevel level2 { get { return _Level2; } }

        public float distance { get { return m_math.GetDistance(); } }

        public event Action<BGCurvePointI, int> onUnexpectedPoint;

        public bool arrived {  get { return m_linear.Stopped; } }

        public BGCurve curve { get { return m_linear.Curve; } }

        private void Awake()
        {
            m_math = GetComponent<BGCcMath>();
            m_cursor = GetComponent<BGCcCursor>();
            m_linear = GetComponent<BGCcCursorChangeLinear>();
            // Subscriber exceptions are caught and dropped, so a failing handler cannot escape
            // into the movement update that raised the event.
            m_linear.PointReached += (object sender, BGCcCursorChangeLinear.PointReachedArgs e) => 
            {
                try
                {
                    if (onUnexpectedPoint != null)
                        onUnexpectedPoint(m_linear.Curve.Points[e.PointIndex], e.PointIndex);
                }
                catch { }
            };
        }

        /// <summary>
        /// Leaving level1 starts at distance zero with positive speed. Leaving level2 starts at the
        /// full curve length with negated speed, so the cursor runs back toward level1. Any other
        /// level stops movement. A valid pointIndex then replaces only the start distance with that
        /// section's origin distance and keeps the chosen speed; for example, index 2 starts at the
        /// beginning of the third section.
        /// </summary>
        public void Reset(MapLevel from, int pointIndex = -1)
        {
            if (_Level1 == from)
            {
                m_cursor.Distance = 0;
                m_linear.Speed = GlobalParams.wordlMap.heroSpeed;
                m_linear.Stopped = false;
            }
            else if (_Level2 == from)
            {
                m_cursor.Distance = m_math.GetDistance();
                m_linear.Speed = -GlobalParams.wordlMap.heroSpeed;
                m_linear.Stopped = false;
            }
            else
            {
                m_linear.Speed = 0;
                m_linear.Stopped = true;
            }

            if (pointIndex >= 0 && pointIndex < m_math.Math.SectionInfos.Count)
            {
                BGCurveBaseMath.SectionInfo point = m_math.Math.SectionInfos [pointIndex];
                m_cursor.Distance = point.DistanceFromStartToOrigin;
            } 
        }

        public void Stop()
        {
            m_linear.Stopped = true;
        }

        public Vector3 GetPosition()
        {
            return m_cursor.CalculatePosition();
        }

        public Vector3 GetPosition(int pointIndex)
        {
            if (m_linear.Curve.PointsCount == 0) return transform.position;

            // An index outside the point range falls back to the first point instead of throwing.
            BGCurvePointI p = (pointIndex >= 0 && pointIndex < m_linear.Curve.PointsCount) ? m_linear.Curve.Points[pointIndex] : m_linear.Curve.Points[0];
            return p.PositionWorld;
        }

        public BGCurvePointI GetPoint(int pointIndex)
        {
            return (pointIndex >= 0 && pointIndex < m_linear.Curve.PointsCount) ? m_linear.Curve.Points[pointIndex] : m_linear.Curve.Points[0];
        }

        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }
    }
}
