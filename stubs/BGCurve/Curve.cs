// Stand-in for BGCurve's curve: control points (positions in the curve's space, custom fields per point) joined by
// straight sections, and the distance math over them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BansheeGz.BGSpline.Curve
{
	public class BGCurve : MonoBehaviour
	{
		[SerializeField] List<BGCurvePoint> _Points = new List<BGCurvePoint>();

		public BGCurvePointI[] Points { get { foreach (var p in _Points) p.m_curve = this; return _Points.ToArray(); } }

		public int PointsCount { get { return _Points.Count; } }

		public bool HasField(string name) { return _Points.Exists(p => p.fieldNames.Contains(name)); }

		/// <summary>Adds a control point at a position in the curve's space, with one custom field if named, as a prefab would hold it.</summary>
		public BGCurvePointI AddPoint(Vector3 positionLocal, string field = null, UnityEngine.Object value = null)
		{
			var p = new BGCurvePoint { positionLocal = positionLocal, m_curve = this };
			if (field != null) { p.fieldNames.Add(field); p.fieldValues.Add(value); }
			_Points.Add(p);
			return p;
		}
	}

	public interface BGCurvePointI
	{
		BGCurve Curve { get; }
		Vector3 PositionWorld { get; }
		T GetField<T>(string name);
	}

	[Serializable]
	public class BGCurvePoint : BGCurvePointI
	{
		public Vector3 positionLocal;
		public List<string> fieldNames = new List<string>();
		public List<UnityEngine.Object> fieldValues = new List<UnityEngine.Object>();
		[NonSerialized] internal BGCurve m_curve;

		public BGCurve Curve { get { return m_curve; } }

		public Vector3 PositionWorld { get { return m_curve.transform.localToWorldMatrix.MultiplyPoint3x4(positionLocal); } }

		/// <summary>The field's value; default when the point has no such field.</summary>
		public T GetField<T>(string name)
		{
			int i = fieldNames.IndexOf(name);
			return i < 0 ? default(T) : (T)(object)fieldValues[i];
		}
	}

	/// <summary>The sections between consecutive points of a curve, as it is when made.</summary>
	public class BGCurveBaseMath
	{
		public class SectionInfo
		{
			public float DistanceFromStartToOrigin { get; internal set; }
			internal Vector3 m_from, m_to;
			internal float m_length;
		}

		public List<SectionInfo> SectionInfos { get; } = new List<SectionInfo>();

		internal float m_distance;
		Vector3 m_start;

		internal BGCurveBaseMath(BGCurve curve)
		{
			var points = curve.Points;
			m_start = points.Length > 0 ? points[0].PositionWorld : curve.transform.position;
			for (int i = 0; i + 1 < points.Length; i++)
			{
				var s = new SectionInfo { DistanceFromStartToOrigin = m_distance, m_from = points[i].PositionWorld, m_to = points[i + 1].PositionWorld };
				s.m_length = Vector3.Distance(s.m_from, s.m_to);
				m_distance += s.m_length;
				SectionInfos.Add(s);
			}
		}

		/// <summary>Distance from the start to control point i.</summary>
		internal float PointDistance(int i) { return i < SectionInfos.Count ? SectionInfos[i].DistanceFromStartToOrigin : m_distance; }

		/// <summary>The point at that distance along the sections, clamped to the ends.</summary>
		internal Vector3 CalcPosition(float distance)
		{
			Vector3 pos = m_start;
			foreach (var s in SectionInfos)
			{
				pos = s.m_to;
				if (distance <= s.DistanceFromStartToOrigin + s.m_length)
					return s.m_length > 0f ? Vector3.Lerp(s.m_from, s.m_to, (distance - s.DistanceFromStartToOrigin) / s.m_length) : s.m_from;
			}
			return pos;
		}
	}
}
