/*
 * Builds a perspective viewport that looks straight through the centre of a rectangle from its
 * normal side. The frame is exactly filled horizontally for a 36 mm wide sensor at the given lens
 * length. The half-angle comes from the lens length and sets the camera distance. The near and far
 * planes scale with that distance, and the resulting view angle is returned in degrees rounded to
 * two places.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using IReader = GrasshopperIO.IReader;

namespace DisplayComponents;

[Author("ObleDor")]
[IoId("00000000-5922-486f-9c5c-e345f2cb47ff")]
public sealed class ViewFromFrame : Component
{
    public ViewFromFrame()
        : base(new Nomen(
            "Perspective From Frame",
            "Create a perspective view looking through the centre of a rectangular frame.",
            "Display", "View", 0, Rank.Obscure))
    {
    }

    public ViewFromFrame(IReader reader)
        : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        // The default frame stands upright in the world XZ plane, 60 wide and 30 tall, with its
        // bottom edge on the X axis. Its normal is the negative Y axis.
        Rectangle3d frame = new Rectangle3d(
            new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.ZAxis),
            new Interval(-30.0, 30.0),
            new Interval(0.0, 30.0));

        inputs.AddRectangle("Frame", "Fr", "Framing rectangle of the view.")
            .Set(frame);

        CreateSimplePerspectiveView.AddLensLengthPresets(inputs.AddNumber(
            "Lens Length", "Ll", "Lens length (in millimetres) for a canonical 36mm sensor.",
            new UiNumber(0, 50M, 25M, 500M))
        );

        // The frame input is hidden from the viewport preview.
        inputs[0].Display = ObjectDisplay.Hidden;
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddView("View", "Vw", "View looking at the frame.");
        outputs.AddAngle("View Angle", "An", "The resulting view angle.");
    }

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out Rectangle3d frm);
        access.GetItem(1, out double len);
        // The lens length is kept within 1 to 1e6, which keeps the tangent below finite and
        // non-zero.
        access.RectifyDomain(ref len, (1.0, 1e6), "lens length");
        // MakeIncreasing ensures the frame's intervals increase, so the width and height used
        // below are positive.
        frm.MakeIncreasing();

        const double sensorSize = 36.0; // width in millimetres
        double width = frm.Width;

        // Example with the default 60 wide frame and 50 mm lens: the half-angle is atan(0.36),
        // about 19.8 degrees, and the distance is 30 / 0.36 ≈ 83.33. The camera then sits at (0,
        // -83.33, 15).
        double halfAngle = Math.Atan(sensorSize / (2.0 * len));
        double distance = width / 2.0 / Math.Tan(halfAngle);
        Point3d cameraLocation = frm.Center + frm.Plane.Normal * distance;
        Point3d targetPoint = frm.Center;
        Vector3d cameraDirection = targetPoint - cameraLocation;
        cameraDirection.Unitize();
        Vector3d cameraUp = frm.Plane.YAxis;
        
        // The near plane is at 1% of the distance and the far plane at ten times the distance:
        // about 0.833 and 833.3 in the example.
        const double scale = 0.01;
        double near = scale * distance;
        const double overScale = 10.0;
        double far = overScale * distance;
        // The frustum extents are the frame's half sizes scaled down to the near plane. In the
        // example they are 0.3 and 0.15.
        double right = width / 2.0 * (near / distance);
        double height = frm.Height / 2.0 * (near / distance);

        // Compose resulting viewport info.
        ViewportInfo vp = new ViewportInfo
        {
            IsPerspectiveProjection = true
        };
        vp.SetCameraLocation(cameraLocation);
        vp.SetCameraDirection(cameraDirection);
        vp.SetCameraUp(cameraUp);
        vp.TargetPoint = targetPoint;
        vp.SetFrustum(-right, right, -height, height, near, far);

        access.SetItem(0, vp);
        access.SetItem(1, Angle.FromDegrees(Math.Round(RhinoMath.ToDegrees(vp.CameraAngle), 2)));
    }
}
