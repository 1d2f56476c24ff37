/*
 * Rolls a viewport about its viewing direction. The input viewport is copied, and the up vector is
 * taken from the optional field at the camera location or else from the current camera up. That
 * vector is rotated by the tilt angle about the camera direction and becomes the new up, so
 * location, target and frustum stay unchanged.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Rhino.DocObjects;
using Rhino.Geometry;
using IReader = GrasshopperIO.IReader;

namespace DisplayComponents;

[Author("ObleDor")]
[IoId("00000000-0f4e-4eab-853c-e368c7c7cbbe")]
public sealed class TiltView : Component
{
    public TiltView()
        : base(new Nomen(
            "Tilt View",
            "Rotate a view around the camera-target axis.",
            "Display", "View", 10, Rank.Obscure))
    {
    }

    public TiltView(IReader reader)
        : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddView("View", "Vw", "View to tilt.");
        inputs.AddField("Up Direction", "Up", "Optional up direction at view point.",
            Access.Item, Requirement.MayBeMissing);
        inputs.AddAngle("Tilt Angle", "An", "Tilt angle to apply to view.")
            .Set(Angle.FromDegrees(0.0));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddView("View", "Vw", "View with modified projection.");
    }

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out ViewportInfo? vp);
        access.GetItem(1, out Field? up);
        access.GetItem(2, out Angle angle);

        // Working on a copy leaves the incoming viewport unchanged.
        vp = new ViewportInfo(vp);
        Vector3d vup = vp.CameraUp;
        if (up is not null)
        {
            vup = up.VectorAt(vp.CameraLocation);
        }

        // A 90 degree tilt turns the up vector a quarter turn about the viewing axis, so what was
        // vertical on screen becomes horizontal.
        vup.Rotate(angle.Radians, vp.CameraDirection);
        vp.SetCameraUp(vup);

        access.SetItem(0, vp);
    }
}
