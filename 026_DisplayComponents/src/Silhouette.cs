/*
 * Finds the outline of a mesh or surface-like shape as seen through a viewport and returns it
 * twice: once flattened onto a view plane and once lying on the shape. Meshes are used as given;
 * other inputs go through SurfaceBroker, which turns them into a Surface, Brep or SubD.
 * RhinoCommon's Silhouette.Compute then runs with the solution's absolute and angle tolerances.
 * Each resulting curve is duplicated: one copy is projected, the other is kept in model space, and
 * both sets are joined before output.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Rhino.DocObjects;
using Rhino.Geometry;
using IReader = GrasshopperIO.IReader;

namespace DisplayComponents;

[Author("ObleDor")]
[IoId("00000000-6fea-4850-a7f2-159f0e100cc1")]
public sealed class Silhouette : Component, IPinCushion
{
    public Silhouette()
        : base(new Nomen(
            "Silhouette",
            "Compute the silhouette of a shape based on a view projection.",
            "Display", "View", 50, Rank.Obscure))
    {
    }

    public Silhouette(IReader reader)
        : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        // The default shape is a box 4 wide, 2 deep and 1 tall, standing on the world XY plane
        // from z = 0 to z = 1.
        Box defBox = new Box(
            Plane.WorldXY,
            new Interval(-2.0, 2.0),
            new Interval(-1.0, 1.0),
            new Interval(0.0, 1.0)
        );
        inputs.AddGeneric("Shape", "Sh", "Mesh or surface shape for silhouettes.")
            .Set(defBox);
        // The default view is a parallel projection from (20, 20, 8) towards (5, 5, 2), so its
        // direction is (-15, -15, -6). The frustum is 20 wide and 10 tall, with clipping from 1 to
        // 100.
        ViewportInfo defVp = new ViewportInfo
        {
            IsParallelProjection = true
        };
        defVp.SetCameraLocation(new Point3d(20.0, 20.0, 8.0));
        defVp.TargetPoint = new Point3d(5.0, 5.0, 2.0);
        // The direction is taken from the target and location set just above, so it must come
        // after both of them.
        defVp.SetCameraDirection((defVp.TargetPoint - defVp.CameraLocation));
        defVp.SetFrustum(-10.0, 10.0, -5.0, 5.0, 1.0, 100.0);
        // The up vector is derived from the camera location and direction already set, with a zero
        // angle argument.
        defVp.SetCameraUp(ViewportInfo.CalculateCameraUpDirection(
            defVp.CameraLocation,
            defVp.CameraDirection,
            0.0));
        inputs.AddView("View", "Vw", "View projection.")
            .Set(defVp);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddCurve("Silhouette 2D", "S2", "Silhouette curves projected onto the view plane.",
            Access.Twig);
        outputs.AddCurve("Silhouette 3D", "S3", "Silhouette curves coincident with the shape.",
            Access.Twig);
    }

    /// <summary>
    /// Only the absolute tolerance pin is offered, which matches the GetTolerance call that reads
    /// absTol in Process.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    {
        get
        {
            yield return AbsoluteTolerancePin.Id;
        }
    }

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out object? rawShape);
        access.GetItem(1, out ViewportInfo? view);
        access.GetTolerance(out double absTol);
        Angle angleTol = default;
        access.GetTolerance(out angleTol);

        GeometryBase? geometry = null;
        // Any input that is neither a mesh nor one of the three surface-like kinds leaves geometry
        // null and ends in the error below.
        if (rawShape is Mesh mesh)
        {
            geometry = mesh;
        }
        else
        {
            switch (SurfaceBroker.CastOrConvert(
                rawShape,
                out Surface? surface,
                out Brep? brep,
                out SubD? subd))
            {
                case SurfaceLikeType.Surf:
                    geometry = surface;
                    break;
                case SurfaceLikeType.Brep:
                    geometry = brep;
                    break;
                case SurfaceLikeType.SubD:
                    geometry = subd;
                    break;
            }
        }

        if (geometry is null)
        {
            access.AddError("Invalid Shape", "Shape must either be a surface or a mesh.");
            return;
        }

        // Only boundary silhouettes are requested. No cutting planes are given, so no section
        // curves are added.
        SilhouetteType type = SilhouetteType.Boundary;

        Plane[] cuttingPlanes = [];
        Rhino.Geometry.Silhouette[] sil = Rhino.Geometry.Silhouette.Compute(
            geometry,
            type,
            view!,
            absTol,
            angleTol.Radians,
            cuttingPlanes,
            access.Solution.Token);

        if (sil.IsNullOrEmpty())
        {
            access.AddWarning("Empty Silhouette",
                "There were no silhouettes found. This may or may not be a mistak.");
            return;
        }

        // The projection plane keeps the orientation of the near frustum plane but passes through
        // the target point. S2 therefore lies flat in the plane through the target, facing the
        // camera.
        Plane plan = view!.FrustumNearPlane;
        plan.Origin = view.TargetPoint;
        Transform xForm = Transform.PlanarProjection(plan);

        Curve[] xCrvs = new Curve[sil.Length];
        Curve[] sCrvs = new Curve[sil.Length];
        for (int i = 0; i < sil.Length; i++)
        {
            // Two copies are made so that projecting one does not move the curve that is output as
            // S3.
            Curve viewCopy = sil[i].Curve.DuplicateCurve();
            Curve modelCopy = sil[i].Curve.DuplicateCurve();
            viewCopy.Transform(xForm);
            xCrvs[i] = viewCopy;
            sCrvs[i] = modelCopy;
        }

        // Joining uses a fixed 1e-5 tolerance rather than absTol, so each output may hold fewer
        // curves than the number of silhouettes found.
        xCrvs = Curve.JoinCurves(xCrvs, 1e-5);
        sCrvs = Curve.JoinCurves(sCrvs, 1e-5);

        access.SetTwig(0, xCrvs);
        access.SetTwig(1, sCrvs);
    }
}
