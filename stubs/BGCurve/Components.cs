// Stand-in for BGCurve's components: the math over the curve on the same object, a cursor at a distance along it, and
// a mover that walks the cursor at a constant speed, reporting the control points it passes.
using System;
using UnityEngine;
using BansheeGz.BGSpline.Curve;

namespace BansheeGz.BGSpline.Components
{
	[RequireComponent(typeof(BGCurve))]
	public class BGCcMath : MonoBehaviour
	{
		/// <summary>Worked out from the curve's points on each read.</summary>
		public BGCurveBaseMath Math { get { return new BGCurveBaseMath(GetComponent<BGCurve>()); } }

		/// <summary>Length of the whole curve.</summary>
		public float GetDistance() { return Math.m_distance; }
	}

	[RequireComponent(typeof(BGCcMath))]
	public class BGCcCursor : MonoBehaviour
	{
		/// <summary>Distance along the curve from its first point.</summary>
		public float Distance { get; set; }

		public Vector3 CalculatePosition() { return GetComponent<BGCcMath>().Math.CalcPosition(Distance); }
	}

	[RequireComponent(typeof(BGCcCursor))]
	public class BGCcCursorChangeLinear : MonoBehaviour
	{
		public class PointReachedArgs : EventArgs
		{
			public int PointIndex { get; private set; }

			internal PointReachedArgs(int pointIndex) { PointIndex = pointIndex; }
		}

		public event EventHandler<PointReachedArgs> PointReached;

		public BGCurve Curve { get { return GetComponent<BGCurve>(); } }

		/// <summary>Distance per second; negative walks back to the start.</summary>
		public float Speed { get; set; }

		/// <summary>Set on reaching the end the cursor walks to.</summary>
		public bool Stopped { get; set; }

		/// <summary>Moves the cursor by Speed·dt, up to the end; then reports, in walking order, each point passed.</summary>
		void Update()
		{
			if (Stopped || Speed == 0f) return;
			var cursor = GetComponent<BGCcCursor>();
			var math = GetComponent<BGCcMath>().Math;
			float from = cursor.Distance, to = Mathf.Clamp(from + Speed * Time.deltaTime, 0f, math.m_distance);
			cursor.Distance = to;
			bool forward = Speed > 0f;
			if (forward ? to >= math.m_distance : to <= 0f) Stopped = true;
			int n = Curve.PointsCount;
			for (int k = 0; k < n; k++)
			{
				int i = forward ? k : n - 1 - k;
				float d = math.PointDistance(i);
				if ((forward ? from < d && d <= to : to <= d && d < from) && PointReached != null)
					PointReached(this, new PointReachedArgs(i));
			}
		}
	}
}
