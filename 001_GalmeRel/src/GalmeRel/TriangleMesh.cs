/*
 * Holds an indexed triangle mesh with optional per-point normals and texture coordinates, and
 * serves ray picking and culling bounds for it. A bounding box and sphere are built once from the
 * points in the constructor and later only moved by a given world transform. The editing methods
 * never change arrays in place; each returns a new mesh, sometimes sharing arrays with this one.
 * Picking tests the world ray against the moved sphere first, then tests every triangle against
 * the ray taken into mesh space, and reports hit points in world space. GetPrimitiveVertices reads
 * triangles by the same rule, so a hit's PrimitiveIndex maps back to its vertices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace GalmeRel
{
    using Shapes2;

    public class TriangleMesh : IPickable, ICullable
    {
        /// <summary>
        /// Box and sphere are in mesh space, set only in the constructor; CalculateBoundingSphere
        /// and CalculateBoundingBox move them on demand.
        /// </summary>
        private BoundingSphere boundingSphere;
        private BoundingBoxN<Float3> boundingBox;

        /// <summary>
        /// Normals and TextureCoordinates, when present, are read per point and concatenated
        /// alongside Points, so they are expected to match its length. Indices hold three point
        /// indexes per triangle.
        /// </summary>
        public readonly Float3[] Points;
        public readonly Float3[] Normals;
        public readonly Float2[] TextureCoordinates;
        public readonly int[] Indices;

        /// <summary>
        /// Runs the two-argument constructor first, so the bounds are built before points and
        /// indices are checked. The checks throw ArgumentNullException even for a present array of
        /// the wrong length, such as 4 indices.
        /// </summary>
        public TriangleMesh(Float3[] points, Float3[] normals, Float2[] textureCoordinates, int[] indices)
            : this(points, indices)
        {
            if (points == null || points.Length < 1)
                throw new ArgumentNullException(nameof(points));
            if (indices == null || indices.Length < 3 || indices.Length % 3 != 0)
                throw new ArgumentNullException(nameof(indices));
            Normals = normals;
            TextureCoordinates = textureCoordinates;
        }

        /// <summary>
        /// Validates nothing and leaves Normals and TextureCoordinates null; the arrays are stored
        /// by reference.
        /// </summary>
        public TriangleMesh(Float3[] points, int[] indices)
        {
            Points = points;
            Indices = indices;

            boundingBox = BoundingBoxN.FromPoints(Points);
            boundingSphere = BoundingSphere.FromBox(boundingBox);
        }

        [Pure]
        public bool HasNormals => Normals != null;
        [Pure]
        public bool HasTextureCoordinates => TextureCoordinates != null;

        [Pure, NotNull]
        public TriangleMesh Center()
        {
            // The box is rebuilt from Points rather than taken from the cached field. Normals pass
            // through unchanged, since a translation does not turn them.
            var center = BoundingBoxN.FromPoints(Points).GetCenter();
            return Transform(f3 => f3 - center, f3 => f3);
        }

        [Pure, NotNull]
        public TriangleMesh Combine([NotNull] TriangleMesh other)
        {
            // Both meshes must carry the same optional arrays, or the concatenated normals and
            // texture coordinates would fall out of step with the points.
            if(HasNormals != other.HasNormals || HasTextureCoordinates != other.HasTextureCoordinates)
            {
                throw new InvalidOperationException();
            }

            var points = Points.Concat(other.Points).ToArray();
            Float3[] normals = null;
            Float2[] textureCoordinates = null;
            if (HasNormals)
            {
                normals = Normals.Concat(other.Normals).ToArray();
            }
            if (HasTextureCoordinates)
            {
                textureCoordinates = TextureCoordinates.Concat(other.TextureCoordinates).ToArray();
            }
            var indices = Indices.Concat(other.Indices).ToArray();
            // Indexes from other are shifted past this mesh's points: if this mesh has 4 points,
            // other's index 0 becomes 4.
            for(int i = Indices.Length; i < indices.Length; i++)
            {
                indices[i] += Points.Length;
            }

            return new TriangleMesh(points, normals, textureCoordinates, indices);
        }

        [Pure, NotNull]
        public TriangleMesh Invert()
        {
            // Swapping the second and third index reverses each triangle's winding, (0, 1, 2)
            // becoming (0, 2, 1), which flips the face normal CheckFrontSideHit computes. The
            // stored normals are not negated, and Points and Normals are passed on as the same
            // arrays.
            var indexes = new int[Indices.Length];
            for (int i = 0; i < Indices.Length; i += 3)
            {
                indexes[i] = Indices[i];
                indexes[i + 1] = Indices[i + 2];
                indexes[i + 2] = Indices[i + 1];
            }
            return new TriangleMesh(Points, Normals, TextureCoordinates, indexes);
        }

        [Pure, NotNull]
        public TriangleMesh Transform(Float4x4 transform)
        {
            return Transform(f3 => f3.TransformCoordinate(transform), f3 => f3.TransformNormal(transform));
        }

        [Pure, NotNull]
        public TriangleMesh Transform([NotNull] Func<Float3, Float3> transformCoordinate, [NotNull] Func<Float3, Float3> transformNormal)
        {
            // Only points and normals become new arrays; TextureCoordinates and Indices are shared
            // with this mesh.
            var newPoints = Points.Select(transformCoordinate).ToArray();
            Float3[] newNormals = null;
            if (Normals != null)
            {
                newNormals = Normals.Select(transformNormal).ToArray();
            }

            return new TriangleMesh(newPoints, newNormals, TextureCoordinates, Indices);
        }

        public BoundingSphere CalculateBoundingSphere(Float4x4 transform)
        {
            // Only the center is moved; the radius is copied as is.
            Float3 newCenter = Float3.TransformCoordinate(boundingSphere.Center, transform);
            return new BoundingSphere(newCenter, boundingSphere.Radius);
        }

        /// <summary>
        /// All eight corners are transformed, so under a rotation the box still encloses the mesh.
        /// </summary>
        public BoundingBoxN<Float3> CalculateBoundingBox(Float4x4 transform)
        {
            return boundingBox.Transform(transform);
        }

        public bool TestRayIntersection(Float4x4 transform, Ray<Float3> ray, out IntersectInformation[] hits)
        {
            List<IntersectInformation> lhits = new List<IntersectInformation>();

            float dist;
            uint i;

            BoundingSphere volume = CalculateBoundingSphere(transform);

            Float3 origin = ray.Origin;
            Float3 direction = ray.Direction;

            // The ray is moved into mesh space with the inverse transform, so the triangles are
            // tested untransformed; transform itself still maps hit points back to the world.
            Float4x4 inverse = transform;
            inverse.Invert();

            origin = Float3.TransformCoordinate(origin, inverse);
            direction = Float3.TransformNormal(direction, inverse);

            Ray<Float3> localRay = new Ray<Float3>(origin, direction);

            // The cheap sphere test uses the world ray and the moved sphere. Only on a hit are the
            // triangles tested, against localRay.
            if(Intersect.Intersects(ray, volume, out dist))
            {
                if(Indices != null && Indices.Length > 0)
                {
                    // Every triangle is tested and every hit is kept, in triangle order rather
                    // than by distance. PrimitiveIndex is the triangle number, i / 3.
                    for(i = 0; i < Indices.Length; i += 3)
                    {
                        Float3 v0 = Points[Indices[i]];
                        Float3 v1 = Points[Indices[i + 1]];
                        Float3 v2 = Points[Indices[i + 2]];

                        float u;
                        float v;

                        // dist is overwritten here by the distance along localRay, so it is
                        // measured in mesh space.
                        if(Intersect.Intersects(localRay, v0, v1, v2, out dist, out u, out v))
                        {
                            // Intersect weights v2 by u and v1 by v; this rebuilds the hit in mesh space.
                            Float3 p = (1f - u - v) * v0 + v * v1 + u * v2;
                            Float3 worldPoint = Float3.TransformCoordinate(p, transform);

                            IntersectInformation hit = new IntersectInformation()
                            {
                                Distance = dist,
                                Point = worldPoint,
                                PrimitiveIndex = i / 3,
                                U = u,
                                V = v
                            };

                            lhits.Add(hit);
                        }
                    }
                }
                else
                {
                    // Without indices, Points is read as consecutive triples, so its length is
                    // expected to be a multiple of three.
                    for(i = 0; i < Points.Length; i += 3)
                    {
                        Float3 v0 = Points[i];
                        Float3 v1 = Points[i + 1];
                        Float3 v2 = Points[i + 2];

                        float u;
                        float v;

                        if(Intersect.Intersects(localRay, v0, v1, v2, out dist, out u, out v))
                        {
                            IntersectInformation hit = new IntersectInformation()
                            {
                                Distance = dist,
                                Point = Float3.TransformCoordinate((1f - u - v) * v0 + v * v1 + u * v2, transform),
                                PrimitiveIndex = i / 3,
                                U = u,
                                V = v
                            };

                            lhits.Add(hit);
                        }
                    }
                }
            }

            hits = lhits.ToArray();

            return hits.Length > 0;
        }

        public bool TestScreenIntersection(int x, int y, out IntersectInformation[] hits)
        {
            hits = new IntersectInformation[0];
            return false;
        }

        /// <summary>
        /// The face normal is the cross product of (b - a) and (c - a), so it follows the stored
        /// winding. A hit counts as front-side when the ray direction does not point along that
        /// normal, including a dot product of zero. Neither ref argument is modified.
        /// </summary>
        public bool CheckFrontSideHit(IntersectInformation hit, ref Float3 direction, ref Float4x4 transform)
        {
            Float3 a, b, c;
            GetPrimitiveVertices(hit.PrimitiveIndex, out a, out b, out c);

            Float3 normal = Float3.Cross(Float3.Subtract(b, a), Float3.Subtract(c, a));
            normal = Float3.TransformNormal(normal, transform);
            normal = normal.Normalize();

            return Float3.Dot(normal, direction) <= 0;
        }

        public void GetPrimitiveVertices(uint primitiveIndex, out Float3 v0, out Float3 v1, out Float3 v2)
        {
            // Follows the same two layouts as TestRayIntersection: primitive 2 reads Indices[6..8]
            // when indices exist, and Points[6..8] otherwise.
            uint first = primitiveIndex * 3;
            if(Indices != null && Indices.Length > 0)
            {
                v0 = Points[Indices[first]];
                v1 = Points[Indices[first + 1]];
                v2 = Points[Indices[first + 2]];
            }
            else
            {
                v0 = Points[first];
                v1 = Points[first + 1];
                v2 = Points[first + 2];
            }
        }
    }
}
