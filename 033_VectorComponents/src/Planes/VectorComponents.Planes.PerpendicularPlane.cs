/*
 * Builds a plane that stands upright on an input plane and runs along a guide line. The line's end
 * is moved to the same height above the base plane as its start. The line's direction then becomes
 * the new x-axis, and the base normal becomes the new y-axis. A line that has no length after this
 * step raises an error and produces a fallback plane.
 */
using System.Linq;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace VectorComponents.Planes
{
  [IoId("00000000-9b60-4692-b68f-80c1e83a75fa")]
  [Author("ObleDor")]
  public sealed class PerpendicularPlane : Component
  {
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public PerpendicularPlane() : base(new Nomen("Perpendicular Plane", "Create a plane perpendicular to a given plane, using a line segment as a guide.", "Vector", "Plane", 1, Rank.Normal))
    {
    }

    /// <summary>
    /// Reads an existing instance from IO.
    /// </summary>
    public PerpendicularPlane(IReader reader) : base(reader)
    {
    }
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPlane("Plane", "Pl", "Input plane.", Access.Item, Requirement.MustExist).Set(
        Plane.WorldXY
        );
      inputs.AddLine("Line", "Ln", "Guiding line.", Access.Item, Requirement.MustExist).Set(
        new Line(0, 2, 0, 2, 0, 0)
        );
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPlane("Plane", "Pl", "Plane perpendicular to input plane and coincident with guiding line.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Plane plane);
      access.GetItem(1, out Line line);

      // This is the signed offset of the line start from the plane. Reusing it for both endpoints
      // puts them at one height, so the rebuilt line runs parallel to the plane.
      double d1 = plane.DistanceTo(line.From);

      plane.ClosestParameter(line.From, out double u1, out double v1);
      plane.ClosestParameter(line.To, out double u2, out double v2);
      
      line.From = plane.PointAt(u1, v1, d1);
      line.To = plane.PointAt(u2, v2, d1);

      // A line along the plane normal collapses to a point. The fallback plane sits at that point
      // and is spanned by the base x-axis and the base normal.
      if (line.Length < RhinoMath.ZeroTolerance)
      {
        access.AddError("Invalid Line", "Input line may not be zero-length or perpendicular to base plane.");
        access.SetItem(0, new Plane(line.From, plane.XAxis, plane.ZAxis));
        return;
      }

      access.SetItem(0, new Plane(line.From, line.UnitTangent, plane.ZAxis));
    }
  }
}
