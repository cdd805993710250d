using System;
using System.Diagnostics;

namespace VeltaZa.Math {
    [Serializable, DebuggerDisplay("R:{m_planes[0]} L:{m_planes[1]} B:{m_planes[2]} T:{m_planes[3]} F:{m_planes[4]} N:{m_planes[5]} ")]
    public struct Frustum {

        #region Private members

        private const int MAX_PLANES = 6;
        /// <summary>
        /// The field is readonly but the array is shared: copying this struct copies only the
        /// reference, so Narrow on one copy changes every copy.
        /// </summary>
        private readonly Plane[] m_planes;

        #endregion

        public Frustum(ref Plane right, ref Plane left, ref Plane bottom,
                       ref Plane top, ref Plane far, ref Plane near) {
            m_planes = new Plane[] { right, left, bottom, top, far, near };
        }

        /// <summary>
        /// Copies the matrices so they can be passed by reference to the overload below.
        /// </summary>
        public static Frustum FromViewProjection(Float4x4 view, Float4x4 proj) {
            return FromViewProjection(ref view, ref proj);
        }

        /// <summary>
        /// Builds the six planes from the combined view-projection matrix. Each plane is the fourth
        /// column plus or minus one of the first three, so the matrices are taken as row-vector
        /// style, with view applied before projection.
        /// </summary>
        public static Frustum FromViewProjection(ref Float4x4 view, ref Float4x4 proj) {
            Float4x4 viewProj;
            Float4x4.Multiply(ref view, ref proj, out viewProj);

            // Right plane is column 4 minus column 1; the left plane below uses the sum.
            // Bottom/top use column 2 and far/near column 3 the same way.
            Plane rp; rp.Normal.X = viewProj.M14 - viewProj.M11;
            rp.Normal.Y = viewProj.M24 - viewProj.M21;
            rp.Normal.Z = viewProj.M34 - viewProj.M31;
            rp.D = viewProj.M44 - viewProj.M41;
            // Dividing normal and D by the normal's length makes Distance a true signed distance,
            // which the sphere radius tests rely on. A zero-length normal gives float infinity or
            // NaN, not an exception.
            float length = (float)System.Math.Sqrt((rp.Normal.X * rp.Normal.X) +
                            (rp.Normal.Y * rp.Normal.Y) + (rp.Normal.Z * rp.Normal.Z));
            rp.Normal.X /= length; rp.Normal.Y /= length; rp.Normal.Z /= length;
            rp.D /= length;

            Plane lp; lp.Normal.X = viewProj.M14 + viewProj.M11;
            lp.Normal.Y = viewProj.M24 + viewProj.M21;
            lp.Normal.Z = viewProj.M34 + viewProj.M31;
            lp.D = viewProj.M44 + viewProj.M41;
            length = (float)System.Math.Sqrt((lp.Normal.X * lp.Normal.X) +
                     (lp.Normal.Y * lp.Normal.Y) + (lp.Normal.Z * lp.Normal.Z));
            lp.Normal.X /= length; lp.Normal.Y /= length; lp.Normal.Z /= length;
            lp.D /= length;

            Plane bp; bp.Normal.X = viewProj.M14 + viewProj.M12;
            bp.Normal.Y = viewProj.M24 + viewProj.M22;
            bp.Normal.Z = viewProj.M34 + viewProj.M32;
            bp.D = viewProj.M44 + viewProj.M42;
            length = (float)System.Math.Sqrt((bp.Normal.X * bp.Normal.X) +
                     (bp.Normal.Y * bp.Normal.Y) + (bp.Normal.Z * bp.Normal.Z));
            bp.Normal.X /= length; bp.Normal.Y /= length; bp.Normal.Z /= length;
            bp.D /= length;

            Plane tp; tp.Normal.X = viewProj.M14 - viewProj.M12;
            tp.Normal.Y = viewProj.M24 - viewProj.M22;
            tp.Normal.Z = viewProj.M34 - viewProj.M32;
            tp.D = viewProj.M44 - viewProj.M42;
            length = (float)System.Math.Sqrt((tp.Normal.X * tp.Normal.X) +
                     (tp.Normal.Y * tp.Normal.Y) + (tp.Normal.Z * tp.Normal.Z));
            tp.Normal.X /= length; tp.Normal.Y /= length; tp.Normal.Z /= length;
            tp.D /= length;

            Plane fp; fp.Normal.X = viewProj.M14 - viewProj.M13;
            fp.Normal.Y = viewProj.M24 - viewProj.M23;
            fp.Normal.Z = viewProj.M34 - viewProj.M33;
            fp.D = viewProj.M44 - viewProj.M43;
            length = (float)System.Math.Sqrt((fp.Normal.X * fp.Normal.X) +
                     (fp.Normal.Y * fp.Normal.Y) + (fp.Normal.Z * fp.Normal.Z));
            fp.Normal.X /= length; fp.Normal.Y /= length; fp.Normal.Z /= length;
            fp.D /= length;
            
            Plane np; np.Normal.X = viewProj.M14 + viewProj.M13;
            np.Normal.Y = viewProj.M24 + viewProj.M23;
            np.Normal.Z = viewProj.M34 + viewProj.M33;
            np.D = viewProj.M44 + viewProj.M43;
            length = (float)System.Math.Sqrt((np.Normal.X * np.Normal.X) +
                     (np.Normal.Y * np.Normal.Y) + (np.Normal.Z * np.Normal.Z));
            np.Normal.X /= length; np.Normal.Y /= length; np.Normal.Z /= length;
            np.D /= length;

            // Array order is right, left, bottom, top, far, near; GetPlane, Narrow and the
            // DebuggerDisplay all index by this order.
            return new Frustum(ref rp, ref lp, ref bp, ref tp, ref fp, ref np);
        }

        public Plane GetPlane(FrustumPlane frustumPlane) {
            // The enum value is used directly as the array index; an undefined value throws
            // IndexOutOfRangeException.
            return m_planes[(int)frustumPlane];
        }

        public ContainmentType Contains(Float3 point) {
            int i = 0;
            // Counts planes the point is in front of. Behind any plane gives Disjoint, in front of
            // all six gives Contains, and lying on a plane gives Intersects.
            foreach (Plane p in m_planes) {
                float dist = p.Distance(point);
                if (dist < 0) return ContainmentType.Disjoint;
                if (dist > 0) i++;
            }

            switch (i) {
                case MAX_PLANES: return ContainmentType.Contains;
                default: return ContainmentType.Intersects;
            }
        }

        public ContainmentType Contains(BoundingSphere bs) {
            int i = 0;
            
            for (int p = 0; p < MAX_PLANES; p++) {
                float dist = m_planes[p].Distance(bs.Center);
                // The whole sphere lies behind this plane, so no later plane can change the
                // result.
                if ((dist <= -bs.Radius)) return ContainmentType.Disjoint;
                else if (dist >= bs.Radius) i++;
            }

            if (i == MAX_PLANES) return ContainmentType.Contains;
            return ContainmentType.Intersects;
        }

        public ContainmentType Contains(BoundingBox bb) {
            int i = 0; float[] distances;
            Float3[] points = bb.GetCorners();

            for (int p = 0; p < points.Length; p++) {
                if (IsPointInside(points[p], out distances)) 
                    i++;
            }

            if (i == points.Length) return ContainmentType.Contains;
            // Disjoint when every corner lies behind one and the same plane.
            return AreBehindOnePlane(points) ? ContainmentType.Disjoint : ContainmentType.Intersects;
        }

        /// <summary>
        /// Determines whether the bounding sphere intersects or collides the frustum.
        /// </summary>
        /// <param name="bs">The bounding sphere.</param>
        /// <returns>True if intersects or false otherwise.</returns>
        public bool Intersects(BoundingSphere bs) {
            // Same early-out as the sphere Contains: fully behind any one plane means no overlap.
            for (int p = 0; p < MAX_PLANES; p++)
                if (m_planes[p].Distance(bs.Center) <= -bs.Radius) return false;
            return true;
        }

        /// <summary>
        /// Determines whether the BB intersects or collides the frustum.
        /// Based on "Optimized frustum culling" article from flipcode.com
        /// http://www.flipcode.com/articles/article_frustumculling.shtml
        /// </summary>
        /// <param name="bb">The BB.</param>
        /// <returns>True if intersects or false otherwise.</returns>
        public bool Intersects(BoundingBox bb) {
            bool isInside = false; float[] distances;
            Float3[] points = bb.GetCorners();

            //check first the center
            if (IsPointInside(bb.GetCenter(), out distances)) isInside = true;
            //then check the corners of the BB one by one
            for (int p = 0; p < points.Length; p++) {
                // As soon as one corner is inside, the box overlaps.
                if (IsPointInside(points[p], out distances)) {
                    isInside = true; break;
                }
            }

            // No tested point was inside. The box still counts as overlapping unless every corner
            // lies behind one and the same plane.
            if (!isInside) isInside = !AreBehindOnePlane(points);
            return isInside;
        }

        /// <summary>
        /// Whether every one of the points lies behind one and the same plane.
        /// </summary>
        private bool AreBehindOnePlane(Float3[] points) {
            foreach (Plane p in m_planes) {
                bool behind = true;
                foreach (Float3 point in points) behind &= p.Distance(point) < 0;
                if (behind) return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the point is inside the frustum
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="distances">The distances from each frustum plane.</param>
        /// <returns>True if it's inside</returns>
        public bool IsPointInside(Float3 point, out float[] distances) {
            // Checking stops at the first plane with distance zero or below. Entries after it stay
            // 0.
            distances = new float[MAX_PLANES];
            // A point lying exactly on a plane counts as outside here.
            if ((distances[0] = m_planes[0].Distance(point)) <= 0) return false;
            if ((distances[1] = m_planes[1].Distance(point)) <= 0) return false;
            if ((distances[2] = m_planes[2].Distance(point)) <= 0) return false;
            if ((distances[3] = m_planes[3].Distance(point)) <= 0) return false;
            if ((distances[4] = m_planes[4].Distance(point)) <= 0) return false;
            if ((distances[5] = m_planes[5].Distance(point)) <= 0) return false;

            return true;
        }

        /// <summary>
        /// Narrow frustum using an aligned axis bounding box.
        /// Frustum must be created using non-offset projection matrix.
        /// </summary>
        /// <param name="bb">The bb.</param>
        public void Narrow(BoundingBox bb) {
            Float3[] corners = bb.GetCorners();
            Plane newLeft, newRight, newTop, newBottom;
            //construct new left and right planes
            Plane.AdjacentIsoscelesPlanes(corners, m_planes[0], m_planes[1], out newRight, out newLeft);
            //construct new top and bottom planes
            Plane.AdjacentIsoscelesPlanes(corners, m_planes[2], m_planes[3], out newBottom, out newTop);
            //update frustum planes
            m_planes[0] = newRight; m_planes[1] = newLeft;
            // Writes into the shared array in place; near and far planes are left unchanged.
            m_planes[2] = newBottom; m_planes[3] = newTop;
        }
    }
}
