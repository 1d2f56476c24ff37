/*
 * Builds a vertical plane through a line. The line is first flattened to the height of its start
 * point. Its direction then becomes the x-axis and world Z the y-axis.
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
  [IoId("00000000-6999-4369-be6d-88b391fee6f2")]
  [Author("ObleDor")]
  public sealed class VerticalPlane : Component
  {
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public VerticalPlane() : base(new Nomen("Vertical Plane", "Create a vertical plane based on a line segment.", "Vector", "Plane", 1, Rank.Normal))
    {
    }

    /// <summary>
    /// Reads an existing instance from IO.
    /// </summary>
    public VerticalPlane(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddLine("Line", "Ln", "Line in plane.", Access.Item, Requirement.MustExist).Set(
        new Line(0, 0, 0, 2, 2, 0)
        );
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPlane("Plane", "Pl", "Vertical plane coincident with line.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Line line);
      line.ToZ = line.FromZ; // Make the line horizontal

      // A vertical or zero-length line has no length once flattened. In that case an error is
      // raised, and a plane at the line start spanned by world X and Z is still output.
      if (line.Length < RhinoMath.ZeroTolerance)
      {
        access.AddError("Invalid Line", "Input line may not be vertical or zero-length.");
        access.SetItem(0, new Plane(line.From, Vector3d.XAxis, Vector3d.ZAxis));
        return;
      }

      // The default line from (0,0,0) to (2,2,0) gives an x-axis of (0.707, 0.707, 0) and a normal
      // of (0.707, -0.707, 0).
      access.SetItem(0, new Plane(line.From, line.UnitTangent, Vector3d.ZAxis));


    }
  }
}
