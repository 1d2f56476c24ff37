/*
 * Extrudes a curve or surface profile along a straight vector. A planar curve whose plane normal
 * is parallel or antiparallel to the span goes straight to Extrusion.Create with a signed length.
 * Any other curve uses Surface.CreateExtrusion, then kink splitting and planar capping when the
 * result is not already solid. For a surface profile, each boundary loop is extruded, the face and
 * a copy moved by the span are added as end faces, and all pieces are joined into one Brep.
 */
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Shapes;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Extrusion = Rhino.Geometry.Extrusion;
using NurbsSurface = Rhino.Geometry.NurbsSurface;
using Plane = Rhino.Geometry.Plane;
using Surface = Rhino.Geometry.Surface;

using G = Grasshopper2;
using IO = GrasshopperIO;
using R = Rhino;

namespace SurfaceComponents.Freeform
{
    [G::Author("KimT")]
    [IO::IoId("00000000-3e59-4631-9ba2-38a49431d197")]
    public sealed class ExtrudeLinear : Component
    {
        public ExtrudeLinear()
            : base(new G::UI.Nomen(
                "Extrude Linear",
                "Extrude a profile curve or single-face surface along a straight vector.",
                "Surface",
                "Freeform",
                6,
                (G::UI.Rank)21))
        {
        }

        public ExtrudeLinear(IO::IReader reader)
            : base(reader)
        {
            // Nothing to read.
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Profile", "Pr", "Profile curve or single-face surfaces.",
                G::Parameters.Access.Item,
                G::Parameters.Requirement.MayBeMissing).Set(new Triangle(
                    new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0.5, 0.7, 0)));
            inputs.AddVector("Span", "Sp", "Extrusion vector, controlling both the direction and length of the extrusion.",
                G::Parameters.Access.Item,
                G::Parameters.Requirement.MayBeMissing).Set(Vector3d.ZAxis);
            inputs.AddBoolean("Cap", "Cp", "If true, extrusion ends wil be capped.",
                ("Cap", "Close extrusion by capping the ends."),
                ("Open", "Leave extrusion open at both ends."),
                G::Parameters.Access.Item,
                G::Parameters.Requirement.MayBeMissing).Set(true);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Surface", "Sf", "Extrusion surface.",
                G::Parameters.Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            _ = access.GetItem(0, out object profile);
            _ = access.GetItem(1, out Vector3d span);
            _ = access.GetItem(2, out bool cap);

            Curve profile_curve = CurveBroker.ToRhinoCurve(profile);
            if (profile_curve is not null)
            {
                // The fast path needs a planar curve, because only then does the extrusion
                // direction follow from the plane normal.
                if (profile_curve.TryGetPlane(out Plane plane))
                {
                    // IsParallelTo returns 1 for parallel, -1 for antiparallel and 0 otherwise. A
                    // profile in WorldXY with span (0,0,-3) hits case -1 and is extruded with a
                    // height of -3.
                    switch (plane.ZAxis.IsParallelTo(span))
                    {
                        case 1:
                            // The span length becomes the height and the cap flag goes straight
                            // through, so the capping branch below is not used on this path.
                            access.SetItem(0, Extrusion.Create(profile_curve, span.Length, cap).ToBrep());
                            return;
                        case -1:
                            access.SetItem(0, Extrusion.Create(profile_curve, -span.Length, cap).ToBrep());
                            return;
                    }
                }
                // Non-planar curves, and spans that are oblique to the profile plane, reach this
                // general extrusion.
                Brep brep = Surface.CreateExtrusion(profile_curve, span)?.ToBrep();
                if (brep is null)
                {
                    access.AddError("Failed Extrusion", "Curve extrusion failed for unknown reasons.");
                    return;
                }

                brep.Faces.SplitKinkyFaces();

                // The cap test looks at whether the result is solid, not whether the profile is
                // closed. A closed result, such as one already capped, is left as it is.
                if (cap && !brep.IsSolid)
                {
                    access.GetTolerance(out double tol);
                    Brep capped = brep.CapPlanarHoles(tol);
                    brep = (capped is null) ? brep : capped;
                    // When capping fails, the error is added and the uncapped Brep from above is
                    // still output.
                    if (capped is null)
                        access.AddError("Failed Cap", "Extrusion could not be successfully capped.");
                }

                access.SetItem(0, brep);
            }
            else
            {
                Brep srf = SurfaceBroker.ToBrep(profile);
                if (srf is not null)
                {
                    var cs = new List<Curve>();
                    foreach (var edge in srf.Edges)
                    {
                        // Only boundary edges, those with a single adjacent face, are collected.
                        // Shared seams inside the face are left out.
                        if (edge.AdjacentFaces().Length == 1)
                            cs.Add(edge.DuplicateCurve());
                    }

                    access.GetTolerance(out double tol);
                    Curve[] joins = Curve.JoinCurves(cs, tol);

                    List<Brep> breps = new List<Brep>();
                    foreach (var join in joins)
                    {
                        Brep brep = Surface.CreateExtrusion(join, span)?.ToBrep();
                        if (brep is not null)
                        {
                            brep.Faces.SplitKinkyFaces();
                            breps.Add(brep);
                        }
                    }

                    // Both end faces are always added, because a straight span never brings the
                    // profile back onto itself.
                    breps.Add(srf);

                    srf = srf.DuplicateBrep();
                    // The copy is moved by the full span, which puts it exactly at the open far
                    // end of the side walls.
                    _ = srf.Translate(span);
                    breps.Add(srf);

                    // If joining gives more than one piece, an error is reported but the first
                    // fragment is still output.
                    Brep[] result = Brep.JoinBreps(breps, tol);
                    if (result.Length == 1)
                    {
                        access.SetItem(0, result[0]);
                    }
                    else
                    {
                        access.AddError("Failed Extrusion", "Extrusion resulted in disjoint fragments.");
                        access.SetItem(0, result[0]);
                    }
                }
                else
                    access.AddError("Invalid Profile", "The profile input could not be resolved to either a curve or a face.");
            }
        }
    }
}
