/*
 * Pairs a position with a rotation and gives tolerance checks on position. It can be built from
 * Unity transforms, vectors or quaternions.
 */
namespace rpg.game
{
	using System;
	using System.Runtime.Serialization;

	[DataContract]
	public class Transformation : ITransformation
	{
		/// <summary>
		/// r is set to Rotation.ZERO because a default Rotation struct has w = 0, which is not the
		/// identity.
		/// </summary>
		public Transformation() { r = Rotation.ZERO; }

		public Transformation(Position pos) { p = pos; r =  Rotation.ZERO; }
		public Transformation(Position pos, Rotation rot) { p = pos; r = rot; }
		public Transformation(UnityEngine.Transform ut)
		{
			p = new Position(ut.position);
			r = new Rotation(ut.rotation);
		}
		public Transformation(UnityEngine.Vector3 pos, UnityEngine.Quaternion rot)
		{
			p = new Position(pos);
			r = new Rotation(rot);
		}

		public bool ShouldSerializer()
		{
			// Returns true whenever the rotation is not the identity; this is the same test as
			// !rotation.isZero.
			return r.x != 0 || r.y != 0 || r.z != 0 || r.w != 1;
		}

		[DataMember] private Position p;
		[DataMember] private Rotation r;

		public Position position { get { return p; } set { p = value; } }
		public Rotation rotation { get { return r; } set { r = value; } }

		public bool isZero { get { return position.isZero && rotation.isZero; } }

		Transformation ITransformation.asTransformation { get { return this; } }

		/// <summary>
		/// Each axis is checked on its own against delta, so this is a box test rather than a
		/// distance test. With delta 0.5, offsets of 0.4 on all three axes pass even though the
		/// straight-line distance is about 0.69.
		/// </summary>
		public bool IsSamePosition(ref Transformation t, float delta)
		{
			return Math.Abs(t.position.x - position.x) <= delta
				&& Math.Abs(t.position.z - position.z) <= delta
				&& Math.Abs(t.position.y - position.y) <= delta;
		}
		public bool IsSamePositionXZ(ref Transformation t, float delta)
		{
			// Height (y) is ignored, so points stacked vertically count as the same position.
			return Math.Abs(t.position.x - position.x) <= delta
				&& Math.Abs(t.position.z - position.z) <= delta;
		}
	}
}
