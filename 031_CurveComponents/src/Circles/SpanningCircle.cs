using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace CurveComponents.Circles;

/// <summary>
/// Implements the "Spanning Circle" component. This component creates a spanning or minimum circle
/// that contains all the input points.
/// </summary>
[Author("ExampleAuthor")]
[IoId("00000000-2a6c-4e74-98ee-4d6e2503dc8b")]
public sealed class SpanningCircle : Component
{
  /// <summary>
  /// Build a component that will construct a spanning circle for a set of points.
  /// </summary>
  public SpanningCircle()
    : base(new Nomen("Spanning Circle",
      "Create the minimum, or spanning, circle for a set of points.",
      "Curve", "Conic", 10, (Rank)21))
  {
  }

  /// <summary>
  /// Read a component instance from a stream.
  /// </summary>
  /// <param name="reader">Reader.</param>
  public SpanningCircle(IReader reader) : base(reader)
  {
  }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPlane("Plane", "Pl", "Plane for the spanning circle solution.").Set(Plane.WorldXY);
    inputs.AddPoint("Points", "Pt", "Points to contain.", Access.Twig).Set(new[]
    {
      new Point3d(0.0, 0.0, 0.0), new Point3d(1.0, 0.0, 0.0), new Point3d(1.0, 1.0, 0.0),
      new Point3d(0.5, 0.5, 0.0), new Point3d(0.3, 1.2, 0.0),
    });
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddCircle("Circle", "Ci", "Smallest circle containing all the points.");
    outputs.AddInteger("Indices", "Ix", "Indices of points which define the circle boundary.", Access.Twig);
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    // Points are projected into the plane and come back as plane coordinates, so X and Y here are
    // local to that plane.
    access.GetPointsInPlane(0, 1, out var plane, out _, out var ppts);
    access.VerifyNonEmpty(ppts, "points");

    switch (ppts.Length)
    {
      // A single point gives a zero radius circle at that point, with index 0 as its only boundary
      // point.
      case 1:
        access.SetItem(0, new Circle(plane.PointAt(ppts[0].X, ppts[0].Y), 0.0));
        access.SetTwig(1, new int[1]);
        break;
      default:
        // The solver works on the in-plane coordinates; the centre is mapped back to world space
        // through the plane afterwards.
        if (!Circle.TrySmallestEnclosingCircle(ppts, 1e-6, out var circle, out var indices))
        {
          access.AddError("Invalid Input", "Enclosing circles require at least two valid points.");
          return;
        }

        // Radius is unchanged by the plane mapping because the plane axes are unit length.
        access.SetItem(0, new Circle(plane.PointAt(circle.Center.X, circle.Center.Y), circle.Radius));
        access.SetTwig(1, indices);
        break;
    }
  }
}
