/*
 * Adapts Rhino Breps to the surface operations Grasshopper asks of surfaces: bounds, closedness,
 * planarity, evaluation at a locus, splitting into faces, plane slicing and flipping. Loci are
 * resolved to a face index and that face's own uv by ToUV. For point loci, ToUV uses FaceAt to map
 * whatever part ClosestPoint hits onto a face. The Evaluate methods all go through ToUV and return
 * Unset values, or false, when it fails.
 */
namespace Grasshopper.Types.Assistants
{
    using Grasshopper.Types.Assistant;
    using Grasshopper.Types.Shapes;
    using Rhino.Geometry;
    using Rhino.Geometry.Intersect;
    using System;
    using System.Collections.Generic;

    public sealed class BrepSurfaceAssistant : SurfaceAssistant<Brep>
    {
        public override BoundingBox BoundingBox(Brep instance)
        {
            // Passing true asks for the accurate bounding box rather than a faster estimate.
            return instance.GetBoundingBox(true);
        }

        public override bool IsClosed(Brep instance)
        {
            // Closedness here means the Brep is a solid.
            return instance.IsSolid;
        }

        public override bool IsPlanar(Brep instance, double tolerance)
        {
            // When no plane can be fitted, dev is NaN. Comparing NaN with the tolerance is false,
            // so the Brep counts as not planar.
            IsPlanar(instance, out _, out double dev);
            return dev <= tolerance;
        }

        public override void IsPlanar(Brep instance, out Plane plane, out double deviation)
        {
            // special case if there is only one surface
            if (instance.Faces.Count == 1)
            {
                // A single face supplies its own plane, and its deviation from that plane is
                // measured separately. The planarity decision is left to the tolerance comparison.
                instance.Faces[0].TryGetPlane(out plane, 1000);
                deviation = SurfaceSurfaceAssistant.PlaneDeviation(instance.Faces[0], plane);
                return;
            }

            // test the vertices and quadratic forms of each edge (not trims)
            List<Point3d> points = new List<Point3d>();
            for (int i = 0; i < instance.Vertices.Count; ++i)
            {
                points.Add(instance.Vertices[i].Location);
            }

            for (int i = 0; i < instance.Edges.Count; ++i)
            {
                // Each edge is divided into degree×3 segments; a cubic edge gives 9 segments. With
                // ends excluded, only interior points are added, because the vertices above
                // already cover the edge ends.
                instance.Edges[i].DivideByCount((instance.Edges[i].Degree * 3), false, out Point3d[] pts);
                points.AddRange(pts);
            }

            // On a failed fit the plane is Plane.Unset and the deviation is NaN, which callers can
            // detect.
            if (Plane.FitPlaneToPoints(points, out plane) == PlaneFitResult.Failure)
            {
                plane = Plane.Unset;
                deviation = double.NaN;
            }
            else
            {
                deviation = SurfaceSurfaceAssistant.PlaneDeviation(instance, plane);
            }
        }

        public override Brep ConvertToBrep(Brep instance)
        {
            return instance;
        }

        public override SurfaceLocus FindClosestParameter(Brep instance, Point3d point)
        {
            // A maximum distance of double.MaxValue means any point finds a closest location. The
            // component index says whether a face, an edge or a vertex was hit.
            if (!instance.ClosestPoint(point, out Point3d closestPoint, out ComponentIndex ci, out double u, out double v, double.MaxValue, out Vector3d normal))
                return SurfaceLocus.None;
            int f = FaceAt(instance, closestPoint, ci, ref u, ref v);
            return f >= 0 ? SurfaceLocus.FromParameter(new Point2d(u, v), f) : SurfaceLocus.None;
        }

        /// <summary>
        /// Maps a component hit by Brep.ClosestPoint to a face index and face-space uv.
        /// </summary>
        private static int FaceAt(Brep brep, Point3d point, ComponentIndex ci, ref double u, ref double v)
        {
            // A face hit keeps the uv from Brep.ClosestPoint. For edge or vertex hits, u and v are
            // replaced by the closest-point parameters on the first adjacent face found. Any other
            // component type returns -1.
            if (ci.ComponentIndexType == ComponentIndexType.BrepFace)
                return ci.Index;
            int[] edges;
            if (ci.ComponentIndexType == ComponentIndexType.BrepEdge)
                edges = new[] { ci.Index };
            else if (ci.ComponentIndexType == ComponentIndexType.BrepVertex)
                edges = brep.Vertices[ci.Index].EdgeIndices();
            else
                return -1;
            foreach (int e in edges)
            {
                int[] faces = brep.Edges[e].AdjacentFaces();
                if (faces.Length > 0 && brep.Faces[faces[0]].ClosestPoint(point, out u, out v))
                    return faces[0];
            }
            return -1;
        }

        private static bool ToUV(Brep surface, SurfaceLocus locus, out double u, out double v, out int f)
        {
            u = 0;
            v = 0;
            f = -1;
            switch (locus.Kind)
            {
                case SurfaceLocusKind.Parameter:
                    // A negative face index is accepted only when the Brep has exactly one face,
                    // which is then used.
                    if (locus.Face < 0)
                    {
                        if (surface.Faces.Count == 1)
                        {
                            f = 0;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // An index past the last face fails instead of throwing further on.
                        if (locus.Face >= surface.Faces.Count)
                        {
                            return false;
                        }

                        f = locus.Face;
                    }

                    u = ((Point2d)locus.Value).X;
                    v = ((Point2d)locus.Value).Y;
                    return true;
                case SurfaceLocusKind.Point:
                    // Point loci are projected onto the Brep, and the hit is mapped to a face
                    // through FaceAt.
                    if (!surface.ClosestPoint((Point3d)locus.Value, out Point3d closest, out ComponentIndex ci, out u, out v, double.MaxValue, out _))
                        return false;
                    f = FaceAt(surface, closest, ci, ref u, ref v);
                    return f >= 0;
                // Any other locus kind cannot be resolved, so all outputs stay at their failure
                // values.
                default:
                    u = 0;
                    v = 0;
                    f = -1;
                    return false;
            }
        }

        public override Point3d EvaluatePosition(Brep instance, SurfaceLocus parameter)
        {
            return ToUV(instance, parameter, out double u, out double v, out int f) ? instance.Faces[f].PointAt(u, v) : Point3d.Unset;
        }

        public override Vector3d EvaluateNormal(Brep instance, SurfaceLocus parameter)
        {
            return ToUV(instance, parameter, out double u, out double v, out int f) ? instance.Faces[f].NormalAt(u, v) : Vector3d.Unset;
        }

        public override Plane EvaluateTangent(Brep instance, SurfaceLocus parameter)
        {
            // Fails to Plane.Unset both when the locus cannot be resolved and when FrameAt cannot
            // build a frame.
            return ToUV(instance, parameter, out double u, out double v, out int f) && instance.Faces[f].FrameAt(u, v, out Plane tangent)
              ? tangent
              : Plane.Unset;
        }

        public override bool EvaluateUV(Brep instance, SurfaceLocus parameter, out Vector3d u, out Vector3d v)
        {
            if (ToUV(instance, parameter, out double a, out double b, out int f))
            {
                instance.Faces[f].EvaluateUvDirections(new Point2d(a, b), out u, out v);
                return true;
            }
            u = Vector3d.Unset;
            v = Vector3d.Unset;
            return false;
        }

        public override object[] Explode(Brep instance)
        {
            // Each face becomes its own Brep, in face order, so index i in the result matches face
            // i.
            Brep[] preview = new Brep[instance.Faces.Count];
            for (int i = 0; i < instance.Faces.Count; ++i)
            {
                preview[i] = instance.Faces[i].ToBrep();
            }

            return preview;
        }

        public override object[] Slice(Brep instance, Plane plane, double tolerance)
        {
            // Only the intersection curves are returned; isolated intersection points are
            // discarded.
            Intersection.BrepPlane(instance, plane, tolerance, out Curve[] curve, out Point3d[] point);
            return curve;
        }

        public override object FlipDirection(Brep instance)
        {
            // Solids are returned unchanged.
            if (instance.IsSolid)
            {
                return instance;
            }

            // Works on a duplicate so the caller's Brep is not modified.
            instance = instance.DuplicateBrep();
            if (instance.Faces.Count == 1)
            {
                BrepFace face = instance.Faces[0];
                // Reversing one parameter direction of the face's surface flips its normal. The
                // trimmed surface is then rebuilt from the original face's trims with a 1e-6
                // tolerance.
                return Brep.CreateTrimmedSurface(face, face.Reverse(1), 0.000001);
            }

            // Breps with several faces are flipped as a whole.
            instance.Flip();
            return instance;
        }
    }
}
