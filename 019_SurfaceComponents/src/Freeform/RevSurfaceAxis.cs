/*
 * Revolves a profile curve a full turn around an axis line. By default this is an arc revolved
 * about a vertical line from z = -2 to z = 2. A curve that cannot be converted produces an error
 * and no output. Otherwise, as in the angled component, the result becomes NURBS unless profile
 * and axis are coplanar.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Freeform
{
  [Author("JordanP")]
  [IoId("00000000-e4f2-4ff2-ad75-838d98051b2e")]
  public sealed class RevSurfaceAxis
    : Component
  {
    public RevSurfaceAxis()
      : base(new Nomen(
        "Rev Surface Axis",
        "Create a surface of revolution by fully sweeping a curve around an axis.",
        "Surface", "Freeform",
        3, (Rank)10))
    {
    }

    public RevSurfaceAxis(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCurve("Profile Curve", "Pr",
        "Profile curve.",
        Access.Item)
        .Set(new Arc(new Point3d(1, 0, -1), new Point3d(0.6, 0, 0), new Point3d(1, 0, 1)));
      // This input is a line that is used directly as the revolution axis, and its two end points
      // are what AreCoplanar measures.
      inputs.AddLine("Axial Plane", "Ax",
        "Axial plane of revolution.",
        Access.Item)
        .Set(new Line(0, 0, -2, 0, 0, 2));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("Rev Surface", "Sf",
        "Surface of revolution constructed out of profile curve and axis.",
        Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object input);
      access.GetItem(1, out Line axial);

      var curve = CurveBroker.ToRhinoCurve(input);
      if (curve is null)
      {
        access.AddError(
          $"The '{access.NameIn(0)}' input is not a valid curve.",
          "Only data which can be converted into a valid Rhino curve can be used as the profile for a surface of revolution.");
        return;
      }
      // This overload takes only the curve and the axis, so no angle range is applied.
      Surface surface = Rhino.Geometry.RevSurface.Create(curve, axial);
      // A null result from Create skips the conversion and reaches the output as null.
      if (surface is not null && !RevSurface.AreCoplanar(axial, curve)) surface = surface.ToNurbsSurface();
      access.SetItem(0, surface);
    }
  }
}
