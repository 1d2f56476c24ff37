/*
 * Defines a component that takes a twig of points and one plane, and outputs a planar surface
 * covering the points' projections. Process finds the plane parameters of each usable point and
 * grows a u and a v interval from them. It then pads both intervals and builds a PlaneSurface from
 * them. With no usable point, it reports an error and sets no output.
 */
using System;

using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Parameters;

using GrasshopperIO;

using MeshComponents.Freeform;

using Rhino.Geometry;

namespace MeshComponents.Freeform
{
    /// <summary>
    /// Creates a planar surface on a plane, containing all the points projected onto it.
    /// </summary>
    [IoId("00000000-d4ea-468f-8df3-4d9e91790172")]
    [Grasshopper2.Author("ObleDor")]
    public sealed class TesselationPlaneMigration : MigrationAideComponent
    {
        public TesselationPlaneMigration()
        : base(
            "Tesselation Plane",
            "Create a planar surface on a plane, containing all the points projected onto it.",
            "Mesh",
            "Freeform")
        { }

        public TesselationPlaneMigration(IReader reader)
        : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint
            (
                "Points",
                "Pt",
                "Points the surface must contain.",
                Access.Twig,
                Requirement.MustExist
            );
            inputs.AddPlane
            (
                "Plane",
                "Pl",
                "Plane of the surface.",
                Access.Item,
                Requirement.MustExist
            );
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface
            (
                "Surface"
                , "Sf"
                , "Planar surface on the plane, containing all projected points."
                , Access.Item
            );
        }

        protected override void Process(Grasshopper2.Components.IDataAccess access)
        {
            access.GetTwig<Point3d>(0, out var points);
            access.GetItem<Plane>(1, out var plane);

            //the points are projected onto the plane and the surface spans their bounding box plus a margin
            var u = Interval.Unset;
            var v = Interval.Unset;
            foreach (var p in points.NonNullItems)
            {
                if (!p.IsValid)
                    continue;
                // Points whose closest parameter cannot be found are skipped rather than failing
                // the whole twig.
                if (!plane.ClosestParameter(p, out double pu, out double pv))
                    continue;
                // Interval.Unset is invalid, so the first usable point starts each interval and
                // later points widen it. For example, u values 2, -1 and 5 give [2,2], then
                // [-1,2], then [-1,5].
                u = u.IsValid ? Interval.FromUnion(u, new Interval(pu, pu)) : new Interval(pu, pu);
                v = v.IsValid ? Interval.FromUnion(v, new Interval(pv, pv)) : new Interval(pv, pv);
            }
            // Reached when the twig is empty or every point was null, invalid or unprojectable.
            if (!u.IsValid || !v.IsValid)
            {
                access.AddError("No Points", "None of the points could be projected onto the plane.");
                return;
            }
            // The pad is a tenth of the longer side, but at least 1. Lengths 6 and 20 give a
            // margin of 2, while a single point (lengths 0) gives 1, so the surface is 2 by 2
            // instead of degenerate.
            double margin = Math.Max(Math.Max(u.Length, v.Length) * 0.1, 1.0);
            u = new Interval(u.Min - margin, u.Max + margin);
            v = new Interval(v.Min - margin, v.Max + margin);
            access.SetItem(0, new PlaneSurface(plane, u, v));
        }
    }
}
