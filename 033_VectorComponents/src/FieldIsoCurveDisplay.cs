/*
 * Draws contour lines of a field's scalar value across a rectangular slice. A grid mesh spanning
 * the rectangle is sampled at every vertex. Each valid vertex is then moved into world XY with its
 * Z replaced by the sampled value, so the mesh becomes a height map. Horizontal planes cut this
 * height map at either the one requested value or a spaced family of values. The resulting
 * polylines are flattened to Z=0 and mapped back onto the rectangle's plane. NaN samples are
 * removed before cutting, and an out-of-range target, a flat field or an empty slice each end with
 * a warning and no output.
 */
using System;
using System.Collections.Generic;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.  Doc;
using Grasshopper2.Components;
using Grasshopper2.  Parameters;
using Grasshopper2.  Parallel;
using  Grasshopper2. Data;
using  Grasshopper2.Extensions;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.   Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.UI;
using  Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using Rhino.Render;
using Mesh = Rhino.Geometry.Mesh;
using Plane = Rhino.Geometry.Plane;
using Polyline = Rhino.Geometry.Polyline;

namespace VectorComponents   .Fields
{
    [IoId("00000000-d6bf-42a1-b910-c4b606f0f491")]
    [Author("AlexM")]
    public sealed   class FieldIsoCurveDisplay : Component
    {
                                             public FieldIsoCurveDisplay() : base( new   Nomen("Field Iso Display", "Display field magnitude isocurves in a rectangular slice.", "Vector", "Field", 20, Rank.Important) ) { }

        public FieldIsoCurveDisplay(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddField("Field", "Fl", "Field to sample.", Access.Item, Requirement.MustExist).Set(new Field[] { new SimplexScalarField(Plane.WorldXY, 1, -1.0, 1.0, 1.0, 5.0, 1.0) });
            inputs.AddRectangle("Slice", "Sl", "Boundary of the slice.", Access.Item, Requirement.MustExist).Set(new Rectangle3d[] { new Rectangle3d(Plane.WorldXY, 10.0, 10.0) });
            inputs.AddInteger("Density", "Dn", "Number of samples per slice.", new UiInteger(1000, 1, 1000));
            inputs.AddNumber("Value", "Vl", "Optional isocurve value. If omitted, an equally spaced range of values will be picked.", Access.Item, Requirement.MayBeMissing);
        }
        protected override void AddOutputs(OutputAdder outputs) { outputs.AddCurve("Isocurves", "Ic", "Magnitude isocurves within the slice.", Access.Twig); }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Field field);
            access.GetItem(1, out Rectangle3d region);
            access.GetItem(2, out int density);
            bool hasValue = access.GetItem(3, out double value);

            // Create a regularly sampled mesh plane.
            FieldVectorDisplay.SamplingDensity(region, density, out int x, out int y);
            // The grid counts x and y come from SamplingDensity for this rectangle and density,
            // and SamplingMesh lays a regular mesh with those counts over the rectangle.
            var mesh = FieldVectorDisplay.SamplingMesh(region, x, y);

            // Physically transform the mesh plane to calculate the processor-intensive field-values later on.
            var xform = Transform.PlaneToPlane(region.Plane, Plane.WorldXY);

            // Sample the field to get a Z-value for each mesh vertex and film invalid ones.
            var invalidIndices = new List<int>();
            // Both bounds start at the opposite infinities so the first valid sample sets both.
            // NaN samples never reach them.
            double least = double.PositiveInfinity;
            double most = double.NegativeInfinity;
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                // Cancellation is polled only once every 100 vertices to keep the check cheap on
                // dense grids.
                if (i % 100 == 0) access.Solution.Token.ThrowIfCancellationRequested();

                // Sample at the correct space, but update in Z-up space.
                var pt = mesh.Vertices.Point3dAt(i);
                // The field is sampled at the vertex's real position on the rectangle, before any
                // transform is applied.
                double z = field.ScalarAt(pt);
                if (double.IsNaN(z))
                {
                    // NaN vertices keep their original position here and are removed later, once
                    // the range is known.
                    invalidIndices.Add(i);
                    continue;
                }
                // Mapping the rectangle's plane onto world XY lays the slice flat, so Z is free to
                // carry the value. For example, a vertex whose value is 0.4 ends up at height 0.4.
                pt.Transform(xform);
                pt.Z = z;
                mesh.Vertices.SetVertex(i, pt);
             
                // Keep track of the value range.
                least = Math.Min(least, z);
                most = Math.Max(most, z);
            }

            // Check the value range.    
            if (hasValue && (value < least || value > most))
            {
                // The range only covers valid samples, so a target outside [least, most] cannot
                // cross the height map.
                access.AddWarning("Excessive Target", "The target value does not occur anywhere within the slice.");
                return;
            }

            // If the range is too small, we have a flat surface and no isocurves.
            if (least.NumbersBetween(most) < 32)
            {
                access.AddWarning("Flat Slice", "The field is entirely flat within the slice and yields no isocurves.");
                return;
            }

            // Prune out invalid sample points.
            mesh.Vertices.Remove(invalidIndices, true);
            // Removing vertices also prunes faces, so no face keeps pointing at them. If no face
            // is left, there is nothing to cut.
            if (mesh.Faces.Count == 0)
            {
                access.AddWarning("Empty Slice", "The slice resides entirely within an invalid portion of the field.");
                return;
            }

            var results = new List<Polyline>();

            // If we have a user-specified value, only generate this isocurve.
            if (hasValue)
            {
                // A horizontal plane at height value cuts the height map exactly where the sampled
                // field equals value.
                var polys = Intersection.MeshPlane(mesh, new Plane(new Point3d(0.0, 0.0, value), Vector3d.XAxis, Vector3d.YAxis));
                if (!polys.IsNullOrEmpty()) results.AddRange(polys);
            }

            // Otherwise...
            else
            {
                double range = most - least;
                // The spacing is a tenth of the power of ten nearest the range. A range of 3.7
                // gives log10 of about 0.57, which rounds to 1, so the interval is 1. A range of
                // 0.2 gives -0.7, which rounds to -1, so the interval is 0.01.
                double interval = Math.Pow(10.0, Math.Round(Math.Log10(range))) / 10.0;
                // The central level is derived from the range midpoint and the interval through
                // Maths.Multiple. The further levels step away from it by whole intervals.
                double target = Maths.Multiple(0.5 * least + 0.5 * most, interval);

                // Add the central isocurve.
                var polys = Intersection.MeshPlane(mesh, new Plane(new Point3d(0.0, 0.0, target), Vector3d.XAxis, Vector3d.YAxis));
                if (!polys.IsNullOrEmpty()) results.AddRange(polys);
            
                // Add all the isocurves upwards until the interval is too small.
                for (int n = 1; n < 1000; n++)
                {
                    // Each side stops at the first level beyond the sampled range, or after 999
                    // steps.
                    double scaled = target + (interval * n);
                    if (scaled > most) break;
                    polys = Intersection.MeshPlane(mesh, new Plane(new Point3d(0.0, 0.0, scaled), Vector3d.XAxis, Vector3d.YAxis));
                    if (!polys.IsNullOrEmpty()) results.AddRange(polys);
                }

                // Add all the isocurves below until the interval is too small.
                for (int n = 1; n < 1000; n++)
                {
                    double scaled = target - (interval * n);
                    if (scaled < least) break;
                    polys = Intersection.MeshPlane(mesh, new Plane(new Point3d(0.0, 0.0, scaled), Vector3d.XAxis, Vector3d.YAxis));
                    if (!polys.IsNullOrEmpty()) results.AddRange(polys);
                }
            }

            // Transform all valid isocurves to the correct space.
            xform = Transform.PlaneToPlane(Plane.WorldXY, region.Plane);
            foreach (var poly in results)
            {
                // Projection drops the height first, and only then is the curve mapped back onto
                // the rectangle's plane. Doing it in the other order would leave the value as an
                // offset out of that plane.
                poly.Transform(Transform.PlanarProjection(Plane.WorldXY));
                poly.Transform(xform);
            }

            // All levels end up as polylines in one twig.
            access.SetTwig(0, Garden.ITwigFromList(results));
        }
    }
}
