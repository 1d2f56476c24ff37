/*
 * Sweeps a profile along a rail by building sum surfaces, which carry the profile along the rail
 * without rotating it. A curve profile gives one sum surface, which is capped when requested, the
 * profile is closed and the rail is open. Any other profile is treated as a surface: its boundary
 * edges are joined into loops and each loop is summed with the rail. For an open rail, the
 * original face and a copy shifted by the rail's start-to-end vector are added as end faces, and
 * everything is joined into one Brep. Both paths split kinked faces before output.
 */
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Shapes;
using GrasshopperIO;
using Rhino.Geometry;
using System.Collections.Generic;
using Circle = Rhino.Geometry.Circle;
using Extrusion = Rhino.Geometry.Extrusion;
using Line = Rhino.Geometry.Line;
using Plane = Rhino.Geometry.Plane;
using Surface = Rhino.Geometry.Surface;

using G = Grasshopper2;
using IO = GrasshopperIO;
using R = Rhino;

namespace SurfaceComponents.Freeform
{
    [G::Author("KimT")]
    [IO::IoId("00000000-fac6-4964-8e92-89b23d58bf56")]
    public sealed class ExtrudeAlongCurve : Component
    {
        public ExtrudeAlongCurve()
            : base(new G::UI.Nomen(
                "Extrude Along Curve",
                "Extrude a profile curve or single-face surface along a rail curve to create an extrusion.",
                "Surface",
                "Freeform",
                6,
                (G::UI.Rank)10))
        {
        }

        public ExtrudeAlongCurve(IO::IReader reader)
            : base(reader)
        {
            // Nothing to read.
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Profile", "Pr", "Profile curve or face surfaces.",
                G::Parameters.Access.Item,
                G::Parameters.Requirement.MayBeMissing).Set(new Circle(Plane.WorldXY, 1.0));
            inputs.AddCurve("Curve", "Cr", "Extrusion rail curve.",
                G::Parameters.Access.Item,
                G::Parameters.Requirement.MayBeMissing).Set(new Line(0, 0, 0, 2, 2, 8));
            inputs.AddBoolean("Cap", "Cp", "Cap extrusion ends.",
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
            _ = access.GetItem(1, out object rail);
            _ = access.GetItem(2, out bool cap);

            // The rail is resolved first, so a bad rail stops the component before the profile is
            // looked at.
            Curve rail_ = CurveBroker.ToRhinoCurve(rail);
            if (rail_ is null)
            {
                access.AddError("Invalid Rail", "The rail data is not a known type of curve.");
                return;
            }

            Curve profile_curve = CurveBroker.ToRhinoCurve(profile);
            if (profile_curve is not null)
            {
                // The null-conditional makes a failed sum surface come out as a null Brep, which
                // is reported as a failed extrusion.
                Brep brep = Rhino.Geometry.SumSurface.Create(profile_curve, rail_)?.ToBrep();
                if (brep is null)
                {
                    access.AddError("Failed Extrusion", "Curve extrusion failed for unknown reasons.");
                    return;
                }

                // Splits faces at kinks, for example the corners of a polyline profile, so that
                // each smooth stretch becomes its own face.
                brep.Faces.SplitKinkyFaces();

                // Caps only when the ends are open planar holes. A circle along an open line gets
                // capped ends, while a closed rail brings the ends back together and the caps are
                // skipped.
                if (cap && profile_curve.IsClosed && !rail_.IsClosed)
                {
                    access.GetTolerance(out double tol);
                    Brep capped = brep.CapPlanarHoles(tol);
                    // If capping fails, the uncapped Brep is still output alongside the error.
                    brep = (capped is null) ? brep : capped;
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
                        // Edges with exactly one adjacent face form the outer boundary; seams
                        // shared by two faces are skipped. A face with a hole gives both an outer
                        // loop and a hole loop.
                        if (edge.AdjacentFaces().Length == 1)
                            cs.Add(edge.DuplicateCurve());
                    }

                    access.GetTolerance(out double tol);
                    // Joining the edge copies within document tolerance turns them into closed
                    // loops, each swept as one side wall.
                    Curve[] joins = Curve.JoinCurves(cs, tol);

                    List<Brep> breps = new List<Brep>();
                    foreach (var join in joins)
                    {
                        Brep brep = Rhino.Geometry.SumSurface.Create(join, rail_)?.ToBrep();
                        if (brep is not null)
                        {
                            brep.Faces.SplitKinkyFaces();
                            breps.Add(brep);
                        }
                    }

                    // A closed rail brings the profile back onto itself, so the start and end faces
                    // are left out.
                    if (!rail_.IsClosed)
                        breps.Add(srf);

                    // A duplicate is moved so the original face stays in the result as the start
                    // face. The copy is shifted by the rail's chord to become the end face.
                    srf = srf.DuplicateBrep();
                    _ = srf.Translate(rail_.PointAtEnd - rail_.PointAtStart);
                    if (!rail_.IsClosed)
                        breps.Add(srf);

                    // If joining leaves several pieces, an error is reported but the first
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
