/*
 * Provides the surface-level queries of the surface assistant for SubD objects. The bounding box,
 * closedness (the solid flag) and Brep conversion are delegated to the SubD itself. Planarity fits
 * a plane through each vertex's limit-surface point and then measures the SubD's deviation from it
 * with SurfaceSurfaceAssistant.PlaneDeviation. Closest-parameter and evaluation queries return
 * None or unset values, and Explode returns the SubD as the only piece.
 */
using Grasshopper.Types.Shapes;
using Grasshopper.Types.Assistant;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Types.Assistants
{
    public sealed class SubDSurfaceAssistant : SurfaceAssistant<SubD>
    {
        public override BoundingBox BoundingBox(SubD instance) => instance.GetBoundingBox(true);

        public override bool IsClosed(SubD instance) => instance.IsSolid;

        public override bool IsPlanar(SubD instance, double tolerance)
        {
            // When the plane fit fails the deviation is NaN, and NaN <= tolerance is false, so a
            // failed fit counts as not planar.
            IsPlanar(instance, out var _, out var deviation);
            return deviation <= tolerance;
        }

        public override void IsPlanar(SubD instance, out Plane plane, out double deviation)
        {
            var pts = new List<Point3d>();
            // Vertices form a linked list walked from First through Next until null.
            for (var vertex = instance.Vertices.First; vertex != null; vertex = vertex.Next)
            {
                pts.Add(vertex.SurfacePoint());
            }

            var result = Plane.FitPlaneToPoints(pts, out plane);
            if (result == PlaneFitResult.Failure)
            {
                plane = Plane.Unset;
                deviation = double.NaN;
                return;
            }

            deviation = SurfaceSurfaceAssistant.PlaneDeviation(instance, plane);
        }

        public override Brep ConvertToBrep(SubD instance) => instance.ToBrep();

        public override SurfaceLocus FindClosestParameter(SubD instance, Point3d point)
        {
            return SurfaceLocus.None;
        }

        /// <summary>
        /// Resolves a parameter locus into face-local (u, v) and a face index. A face index of -1
        /// is accepted only for a single-face SubD, where it means face 0; an index past the face
        /// count fails, and point loci always fail with u = v = 0 and f = -1.
        /// </summary>
        private static bool ToUV(SubD surface, SurfaceLocus locus, out double u, out double v, out int f)
        {
            u = 0;
            v = 0;
            f = -1;
            switch (locus.Kind)
            {
                case SurfaceLocusKind.Parameter:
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
                        if (locus.Face >= surface.Faces.Count)
                            return false;
                        f = locus.Face;
                    }

                    u = ((Point2d)locus.Value).X;
                    v = ((Point2d)locus.Value).Y;
                    return true;

                case SurfaceLocusKind.Point:
                    return false;
            }

            u = 0;
            v = 0;
            f = -1;
            return false;
        }

        public override Point3d EvaluatePosition(SubD instance, SurfaceLocus parameter)
        {
            return Point3d.Unset;
        }

        public override Vector3d EvaluateNormal(SubD instance, SurfaceLocus parameter)
        {
            return Vector3d.Unset;
        }

        public override Plane EvaluateTangent(SubD instance, SurfaceLocus parameter)
        {
            return Plane.Unset;
        }

        public override bool EvaluateUV(SubD instance, SurfaceLocus parameter, out Vector3d u, out Vector3d v)
        {
            u = Vector3d.Unset; v = Vector3d.Unset;
            return false;
        }

        public override object[] Explode(SubD instance)
        {
            // The SubD is returned whole as a single piece.
            return new object[] { instance };
        }

        public override object[] Slice(SubD instance, Plane plane, double tolerance)
        {
            return new object[0];
        }

        public override object FlipDirection(SubD instance)
        {
            instance = instance.Duplicate() as SubD;
            return instance;
        }
    }

}
