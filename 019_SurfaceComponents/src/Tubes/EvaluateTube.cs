/*
 * Grasshopper component that evaluates a Tube at an angle around its axis and a profile parameter
 * along it. Process converts the angle to radians, asks the tube for both a point and a normal at
 * the same (u, v), and outputs both. The normal carries the point as metadata.
 */
using Rhino.Geometry;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Types;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using GrasshopperIO;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;

#pragma warning disable CA1861
#pragma warning disable GH2001

namespace SurfaceComponents.Tubes
{
  [IoId("00000000-cfd4-4613-adb5-e31b0435beb6")]
  [Author("JDoe")]
  public sealed class EvaluateTube : Component
  {
    public EvaluateTube() : base(new Nomen("Evaluate Tube", "Compute the location and normal of a tube at a $(u,v)$ parameter.", "Surface", "Analysis", 3, Rank.Normal))
    {
    }

    public EvaluateTube(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddTube("Tube", "Tb", "Tube to evaluate.").Set(new Tube(Plane.WorldXY, 2, 1, 0.5, 0.2));
      inputs.AddAngle("Around", "U", "Angular parameter.").Set(Angle.FromDegrees(0));
      // The slider runs from -2 to 3 to match the description. v reaches PointAt and NormalAt
      // exactly as entered, with no clamping here.
      inputs.AddNumber("Along", "V", "Profile parameter in the range $[-2,+3]$.", new UiNumber(2, 0, -2, 3));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPoint("Point", "Pt", "Point at given parameters.");
      outputs.AddVector("Normal", "Nr", "Normal vector at given parameters.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Tube tube);
      access.GetItem(1, out Angle uAngle);
      access.GetItem(2, out double v);

      // The angle is converted before evaluation, so a 90° input arrives as about 1.5708.
      var point = tube.PointAt(uAngle.Radians, v);
      var normal = tube.NormalAt(uAngle.Radians, v);
      // The point is attached as the normal's display anchor so the vector can be drawn from the
      // surface location; the point output carries no metadata.
      var meta = MetaData.Empty.Add(StandardNames.Display.Anchor, point);

      access.SetItem(0, point);
      access.SetItem(1, normal, meta);
    }
  }
}
