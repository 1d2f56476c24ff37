/*
 * Computes the segment between the facing surfaces of two spheres, measured along the line through
 * their centres. For separate spheres, this segment is their closest approach.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino.Geometry;

namespace CurveComponents.Lines;

[IoId("00000000-D1C7-491D-9D82-549208BFF038")]
[Author("JaneQ")]
public sealed class Line2Spheres : Component
{
  public Line2Spheres()
    : base(
        new Nomen("Line Between Spheres", "Create a line where two spheres are closest to each other.", "Curve", "Line",
        1))
  {
  }

  public Line2Spheres(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddSphere("First Sphere", "Sa", "First sphere for line.").Set(new[] { new Sphere(new Point3d(0, 0, 0), 1.0) });
    inputs.AddSphere("Second Sphere", "Sb", "Second sphere for line.").Set(new[] { new Sphere(new Point3d(2, 2, 0), 0.5) });
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddLine("Line", "Ln", "Shortest line between two spheres.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Sphere a);
    access.GetItem(1, out Sphere b);

    var centreA = a.Center;
    var centreB = b.Center;

    // Coincident centres would give no direction to unitize, so they are checked before the
    // direction is taken.
    access.VerifyNonCoincident(centreA, centreB, "first centre", "second centre");

    var delta = centreB - centreA;
    delta.Unitize();

    // Each centre moves by its own radius along the unit centre-to-centre direction. With the
    // defaults, the centres are about 2.83 apart, and moving them by 1 and 0.5 leaves a line of
    // about 1.33. If the spheres overlap, the ends cross over and the line runs backwards.
    centreA += delta * a.Radius;
    centreB -= delta * b.Radius;

    access.SetItem(0, new Line(centreA, centreB));
  }
}
