/*
 * Finds the point where two circles, treated as two steps of a linear blend, would shrink to
 * radius zero, and the orientation the blend would have there. A single parameter t, derived from
 * the two radii, places that point and scales the rotation between the two circle planes.
 */
using System.Linq;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Planes
{
  [IoId("00000000-6633-4e35-9e76-080ac830f967")]
  [Author("ObleDor")]
  public sealed class VanishingPlane : Component
  {
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public VanishingPlane() : base(new Nomen("Vanishing Plane", "Create the vanishing plane of a linear transformation of circles.", "Vector", "Plane", 1, Rank.Hidden))
    {
    }

    /// <summary>
    /// Reads an existing instance from IO.
    /// </summary>
    public VanishingPlane(IReader reader) : base(reader)
    {
    }
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCircle("First Circle", "A", "First circle in transformation bundle.", Access.Item, Requirement.MustExist).Set(
        new Circle(Point3d.Origin, 2)
        );
      inputs.AddCircle("Second Circle", "B", "Second circle in transformation bundle.", Access.Item, Requirement.MustExist).Set(
        new Circle(new Plane(
          new Point3d(4, 0, 0),
          Vector3d.YAxis,
          Vector3d.ZAxis
          ), 1)
        );
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPlane("Plane", "Pl", "Plane at the vanishing location and orientation of transformation bundle.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Circle A);
      access.GetItem(1, out Circle B);

      double d1 = A.Radius;
      double d2 = B.Radius;

      access.VerifyNonEqual(d1, d2, "first radius", "second radius");

      Line line = new(A.Center, B.Center);
      // The radius blends as d1 + t(d2 − d1), which is zero at this t. The radii must differ, or
      // the division has no finite result. The defaults d1 = 2 and d2 = 1 give t = 2, which places
      // the point at (8,0,0), beyond the second circle.
      double t = -d1 / (d2 - d1);
      Point3d position = line.PointAt(t);

      Vector3d v1 = A.Plane.XAxis;
      Vector3d v2 = A.Plane.YAxis;
      Quaternion q = Quaternion.Rotation(A.Plane, B.Plane);
      q.GetRotation(out double angle, out Vector3d axis);
      // Scaling the A-to-B angle by t extrapolates the turn the same way as the position. The
      // rotation centre does not matter here, because the rotation is only applied to direction
      // vectors.
      Transform xform = Transform.Rotation(angle * t, axis, Point3d.Origin);
      v1.Transform(xform);
      v2.Transform(xform);

      access.SetItem(0, new Plane(position, v1, v2));
    }
  }
}
