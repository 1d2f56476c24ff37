/*
 * Interpolates scattered scalar samples into a field. Process pairs points with values and drops
 * any pair with a null, an invalid point or a non-finite value. Zero remaining samples give an
 * error and one gives a constant field. For two or more, it fits a plane through the points,
 * expresses each point as 2D coordinates on that plane, and builds a ScalarInterpolationField from
 * the plane, those coordinates and the values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.Types;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace VectorComponents.Fields
{
    [IoId("00000000-E949-4484-93F4-12DFC957E7FE")]
    [Author("ObleDor")]
    public sealed class ThinPlate2dField : Component
    {
        public ThinPlate2dField() : base(new Nomen("Thin-Plate Field", "Create a field seeded by a limited number of known values at given locations. Samples are interpolated based on the surrounding known values.", "Vector", "Field", 1, Rank.Normal, null))
        {
        }
        
        public ThinPlate2dField(IReader reader) : base(reader)
        {
        }
        
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Points", "Pt", "Sample points.", Access.Twig, Requirement.MustExist).Set(new Point3d(0.0, 0.0, 0.0), new Point3d(1.0, 0.0, 0.0), new Point3d(1.0, 1.0, 0.0), new Point3d(2.0, 3.0, 0.0), new Point3d(1.0, 4.0, 0.0));
            inputs.AddNumber("Values", "Vl", "Sample values.", Access.Twig, Requirement.MustExist).Set(0, 1.0, 2.0, 3.0, 4.0);
        }
        
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddField("Interpolation Field", "Fl", "Field interpolating the values.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetTwig(0, out Twig<Point3d> pointT);
            access.GetTwig(1, out Twig<double> valueT);
            // Checks that the two twigs hold the same number of items, since the loop below pairs
            // them by index.
            access.VerifyEqualTwigItemCount(pointT, valueT, "points", "values");

            List<Point3d> points = new List<Point3d>();
            List<Point2d> surfacePoints = new List<Point2d>();
            List<double> values = new List<double>();

            // Points and values are appended together, so they stay index-aligned even when pairs
            // are skipped.
            for (int i = 0; i < pointT.LeafCount; i++)
            {
                if (pointT.NullAt(i) || valueT.NullAt(i))
                    continue;

                Point3d pt = pointT.ItemAt(i);
                double val = valueT.ItemAt(i);

                // An invalid point or a NaN or infinite value drops the whole pair. With the
                // defaults, all five pairs survive.
                if (!pt.IsValid || double.IsNaN(val) || double.IsInfinity(val))
                    continue;

                points.Add(pt);
                values.Add(val);
            }

            switch (points.Count)
            {
                case 0:
                    access.AddError("Insufficient Samples", "At least a single valid sample is required.");
                    return;
                // A single sample needs no plane: the field is simply that value everywhere.
                case 1:
                    access.SetItem(0, new ConstantScalarField(values[0]));
                    return;
            }

            PlaneFitResult fit = Plane.FitPlaneToPoints(points, out Plane plane);
            if (fit == PlaneFitResult.Failure)
            {
                access.AddError("Invalid Points", "Sample points must for an unambiguous plane.");
                return;
            }

            for (int i = 0; i < points.Count; i++)
            {
                // ClosestParameter gives the point's coordinates along the plane's X and Y axes.
                // For the default samples, all at z = 0, these 2D pairs describe each point's
                // position within the fitted plane.
                plane.ClosestParameter(points[i], out double a, out double b);
                surfacePoints.Add(new Point2d(a, b));
            }

            access.SetItem(0, new ScalarInterpolationField(plane, surfacePoints.ToArray(), values.ToArray()));
        }
    }
}
