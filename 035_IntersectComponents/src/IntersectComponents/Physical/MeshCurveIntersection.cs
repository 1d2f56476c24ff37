/*
 * Intersects a mesh with one curve by first turning the curve into a Rhino PolylineCurve and then
 * running a mesh-polyline intersection. It returns the hit points and, in a parallel list, the
 * face index for each point. Line, polyline, triangle and rectangle inputs become polylines
 * directly. Other curve types go through the curve assistant: they are used as-is if already
 * polyline-shaped, and otherwise approximated within the absolute and angular tolerances. Any
 * conversion failure adds an error and leaves both outputs unset.
 */
using System;
using System.Collections.Generic;

using GrasshopperIO;

using Rhino.Geometry.Intersect;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

namespace IntersectComponents.Physical;

[IoId("00000000-7970-4be1-8af5-141bed3084ec")]
[Author("VelnefenP")]
public sealed class MeshCurveIntersection : Component, IPinCushion
{
    public MeshCurveIntersection() : base(new Nomen("Mesh-Curve", "Find the intersection of a mesh with a curve.", "Intersect", "Intersection", 10, Rank.Normal)) { }
    public MeshCurveIntersection(IReader reader) : base(reader) { }

    protected override Grasshopper2.UI.Icon.IIcon IconInternal => Grasshopper2.UI.Icon.AbstractIcon.FromResource("MeshCurveIntersection", typeof(MeshCurveIntersection));

    protected override void AddInputs(InputAdder inputs)
    {
        var mesh = Rhino.Geometry.Mesh.CreateFromPlane(Rhino.Geometry.Plane.WorldXY, new(-5, 5), new(-5, 5), 5, 5);
        inputs.AddMesh("Mesh", "Ms", "Mesh to intersect.", Access.Item).Set(mesh);

        var controlPoints = new Rhino.Geometry.Point3d[]
        {
            new(-5, 0, 3),
            new(-4.2, 0, 3),
            new(-2.7, 0, -7.3),
            new(-0.7, 0, 3.5),
            new(0.7, 0, 3.5),
            new(2.7, 0, -7.3),
            new(4.2, 0, 3),
            new(5, 0, 3),
        };
        // The control points alternate between z = 3 and z = -7.3, above and below the default
        // mesh, which lies in the XY plane at z = 0.
        var curve = Rhino.Geometry.NurbsCurve.Create(false, 3, controlPoints);
        inputs.AddCurve("Curve", "Cr", "Curve to intersect with the mesh.", Access.Item).Set(curve);
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddPoint("Points", "Pt", "Intersection points.");
        outputs.AddInteger("Face Indices", "Fi", "Intersection face index for each point");
    }
    /// <summary>
    /// Declares the absolute and angular tolerance pins, matching the two tolerances that Process
    /// reads.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    {
        get
        {
            yield return AbsoluteTolerancePin.Id;
            yield return AngularTolerancePin.Id;
        }
    }
    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out Rhino.Geometry.Mesh mesh);
        access.GetItemWithCurveAssistant(1, out var value, out var assistant);
        access.GetTolerance(out double absTol);
        Angle angleTol = default;
        // The angle tolerance is read through a separate call; the out variable's type decides
        // which tolerance is returned.
        access.GetTolerance(out angleTol);

        // absTol later serves as the maximum deviation and, halved, as the minimum segment length
        // in ToPolyline, so it must not be negative.
        access.RectifyNonNegative(ref absTol, nameof(absTol));

        Rhino.Geometry.PolylineCurve crv;
        // Straight-edged shapes map exactly onto polylines, with no approximation.
        if (value is Rhino.Geometry.Line line)
        {
            // A line becomes a two-point polyline from its start to its end.
            crv = new([line.From, line.To]);
        }
        else if (value is Rhino.Geometry.Polyline polyline)
        {
            crv = new(polyline);
        }
        else if (value is Triangle tri)
        {
            crv = new(tri.ToPolyline());
        }
        else if (value is Rhino.Geometry.Rectangle3d rect)
        {
            crv = new(rect.ToPolyline());
        }
        else
        {
            var rCrv = assistant.ConvertToRhinoCurve(value);
            if (rCrv is null || !rCrv.IsValid)
            {
                access.AddError("Invalid Curve", "Curve could not be converted to a Rhino curve type.");
                return;
            }

            // A curve that is already polyline-shaped keeps its exact vertices.
            if (rCrv.TryGetPolyline(out var p))
            {
                crv = new(p);
            }
            else
            {
                // The arguments are max deviation, angle tolerance, minimum and maximum segment
                // length. For example, absTol 0.01 and an angle of 10° give deviation 0.01, angle
                // 0.01745 rad (a tenth of 10°), minimum segment 0.005 and maximum 1e6.
                crv = rCrv.ToPolyline(absTol, angleTol.Radians / 10, absTol / 2, 1e6);
            }
        }

        // Catches a null from ToPolyline as well as invalid polylines from any branch above.
        if (crv is null || !crv.IsValid)
        {
            access.AddError("Invalid Curve", "Curve could not be converted to a polyline.");
            return;
        }

        // cutFaces is filled in step with cutPoints, one face index for each point.
        var cutPoints = Rhino.Geometry.Intersect.Intersection.MeshPolyline(mesh, crv, out var cutFaces);

        access.SetTwig(0, Garden.TwigFromList(cutPoints, metas: default, nulls: default));
        access.SetTwig(1, Garden.TwigFromList(cutFaces, metas: default, nulls: default));
    }
}
