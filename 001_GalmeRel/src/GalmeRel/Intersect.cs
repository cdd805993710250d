using System;
using System.Runtime.CompilerServices;
using GalmeRel.Planes;
using Alpha;
using GalmeRel.Shapes2;

namespace GalmeRel {
	/// <summary>
	/// Contains methods for intersect calculations.
	/// </summary>
	public static class Intersect {
		/// <summary>
		/// Determines whether the <see cref="T:GalmeRel.BoundingBoxN`1"/> and the <see cref="T:GalmeRel.BoundingSphere"/> intersect.
		/// </summary>
		/// <returns>
		/// Whether the two volumes intersect.
		/// </returns>
		/// <param name="box">The box object to test.</param><param name="sphere">The sphere object to test.</param>
		public static bool Intersects (BoundingBoxN<Float3> box, BoundingSphere sphere) {
			Float3 minimum = box.Minimum;
			Float3 maximum = box.Maximum;
			Float3 nearestPoint;
			// Clamping the center to the box gives the box point nearest to the sphere. They
			// overlap when that point is within one radius of the center, so a sphere that just
			// touches the box counts as a hit.
			Float3.Clamp (ref sphere.Center, ref minimum, ref maximum, out nearestPoint);
			var dX = sphere.Center.X - nearestPoint.X;
			var dY = sphere.Center.Y - nearestPoint.Y;
			var dZ = sphere.Center.Z - nearestPoint.Z;
			var distanceSquared = dX*dX + dY*dY + dZ*dZ;
			return distanceSquared <= sphere.Radius*sphere.Radius;
		}

		/// <summary>
		/// Determines whether a <see cref="T:GalmeRel.Shapes2.Ray{TVector}"/> intersects a <see cref="T:GalmeRel.BoundingBoxN`1"/>.
		/// </summary>
		/// <returns>
		/// Whether the two objects intersect.
		/// </returns>
		/// <param name="ray">The ray to test.</param><param name="box">The box to test.</param>
		public static bool Intersects<TVector> (Ray<TVector> ray, BoundingBoxN<TVector> box) where TVector : IVector<TVector> {
			// Slab test: on each axis the ray's parameter range is narrowed to the part between
			// the box faces. The ray misses once the range becomes empty or lies entirely behind
			// the origin.
			var dimension = ray.Origin.Dimensions;
			var tNear = float.NegativeInfinity;
			var tFar = float.PositiveInfinity;
			for (var i = 0; i < dimension; i++) {
				var boxMin = box.Minimum [i];
				var boxMax = box.Maximum [i];
				var rayOrigin = ray.Origin [i];
				var rayDirection = ray.Direction [i];
				// Line is parallel to this axis.
				if (MathF.EpsilonEquals(rayDirection, 0.0f, 0.0f)) {
					if (rayOrigin < boxMin || rayOrigin > boxMax) {
						return false;
					}
				} else {
					var t0 = (boxMin - rayOrigin) / rayDirection;
					var t1 = (boxMax - rayOrigin) / rayDirection;
					// With a negative direction the max face is reached first, so the two values
					// are swapped to keep t0 <= t1.
					if (t0 > t1) {
						MathF.Swap(ref t0, ref t1);
					}
					if (t0 > tNear) {
						tNear = t0;
					}
					if (t1 < tFar) {
						tFar = t1;
					}
					if (tNear > tFar) {
						return false;
					}
					// The whole overlap lies at negative t, that is, behind the ray origin.
					if (tFar < 0) {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Determines whether a <see cref="T:GalmeRel.Shapes2.Ray{Float3}"/> intersects a <see cref="T:GalmeRel.BoundingSphere"/>.
		/// </summary>
		/// <returns>
		/// Whether the two objects intersect.
		/// </returns>
		/// <param name="ray">The ray to test.</param><param name="sphere">The sphere to test.</param><param name="distance">When the method completes, contains the distance of the intersection, or 0 if there was no intersection.</param>
		public static bool Intersects (Ray<Float3> ray, BoundingSphere sphere, out float distance) {
			// Intersections calculated with Real-Time Collision Detection 5.3.2
			var dX = sphere.Center.X - ray.Origin.X;
			var dY = sphere.Center.Y - ray.Origin.Y;
			var dZ = sphere.Center.Z - ray.Origin.Z;
			var distanceSquared = dX*dX + dY*dY + dZ*dZ;
			var radiusSquared = sphere.Radius*sphere.Radius;
			// An origin inside or on the sphere counts as a hit at distance 0.
			if (distanceSquared <= radiusSquared) {
				distance = 0f;
				return true;
			}

			// The direction is normalized so that the projection below, and the returned distance,
			// are measured in world units.
			ray = new Ray<Float3>(ray.Origin, ray.Direction.Normalize());

			var projection = dX*ray.Direction.X + dY*ray.Direction.Y + dZ*ray.Direction.Z;
			// The center lies behind the origin. The origin is already known to be outside, so the
			// ray cannot reach the sphere.
			if (projection < 0f) {
				distance = 0f;
				return false;
			}

			// Squared distance from the center to the ray line, by Pythagoras. For example, a
			// center 5 away with a projection of 3 leaves 16, which a radius of 4 just touches.
			var offsetSquared = distanceSquared - projection*projection;
			if (offsetSquared > radiusSquared) {
				distance = 0f;
				return false;
			}

			// The first hit lies half a chord before the closest approach. With a projection of 5,
			// radius 3 and offset 0, the distance is 5 - 3 = 2.
			distance = projection - MathF.Sqrt(radiusSquared - offsetSquared);
			return true;
		}

		/// <summary>
		/// Determines whether two <see cref="T:GalmeRel.BoundingSphere"/> intersect.
		/// </summary>
		/// <returns>
		/// Whether the two objects intersect.
		/// </returns>
		/// <param name="sphere1">First sphere to test.</param><param name="sphere2">Second sphere to test.</param>
		public static bool Intersects (BoundingSphere sphere1, BoundingSphere sphere2) {
			var centersDistanceSquared = Float3.DistanceSquared (sphere1.Center, sphere2.Center);
			var radius1 = sphere1.Radius;
			var radius2 = sphere2.Radius;
			// The left side expands to (r1 + r2)^2, which avoids a square root. Spheres that
			// exactly touch are reported as not intersecting.
			if (radius1*radius1 + 2f*radius1*radius2 + radius2*radius2 <= centersDistanceSquared) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Determines whether a <see cref="T:GalmeRel.Shapes2.Ray{Float3}"/> intersects a <see cref="T:GalmeRel.Float3"/> triangle.
		/// </summary>
		/// <returns>
		/// Whether the two objects intersect.
		/// </returns>
		/// <param name="ray">The ray to test.</param><param name="vertex1">The first vertex of the triangle to test.</param><param name="vertex2">The second vertex of the triangle to test.</param><param name="vertex3">The third vertex of the triangle to test.</param><param name="distance">When the method completes, contains the distance of the intersection, or 0 if there was no intersection.</param><param name="barycentricU">When the method completes, contains the X barycentric coordinate. You can use it if you want to interpolate some vectors between the triangle and get the coordinate in the intersection point.</param><param name="barycentricV">When the method completes, contains the Y barycentric coordinate. You can use it if you want to interpolate some vectors between the triangle and get the coordinate in the intersection point.</param>
		/// <remarks>
		/// This triangle intersection algorithm is based on that described on Real-Time Collision Detection 5.3.7
		/// </remarks>
		public static bool Intersects (Ray<Float3> ray, Float3 vertex1, Float3 vertex2, Float3 vertex3, out float distance, out float barycentricU,
			out float barycentricV) {
			// Plane first, then barycentric coordinates of the hit point. The distance is the one
			// along the normalized direction, so the hit point is built with that direction.
			var plane = new Plane (vertex1, vertex2, vertex3);
			if (Intersects(ray, plane, out distance)) {
				Float3 intPoint = ray.Origin + ray.Direction.Normalize()*distance;
				Float3 v0 = vertex3 - vertex1;
				Float3 v1 = vertex2 - vertex1;
				Float3 v2 = intPoint - vertex1;

				float dot00 = Float3.Dot (v0, v0);
				float dot01 = Float3.Dot (v0, v1);
				float dot02 = Float3.Dot (v0, v2);
				float dot11 = Float3.Dot (v1, v1);
				float dot12 = Float3.Dot (v1, v2);

				// A degenerate triangle (collinear vertices) makes this divide by zero, so U and V
				// become infinite or NaN and the result is false.
				float invDenom = 1/(dot00*dot11 - dot01*dot01);
				barycentricU = (dot11*dot02 - dot01*dot12)*invDenom;
				barycentricV = (dot00*dot12 - dot01*dot02)*invDenom;
				// U weights vertex3 and V weights vertex2. Points on the edge opposite vertex1 (U
				// + V == 1) are excluded.
				return barycentricU >= 0.0 && barycentricV >= 0.0 && barycentricU + barycentricV < 1.0;
			}
			// Both barycentric outputs are set to -1 on a miss.
			barycentricU = barycentricV = -1f;
			return false;
		}

		/// <summary>
		/// Determines whether a <see cref="T:GalmeRel.Shapes2.Ray{Float3}"/> intersects a <see cref="T:GalmeRel.Planes.Plane"/>.
		/// </summary>
		/// <returns>
		/// Whether the two objects intersects.
		/// </returns>
		/// <param name="ray">The ray to test.</param><param name="plane">The plane to test. This plane must be normalized.</param><param name="distance">When the method completes, contains the distance of the intersection, or 0 if there was no intersection.</param>
		public static bool Intersects (Ray<Float3> ray, Plane plane, out float distance) {
			ray = new Ray<Float3>(ray.Origin, ray.Direction.Normalize());
			var directionDotNormal = plane.Normal.X*ray.Direction.X + plane.Normal.Y*ray.Direction.Y + plane.Normal.Z*ray.Direction.Z;
			// A ray nearly parallel to the plane is treated as a miss, even when it lies in the
			// plane.
			if (System.Math.Abs(directionDotNormal) < 1e-06f) {
				distance = 0.0f;
				return false;
			}
			var originDotNormal = plane.Normal.X*ray.Origin.X + plane.Normal.Y*ray.Origin.Y + plane.Normal.Z*ray.Origin.Z;
			// Solves dot(n, origin + t*dir) + D = 0 for t.
			var t = (-plane.D - originDotNormal)/directionDotNormal;
			if (t < 0f) {
				// Small negative values from rounding are clamped to 0, so an origin on the plane
				// still counts as a hit.
				if (t < -1e-06f) {
					distance = 0.0f;
					return false;
				}
				t = 0.0f;
			}
			distance = t;
			return true;
		}
	}
}
