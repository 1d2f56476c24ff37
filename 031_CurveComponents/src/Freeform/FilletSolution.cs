/*
 * Computes one fillet arc at a single place on a curve, without changing the curve. Process
 * resolves the locus input to a curve parameter and reads the radius from the field at that point.
 * It then asks FilletCurve.FilletPoints for the two tangent parameters. It outputs the shorter of
 * the two arcs through those points, together with loci for the arc's start and end.
 */
using System;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System.Numerics;

namespace CurveComponents.Freeform
{
    [IoId("00000000-1ba9-43d8-aadd-dfc8c9b0ed74")]
    [Author("PersonA")]
    public sealed class FilletSolution : Grasshopper2.Components.Component
    {
        public FilletSolution()
            : base(new Nomen("Fillet Solution", "Find the fillet solution at a specific locus.", "Curve", "Freeform", 2, Rank.Normal))
        { }

        public FilletSolution(IReader reader) : base(reader) { }

        #region Overrides

        protected override void AddInputs(InputAdder inputs)
        {
            _ = inputs.AddCurve("Curve", "Cr", "Curve to fillet.", Access.Item, Requirement.MayBeMissing).Set(new Rectangle3d(Rhino.Geometry.Plane.WorldXY, new Interval(-2, 2), new Interval(-1, 1)));
            _ = inputs.AddCurveLocus("Locus", "Lc", "Curve locus for fillet.", Access.Item, Requirement.MayBeMissing).Set(CurveLocus.FromParameter(0));
            _ = inputs.AddField("Radius", "Rd", "Fillet radius.", new UiNumber(2, 1, 0.1m, 100), Access.Item, Requirement.MayBeMissing);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            _ = outputs.AddArc("Arc", "Ar", "Fillet arc.", Access.Item);
            _ = outputs.AddCurveLocus("Locus A", "La", "Locus on the curve for the arc start.", Access.Item);
            _ = outputs.AddCurveLocus("Locus B", "Lb", "Locus on the curve for the arc end.", Access.Item);
        }

        #endregion

        protected override void Process(IDataAccess access)
        {
            _ = access.GetItemWithCurveAssistant(0, out object dataCubic, out ICurveAssistant assistant);
            _ = access.GetItem(1, out CurveLocus locus);
            _ = access.GetItem(2, out Field field);

            // A Rhino curve input is used as is; other curve types are converted through the
            // assistant.
            Curve curve = dataCubic as Curve;
            if (curve == null)
            {
                curve = assistant.ConvertToRhinoCurve(dataCubic);
                if (curve == null)
                {
                    access.AddError("Invalid Curve", "Curve could not be converted into a Rhino compliant curve.");
                    return;
                }
            }

            double τ;
            try
            {
                // ResolveLocus may throw, and its message becomes the component's error.
                τ = FilletCurve.ResolveLocus(locus, dataCubic, assistant, curve);
            }
            catch (Exception ex)
            {
                access.AddError("Invalid Locus", ex.Message);
                return;
            }

            var pt = curve.PointAt(τ);
            // Negative field values count by their magnitude, and values below 1e-12 leave every
            // output empty without an error.
            var rad = Math.Abs(field.ScalarAt(pt));

            if (rad < 1e-12)
            {
                // No need to fillet, so just return.
                return;
            }

            if (FilletCurve.FilletPoints(curve, τ, rad, out double τA, out double τB) == false)
            {
                access.AddError("Fillet Failure", "Fillet operation on curve failed.");
                return;
            }

            // Both arcs pass through the two points, each starting tangent to the curve at one of
            // them; they are the two ways around, and the shorter one is kept.
            var arc1 = new Arc(curve.PointAt(τA), curve.TangentAt(τA), curve.PointAt(τB));
            var arc2 = new Arc(curve.PointAt(τB), curve.TangentAt(τB), curve.PointAt(τA));

            // Loci are expressed on the original input through the assistant; when the assistant
            // yields NaN, the point itself becomes the locus.
            var locA = assistant.FindClosestParameter(dataCubic, arc1.StartPoint);
            var locB = assistant.FindClosestParameter(dataCubic, arc1.EndPoint);
            var curveLocus1 = double.IsNaN(locA) ? CurveLocus.FromPoint(arc1.StartPoint) : CurveLocus.FromParameter(locA);
            var curveLocus2 = double.IsNaN(locB) ? CurveLocus.FromPoint(arc1.EndPoint) : CurveLocus.FromParameter(locB);
            if (arc1.Length < arc2.Length)
            {
                access.SetItem(0, arc1);
                access.SetItem(1, curveLocus1);
                access.SetItem(2, curveLocus2);
            }
            else
            {
                // For arc2 the loci are swapped, so Locus A is still the arc's start.
                access.SetItem(0, arc2);
                access.SetItem(1, curveLocus2);
                access.SetItem(2, curveLocus1);
            }
        }

    }
}
