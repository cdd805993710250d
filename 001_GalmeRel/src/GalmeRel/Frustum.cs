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
			Float4x4 viewProjection;
			Float4x4.Multiply (ref view, ref proj, out viewProjection);

			// Fourth column minus first column gives the right plane, which goes into slot 0.
			var right = new Plane (viewProjection.M14 - viewProjection.M11,
				viewProjection.M24 - viewProjection.M21,
				viewProjection.M34 - viewProjection.M31,
				viewProjection.M44 - viewProjection.M41);
			right.Normalize ();

			// Fourth column plus first column gives the left plane.
			var left = new Plane (viewProjection.M14 + viewProjection.M11,
				viewProjection.M24 + viewProjection.M21,
				viewProjection.M34 + viewProjection.M31,
				viewProjection.M44 + viewProjection.M41);
			left.Normalize ();

			// Fourth column plus second column gives the bottom plane.
			var bottom = new Plane (viewProjection.M14 + viewProjection.M12,
				viewProjection.M24 + viewProjection.M22,
				viewProjection.M34 + viewProjection.M32,
				viewProjection.M44 + viewProjection.M42);
			bottom.Normalize ();

			// Fourth column minus second column gives the top plane.
			var top = new Plane (viewProjection.M14 - viewProjection.M12,
				viewProjection.M24 - viewProjection.M22,
				viewProjection.M34 - viewProjection.M32,
				viewProjection.M44 - viewProjection.M42);
			top.Normalize ();

			// Fourth column minus third column gives the far plane.
			var far = new Plane (viewProjection.M14 - viewProjection.M13,
				viewProjection.M24 - viewProjection.M23,
				viewProjection.M34 - viewProjection.M33,
				viewProjection.M44 - viewProjection.M43);
			far.Normalize ();

			// Fourth column plus third column gives the near plane. This assumes the projection
			// maps depth to the range -w..w; with a 0..w depth range this plane sits differently.
			var near = new Plane (viewProjection.M14 + viewProjection.M13,
				viewProjection.M24 + viewProjection.M23,
				viewProjection.M34 + viewProjection.M33,
				viewProjection.M44 + viewProjection.M43);
			near.Normalize ();

			return new Frustum (ref right, ref left, ref bottom, ref top, ref far, ref near);
		}

		/// <summary>
		/// Returns a copy of one of the planes of this structure.
		/// </summary>
		/// <param name="frustumPlane">One of the values of the <see cref="T:VeltaZa.Math.FrustumPlane"/> enum.</param><returns>A copy of one of the planes of this structure.</returns>
		public Plane GetPlane (FrustumPlane frustumPlane) {
			// Relies on the FrustumPlane enum values matching the storage order; an out-of-range
			// value throws IndexOutOfRangeException. Plane is a struct, so the caller gets a copy.
			return this.m_planes [(int)frustumPlane];
		}

		/// <summary>
		/// Returns the relation between a <see cref="T:GalmeRel.Float3"/> (representing a point) and this Frustum.
		/// </summary>
		/// <returns>
		/// <see cref="T:VeltaZa.Math.ContainmentType.Disjoint"/> : If the 3D point is outside the Frustum. <see cref="T:VeltaZa.Math.ContainmentType.Contains"/> : If the 3D vertex is inside the Frustum. <see cref="T:VeltaZa.Math.ContainmentType.Intersects"/> : If the point is on the edge of the Frustum.
		/// </returns>
		/// <param name="point">The point to test.</param>
		public ContainmentType Contains (Float3 point) {
			// Counts the planes whose positive side holds the point. A point behind any plane is
			// Disjoint, and one lying on a plane yields Intersects.
			int insideCount = 0;
			for (int index = 0; index < MAX_PLANES; ++index) {
				float distance = this.m_planes [index].Distance (point);
				if (distance < 0)
					return ContainmentType.Disjoint;
				if (distance > 0)
					++insideCount;
			}
			switch (insideCount) {
			case MAX_PLANES:
				return ContainmentType.Contains;
			default:
				return ContainmentType.Intersects;
			}
		}

		/// <summary>
		/// Returns the relation between a <see cref="T:GalmeRel.BoundingSphere"/> and this Frustum.
		/// </summary>
		/// <returns>
		/// <see cref="T:VeltaZa.Math.ContainmentType.Disjoint"/> : If the BoundingSphere is outside the Frustum. <see cref="T:VeltaZa.Math.ContainmentType.Contains"/> : If the BoundingSphere is inside the Frustum. <see cref="T:VeltaZa.Math.ContainmentType.Intersects"/> : If the BoundingSphere is on the edge of the Frustum.
		/// </returns>
		/// <param name="bs">The BoundingSphere to test.</param>
		public ContainmentType Contains (BoundingSphere bs) {
			var insideCount = 0;
			for (int index = 0; index < MAX_PLANES; ++index) {
				float distance = this.m_planes [index].Distance (bs.Center);
				// If the center lies at least one radius behind any plane, the whole sphere is
				// outside. Touching exactly at the boundary counts as Disjoint.
				if (distance <= -bs.Radius)
					return ContainmentType.Disjoint;
				// The sphere is fully inside a plane only when its center is at least one radius
				// in front of it.
				if (distance >= bs.Radius)
					++insideCount;
			}
			if (insideCount != MAX_PLANES)
				return ContainmentType.Intersects;
			return ContainmentType.Contains;
		}

		/// <summary>
		/// Returns the relation between a <see cref="T:GalmeRel.BoundingBoxN`1"/> and this Frustum.
		/// </summary>
		/// <returns>
		/// <see cref="T:VeltaZa.Math.ContainmentType.Disjoint"/> : If the BoundingBox is outside the Frustum. <see cref="T:VeltaZa.Math.ContainmentType.Contains"/> : If the BoundingBox is inside the Frustum. <see cref="T:VeltaZa.Math.ContainmentType.Intersects"/> : If the BoundingBox is on the edge of the Frustum.
		/// </returns>
		/// <param name="bb">The BoundingBox to test.</param>
		public ContainmentType Contains (BoundingBoxN<Float3> bb) {
			// Every corner of the box is tested.
			int insideCount = 0;
			Float3[] corners = bb.GetCorners ();
			for (int index = 0; index < corners.Length; ++index) {
				float[] backDistances;
				if (this.IsPointInside (corners [index], out backDistances)) {
					++insideCount;
				}
			}
			if (insideCount == corners.Length)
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
			for (int index = 0; index < MAX_PLANES; ++index) {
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
			bool intersects = false;
			Float3[] corners = bb.GetCorners ();
			float[] backDistances;
			if (this.IsPointInside (bb.GetCenter (), out backDistances)) {
				intersects = true;
			}
			for (int index = 0; index < corners.Length; ++index) {
				float[] dist;
				if (this.IsPointInside (corners [index], out dist)) {
					intersects = true;
					break;
				}
			}
			// With no point inside, the box is out only when every corner lies behind one and the
			// same plane.
			if (!intersects)
				intersects = !this.AreBehindOnePlane (corners);
			return intersects;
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
			Plane newRight 	= this.m_planes [0];
			Plane newLeft 	= this.m_planes [1];
			Plane newBottom = this.m_planes [2];
			Plane newTop 	= this.m_planes [3];
			Plane.AdjacentIsoscelesPlanes (corners, newRight, newLeft, out newRight, out newLeft);
			Plane.AdjacentIsoscelesPlanes (corners, newBottom, newTop, out newBottom, out newTop);
			this.m_planes [0] = newRight;
			this.m_planes [1] = newLeft;
			this.m_planes [2] = newBottom;
			this.m_planes [3] = newTop;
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
