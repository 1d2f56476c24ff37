/*
 * Extrudes an edge line into a rectangle, using a height and a direction hint. The plane takes its
 * X axis from the edge and its Y axis from the hint, so the height runs along the part of the hint
 * perpendicular to the edge. A zero-length edge gives a zero-width rectangle plus a warning. A
 * hint parallel to the edge gives a warning and no output.
 */
using GrasshopperIO;

using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Parameters;
using Grasshopper2.Extensions;

using Rhino.Geometry;


namespace CurveComponents.Polygons
{
  /// <summary>
  /// Rectangle from edge line component.
  /// </summary>
  [IoId("00000000-A2F8-4ED3-9D0E-ABCF5CCF4944")]
  [Author("ObleDor")]
  public sealed class RectangleFromLine : Component
  {
    /// <summary/>
    public RectangleFromLine() : base(new Nomen("Rectangle From Edge", "Create a rectangle by extruding an edge line.", "Curve", "Polygon", 0, Rank.Normal))
    {
    }
    #region component boilerplate
    /// <summary/>
    public RectangleFromLine(IReader reader) : base(reader)
    {
    }
    /// <summary/>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddLine("Edge Line", "Ln", "Rectangle edge line.").Set(new Line(0, 0, 0, 3, 2, 0));
      inputs.AddNumber("Height", "Hg", "Height of rectangle.").Set(3);
      inputs.AddVector("Direction", "Dr", "Direction hint for extrusion.").Set(Vector3d.ZAxis);
    }
    /// <summary/>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddRectangle("Rectangle", "Rc", "Rectangle.");
    }
    #endregion

    /// <summary>
    /// Contains the actual behavior of the component.
    /// </summary>
    /// <param name="access">Access to process data.</param>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Line edge);
      access.GetItem(1, out double height);
      access.GetItem(2, out Vector3d direction);

      access.VerifyNonZeroVector(direction, "Direction hint"); // Will trigger an error for zero vectors

      // The 1e-64 threshold only catches edges that are practically exactly zero length, where the
      // edge supplies no X axis.
      if (edge.Length < 1e-64)
      {
        access.AddWarning("Zero Length Base.", "Zero length base lines result in orientational ambiguity.");
        // Here the X axis is any vector perpendicular to the hint, so the inputs do not fix the
        // rectangle's rotation about the hint.
        var pl = new Plane(edge.From, direction.CreatePerpendicular(), direction);
        var rc = new Rectangle3d(pl, 0, height);
        access.SetItem(0, rc);
        return;
      }

      var plane = new Plane(edge.From, edge.Direction, direction);
      if (!plane.IsValid)
      {
        access.AddWarning("Parallel Direction.", "The direction hint is parallel to the edge line, so no rectangle can be oriented.");
        return;
      }
      // With the default edge from (0, 0, 0) to (3, 2, 0), about 3.61 long, and height 3 along Z,
      // the rectangle stands vertically on the edge.
      var rectangle = new Rectangle3d(plane, edge.Length, height);

      access.SetItem(0, rectangle);
    }
  }
}
