using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using GalmeRel.Planes;
using VeltaZa.Math;

namespace GalmeRel {
	/// <summary>
	/// Six planes stored in a fixed order: right, left, bottom, top, far, near. A point is treated
	/// as inside a plane when its signed distance is positive, so every plane normal faces into the
	/// volume.
	/// </summary>
	[Serializable]
	[System.Diagnostics.DebuggerDisplay (
		"R:{m_planes[0]} L:{m_planes[1]} B:{m_planes[2]} T:{m_planes[3]} F:{m_planes[4]} N:{m_planes[5]} ")]
	public struct Frustum {
		/// <summary>
		/// Length of the plane array and of the distance array returned by IsPointInside.
		/// </summary>
		private const int MAX_PLANES = 6;

		private readonly Plane[] m_planes;

		/// <summary>
		/// Constructs a new instance of this structure.
		/// </summary>
		/// <param name="right">Reference to the right <see cref="T:GalmeRel.Planes.Plane"/> of this Frustum.</param><param name="left">Reference to the left <see cref="T:GalmeRel.Planes.Plane"/> of this Frustum.</param><param name="bottom">Reference to the bottom <see cref="T:GalmeRel.Planes.Plane"/> of this Frustum.</param><param name="top">Reference to the top <see cref="T:GalmeRel.Planes.Plane"/> of this Frustum.</param><param name="far">Reference to the far <see cref="T:GalmeRel.Planes.Plane"/> of this Frustum.</param><param name="near">Reference to the near <see cref="T:GalmeRel.Planes.Plane"/> of this Frustum.</param>
		public Frustum (ref Plane right, ref Plane left, ref Plane bottom, ref Plane top, ref Plane far, ref Plane near) {
			// The planes are copied into a fresh array, so later changes to the caller's variables
			// do not reach this frustum.
			this.m_planes = new Plane[] { right, left, bottom, top, far, near };
		}

		public static Frustum FromViewProjection (Float4x4 view, Float4x4 proj) {
			return FromViewProjection (ref view, ref proj);
		}

		/// <summary>
		/// Extracts the six clip planes from the combined view-projection matrix, using row-vector
		/// convention (view multiplied by proj). Each plane is the fourth column plus or minus one
		/// of the first three columns, then normalized so Distance returns true distances.
		/// </summary>
		public static Frustum FromViewProjection (ref Float4x4 view, ref Float4x4 proj) {
			Float4x4 f4;
			Float4x4.Multiply (ref view, ref proj, out f4);

			// Fourth column minus first column gives the right plane, which goes into slot 0.
			var num1 = f4.M14 - f4.M11;
			var num2 = f4.M24 - f4.M21;
			var num3 = f4.M34 - f4.M31;
			var num4 = f4.M44 - f4.M41;
			var plane1 = new Plane (num1, num2, num3, num4);
			plane1.Normalize ();

			// Fourth column plus first column gives the left plane.
			var num5 = f4.M14 + f4.M11;
			var num6 = f4.M24 + f4.M21;
			var num7 = f4.M34 + f4.M31;
			var num8 = f4.M44 + f4.M41;
			var plane2 = new Plane (num5, num6, num7, num8);
			plane2.Normalize ();

			// Fourth column plus second column gives the bottom plane.
			var num9 = f4.M14 + f4.M12;
			var num10 = f4.M24 + f4.M22;
			var num11 = f4.M34 + f4.M32;
			var num12 = f4.M44 + f4.M42;
			var plane3 = new Plane (num9, num10, num11, num12);
			plane3.Normalize ();

			// Fourth column minus second column gives the top plane.
			var num13 = f4.M14 - f4.M12;
			var num14 = f4.M24 - f4.M22;
			var num15 = f4.M34 - f4.M32;
			var num16 = f4.M44 - f4.M42;
			var plane4 = new Plane (num13, num14, num15, num16);
			plane4.Normalize ();

			// Fourth column minus third column gives the far plane.
			var num17 = f4.M14 - f4.M13;
			var num18 = f4.M24 - f4.M23;
			var num19 = f4.M34 - f4.M33;
			var num20 = f4.M44 - f4.M43;
			var plane5 = new Plane (num17, num18, num19, num20);
			plane5.Normalize ();

			// Fourth column plus third column gives the near plane. This assumes the projection
			// maps depth to the range -w..w; with a 0..w depth range this plane sits differently.
			var num21 = f4.M14 + f4.M13;
			var num22 = f4.M24 + f4.M23;
			var num23 = f4.M34 + f4.M33;
			var num24 = f4.M44 + f4.M43;
			var plane6 = new Plane (num21, num22, num23, num24);
			plane6.Normalize ();

			return new Frustum (ref plane1, ref plane2, ref plane3, ref plane4, ref plane5, ref plane6);
		}

		/// <summary>
		/// Returns a copy of one of the planes of this structure.
		/// </summary>
		/// <param name="frustumPlane">One of the values of the <see cref="T:GalmeRel.Planes.FrustumPlane"/> enum.</param><returns>A copy of one of the planes of this structure.</returns>
		public Plane GetPlane (FrustumPlane frustumPlane) {
			// Relies on the FrustumPlane enum values matching the storage order; an out-of-range
			// value throws IndexOutOfRangeException. Plane is a struct, so the caller gets a copy.
			return this.m_planes [(int)frustumPlane];
		}

		/// <summary>
		/// Returns the relation between a <see cref="T:GalmeRel.Float3"/> (representing a point) and this Frustum.
		/// </summary>
		/// <returns>
		/// <see cref="T:GalmeRel.ContainmentType.Disjoint"/> : If the 3D point is outside the Frustum. <see cref="T:GalmeRel.ContainmentType.Contains"/> : If the 3D vertex is inside the Frustum. <see cref="T:GalmeRel.ContainmentType.Intersects"/> : If the point is on the edge of the Frustum.
		/// </returns>
		/// <param name="point">The point to test.</param>
		public ContainmentType Contains (Float3 point) {
			// Counts the planes whose positive side holds the point. A point behind any plane is
			// Disjoint, and one lying on a plane yields Intersects.
			int num = 0;
			for (int index = 0; index < 6; ++index) {
				float distance = this.m_planes [index].Distance (point);
				if (distance < 0)
					return ContainmentType.Disjoint;
				if (distance > 0)
					++num;
			}
			switch (num) {
			case 6:
				return ContainmentType.Contains;
			default:
				return ContainmentType.Intersects;
			}
		}

		/// <summary>
		/// Returns the relation between a <see cref="T:GalmeRel.BoundingSphere"/> and this Frustum.
		/// </summary>
		/// <returns>
		/// <see cref="T:GalmeRel.ContainmentType.Disjoint"/> : If the BoundingSphere is outside the Frustum. <see cref="T:GalmeRel.ContainmentType.Contains"/> : If the BoundingSphere is inside the Frustum. <see cref="T:GalmeRel.ContainmentType.Intersects"/> : If the BoundingSphere is on the edge of the Frustum.
		/// </returns>
		/// <param name="bs">The BoundingSphere to test.</param>
		public ContainmentType Contains (BoundingSphere bs) {
			var num = 0;
			for (int index = 0; index < 6; ++index) {
				float num2 = this.m_planes [index].Distance (bs.Center);
				// If the center lies at least one radius behind any plane, the whole sphere is
				// outside. Touching exactly at the boundary counts as Disjoint.
				if (num2 <= -bs.Radius)
					return ContainmentType.Disjoint;
				// The sphere is fully inside a plane only when its center is at least one radius
				// in front of it.
				if (num2 >= bs.Radius)
					++num;
			}
			if (num != 6)
				return ContainmentType.Intersects;
			return ContainmentType.Contains;
		}

		/// <summary>
		/// Returns the relation between a <see cref="T:GalmeRel.BoundingBox"/> and this Frustum.
		/// </summary>
		/// <returns>
		/// <see cref="T:GalmeRel.ContainmentType.Disjoint"/> : If the BoundingBox is outside the Frustum. <see cref="T:GalmeRel.ContainmentType.Contains"/> : If the BoundingBox is inside the Frustum. <see cref="T:GalmeRel.ContainmentType.Intersects"/> : If the BoundingBox is on the edge of the Frustum.
		/// </returns>
		/// <param name="bb">The BoundingBox to test.</param>
		public ContainmentType Contains (BoundingBoxN<Float3> bb) {
			// Every corner of the box is tested.
			int num = 0;
			Float3[] corners = bb.GetCorners ();
			for (int index = 0; index < corners.Length; ++index) {
				float[] backDistances;
				if (this.IsPointInside (corners [index], out backDistances)) {
					++num;
				}
			}
			if (num == corners.Length)
				return ContainmentType.Contains;
			// Reports Disjoint when every corner lies behind one and the same plane.
			return this.AreBehindOnePlane (corners) ? ContainmentType.Disjoint : ContainmentType.Intersects;
		}

		/// <summary>
		/// Returns whether two bounding volumes are intersecting.
		/// </summary>
		/// <returns>
		/// True if the bounding volumes are intersecting; False otherwise.
		/// </returns>
		/// <param name="bs">The BoundingSphere object to test.</param>
		public bool Intersects (BoundingSphere bs) {
			for (int index = 0; index < 6; ++index) {
				if (this.m_planes [index].Distance (bs.Center) <= -bs.Radius)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Returns whether two bounding volumes are intersecting.
		/// </summary>
		/// <returns>
		/// True if the bounding volumes are intersecting; False otherwise.
		/// </returns>
		/// <param name="bb">The BoundingBox object to test.</param>
		public bool Intersects (BoundingBoxN<Float3> bb) {
			// A hit on the box center alone is enough to return true, even when no tested corner
			// is inside.
			bool flag = false;
			Float3[] corners = bb.GetCorners ();
			float[] backDistances;
			if (this.IsPointInside (bb.GetCenter (), out backDistances)) {
				flag = true;
			}
			for (int index = 0; index < corners.Length; ++index) {
				float[] dist;
				if (this.IsPointInside (corners [index], out dist)) {
					flag = true;
					break;
				}
			}
			// With no point inside, the box is out only when every corner lies behind one and the
			// same plane.
			if (!flag)
				flag = !this.AreBehindOnePlane (corners);
			return flag;
		}

		/// <summary>
		/// Whether every one of the points lies behind one and the same plane.
		/// </summary>
		private bool AreBehindOnePlane (Float3[] points) {
			foreach (Plane plane in this.m_planes) {
				bool behind = true;
				foreach (Float3 point in points)
					behind &= plane.Distance (point) < 0;
				if (behind)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Determines if a given <see cref="T:GalmeRel.Float3"/> is inside the <see cref="T:GalmeRel.Frustum"/>.
		/// </summary>
		public bool IsPointInside (Float3 point, out float[] distances) {
			// The distance array is always six long. Entries after the first failing plane keep
			// their default value of 0.
			distances = new float[MAX_PLANES];
			for (int index = 0; index < MAX_PLANES; ++index) {
				var dist = this.m_planes [index].Distance (point);
				distances [index] = dist;
				// A point lying exactly on a plane counts as outside here, while Contains(Float3)
				// answers Intersects for it.
				if (dist <= 0) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Narrows that frustum in order to encapsule the provided bounding box as close as possible.
		/// </summary>
		/// <param name="bb">Bounding box that must be encapsuled.</param>
		public void Narrow (BoundingBoxN<Float3> bb) {
			Narrow (ref bb);
		}

		/// <summary>
		/// Narrows that frustum in order to encapsule the provided bounding box as close as possible.
		/// </summary>
		/// <param name="bb">Bounding box that must be encapsuled.</param>
		public void Narrow (ref BoundingBoxN<Float3> bb) {
			// Only the four side planes are refit around the box corners; the near and far planes
			// stay unchanged. Because this is a struct method that writes into the shared plane
			// array, copies of this Frustum made by plain assignment also see the change. Use
			// Clone to get an independent copy.
			Float3[] corners = bb.GetCorners ();
			// The local names are swapped relative to storage (slot 0 holds right, slot 2 holds
			// bottom). Each pair is passed in together and written back to the same slots it came
			// from.
			Plane newLeft 	= this.m_planes [0];
			Plane newRight 	= this.m_planes [1];
			Plane newTop 	= this.m_planes [2];
			Plane newBottom = this.m_planes [3];
			Plane.AdjacentIsoscelesPlanes (corners, newLeft, newRight, out newLeft, out newRight);
			Plane.AdjacentIsoscelesPlanes (corners, newTop, newBottom, out newTop, out newBottom);
			this.m_planes [0] = newLeft;
			this.m_planes [1] = newRight;
			this.m_planes [2] = newTop;
			this.m_planes [3] = newBottom;
		}

		/// <summary>
		/// Performs a deep copy of this structure in another one that is a clone of this.
		/// </summary>
		/// <returns>A new and independent Frustum object.</returns>
		public Frustum Clone () {
			// Clone builds a new plane array, unlike plain assignment, which shares the array.
			Plane right = GetPlane (FrustumPlane.Right);
			Plane left = GetPlane (FrustumPlane.Left);
			Plane bottom = GetPlane (FrustumPlane.Bottom);
			Plane top = GetPlane (FrustumPlane.Top);
			Plane far = GetPlane (FrustumPlane.Far);
			Plane near = GetPlane (FrustumPlane.Near);
			return new Frustum (ref right, ref left, ref bottom, ref top, ref far, ref near);
		}
	}
}
