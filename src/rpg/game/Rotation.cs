/*
 * A quaternion rotation stored as four serialisable floats, convertible to and from Unity's
 * Quaternion. The identity rotation (0,0,0,1) plays the role of "no rotation" for both ZERO and
 * isZero.
 */
namespace rpg.game
{
	using System;
	using System.Runtime.Serialization;
	using System.ComponentModel;

	[DataContract]
	public struct Rotation
	{
		[DataMember] public float x;
		[DataMember] public float y;
		[DataMember] public float z;
		/// <summary>
		/// w defaults to 1, the identity value, rather than 0.
		/// </summary>
		[DataMember, DefaultValue(1f)] public float w;

		public static readonly Rotation ZERO = new Rotation(0,0,0,1);

		public Rotation(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}
		public Rotation(UnityEngine.Quaternion q)
		{
			this.x = q.x;
			this.y = q.y;
			this.z = q.z;
			this.w = q.w;
		}

		/// <summary>
		/// The test is exact float equality against the identity.
		/// </summary>
		public bool isZero { get { return x == 0 && y == 0 && z == 0 && w == 1; } }

		/// <summary>
		/// Angles are in radians, as Math.Sin and Math.Cos require, and are halved for the
		/// quaternion. For example, eulerY = π with the others 0 gives sy = 1, cz = cx = 1, and cy,
		/// sx, sz = 0. That yields x = 0, y = 1, z = 0, w = 0, a half turn about Y.
		/// </summary>
		public static Rotation FromEuler(float eulerX, float eulerY, float eulerZ)
		{
			var sx = (float)Math.Sin(eulerX * 0.5f);
			var sy = (float)Math.Sin(eulerY * 0.5f);
			var sz = (float)Math.Sin(eulerZ * 0.5f);
			var cx = (float)Math.Cos(eulerX * 0.5f);
			var cy = (float)Math.Cos(eulerY * 0.5f);
			var cz = (float)Math.Cos(eulerZ * 0.5f);
			var cycz = cy * cz;
			var sysz = sy * sz;

			Rotation q;
			q.w = cycz * cx - sysz * sx;
			q.x = cycz * sx + sysz * cx;
			q.y = sy * cz * cx + cy * sz * sx;
			q.z = cy * sz * cx - sy * cz * sx;
			return q;
		}

		public UnityEngine.Quaternion asQuaternion { get { return new UnityEngine.Quaternion(x, y, z, w); } }
	}
}
