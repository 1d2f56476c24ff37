/*
 * Fits a NURBS surface to an open mesh patch through a native routine, given four corner points
 * and control-point counts per direction. Problems are collected as messages in an optional list.
 * The counts are clamped first, then the native fit runs. Its per-corner snap distances and
 * diagnostic bits become warnings. A null result pointer becomes an error through the returned
 * status code. Otherwise the pointer is wrapped as a managed surface.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Doc;
using Rhino.Geometry;
using static Rhino.Runtime.Interop;

namespace Grasshopper2.Geometry.Surface
{
    public static class Bert
    {
        /// <summary>
        /// Bounds applied to both control-point counts before they reach the native call.
        /// </summary>
        private const int MinCount = 4;
        private const int MaxCount = 24;

        public static NurbsSurface FitSurface(Mesh mesh,
          Point3d c0, Point3d c1, Point3d c2, Point3d c3,
          int uCount, int vCount,
          bool meanValueWeights,
          List<Message> messages = null)
        {
            if (mesh == null)
                throw new ArgumentNullException(nameof(mesh));

            // Clamping keeps each count within MinCount..MaxCount. For example, 2 becomes 4 and 30
            // becomes 24.
            uCount = Math.Max(MinCount, Math.Min(MaxCount, uCount));
            vCount = Math.Max(MinCount, Math.Min(MaxCount, vCount));
            var corners = new[] { c0, c1, c2, c3 };

            // The native call fills one snap distance per corner, in the order c0..c3, and writes
            // status and diagnostics through the ref arguments.
            var snap = new double[4];
            int status = 0;
            int diagnostics = 0;
            IntPtr ptr = UnsafeNativeMethods.RHC_GH2_BertFitSurface(NativeGeometryConstPointer(mesh),
              corners, uCount, vCount, meanValueWeights, ref status, ref diagnostics, snap);
            // Keeps the managed mesh reachable until the native call, which only received its
            // pointer, has returned.
            GC.KeepAlive(mesh);

            // The mesh size sets the scale for the snap warning, so the threshold adapts to the
            // model's units.
            double diagonal = mesh.GetBoundingBox(false).Diagonal.Length;
            for (int i = 0; i < 4; i++)
            {
                // Warns when a corner moved more than 1% of the bounding-box diagonal. With a
                // diagonal of 200, a snap of 2.5 warns and a snap of 1.5 does not.
                if (snap[i] > 0.01 * diagonal)
                    Warning(messages, "Corner Snapped",
                      $"Corner {i + 1} was {snap[i]:0.###} units away from the nearest boundary vertex.");
            }

            // Bit 0 of the diagnostics reports that the corners were reordered.
            if ((diagnostics & 0x1) != 0)
                Warning(messages, "Corners Reordered",
                  "The corners do not follow the boundary in cyclic order and were sorted along the boundary.");

            // Warnings are added before this check, so they are still reported when the fit fails.
            if (ptr == IntPtr.Zero)
            {
                ReportError(messages, status);
                return null;
            }

            // A null or non-NURBS wrapper result is reported as a failure rather than returned.
            if (CreateFromNativePointer(ptr) is not NurbsSurface srf)
            {
                Error(messages, "Surface Fit Failed", "The fitted surface could not be wrapped.");
                return null;
            }

            return srf;
        }

        /// <summary>
        /// Translates a native status code into one error message. Codes with no case fall to the
        /// default, which quotes the raw number.
        /// </summary>
        private static void ReportError(List<Message> messages, int code)
        {
            switch (code)
            {
                case 1:
                    Error(messages, "Invalid Mesh", "The mesh needs at least four vertices and one face."); break;
                case 2:
                    Error(messages, "Invalid Boundary", "The mesh boundary is not a simple loop."); break;
                case 3:
                    Error(messages, "Invalid Boundary", "The mesh boundary is not a closed loop."); break;
                case 4:
                    Error(messages, "Invalid Boundary", "The mesh must be open, with a boundary loop of at least four vertices."); break;
                case 5:
                    Error(messages, "Invalid Boundary", "The mesh has more than one boundary loop."); break;
                case 6:
                    Error(messages, "Degenerate Boundary", "The mesh boundary has zero length."); break;
                case 7:
                    Error(messages, "Coincident Corners", "Two or more corners snap to the same boundary vertex."); break;
                case 8:
                    Error(messages, "Isolated Vertex", "The mesh contains a vertex without any neighbours."); break;
                case 9:
                    Error(messages, "Parametrization Failed", "The flattening solver failed."); break;
                case 10:
                    Error(messages, "Surface Fit Failed", "The least-squares solve failed or produced an invalid surface."); break;
                case 11:
                    Error(messages, "Corner Placement Failed", "Corners could not be placed on the mesh boundary."); break;
                case 12:
                    Error(messages, "Invalid Count", "Control point counts must be between 4 and 64."); break;
                default:
                    Error(messages, "Surface Fit Failed", $"The native fit failed with code {code}."); break;
            }
        }

        private static void Error(List<Message> messages, string text, string info)
        {
            // With a null list, the message is discarded without error.
            messages?.Add(Message.Error(text, info));
        }

        private static void Warning(List<Message> messages, string text, string info)
        {
            messages?.Add(Message.Warning(text, info));
        }
    }
}
