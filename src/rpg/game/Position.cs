/*
 * Serializable three-float point with Unity Vector3 conversions and basic vector math. ZERO is the
 * default struct value, with all components 0.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

namespace rpg.game
{
	[DataContract]
	public struct Position
	{
		public static readonly Position ZERO = new Position();

		[DataMember]
		public float x;

		[DataMember]
		public float y;

		[DataMember]
		public float z;

		public Position(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Position(Vector3 v)
		{
			this.x = v.x;
			this.y = v.y;
			this.z = v.z;
		}

		public bool isZero
		{
			get
			{
				// Uses exact comparison, so tiny nonzero components count as nonzero.
				return x == 0f && y == 0f && z == 0f;
			}
		}

		public static Position operator -(Position p1, Position p2)
		{
			return new Position(p1.x - p2.x, p1.y - p2.y, p1.z - p2.z);
		}

		public static Position operator *(Position p1, float v)
		{
			return new Position(p1.x * v, p1.y * v, p1.z * v);
		}

		public Position normalized
		{
			get
			{
				// For a zero-length position this divides by zero, so the components become
				// infinities or NaN.
				float lenInv = 1f / length;
				return new Position(x * lenInv, y * lenInv, z * lenInv);
			}
		}

		public float length
		{
			get
			{
				return (float)Math.Sqrt(x * x + y * y + z * z);
			}
		}

		public Vector3 asVector
		{
			get
			{
				return new Vector3(x, y, z);
			}
		}

		public void Set(Vector3 v)
		{
			x = v.x;
			y = v.y;
			z = v.z;
		}
	}
}
