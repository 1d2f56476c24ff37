/*
 * Builds a rectangle on an edge line so that it has a given signed area. The edge ends are
 * projected onto the base plane, and the height direction is the plane normal crossed with the
 * edge. The height length is the area divided by the edge length.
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
  /// Rectangle from edge and area component.
  /// </summary>
  [IoId("00000000-95C6-4A5F-A9BE-62FAD895C7D2")]
  [Author("ObleDor")]
  public sealed class RectangleFromArea : Component
  {
    /// <summary/>
    public RectangleFromArea() : base(new Nomen("Rectangle From Area", "Create a rectangle out of an edge and an area.", "Curve", "Polygon", 0, Rank.Normal))
    {
    }
    #region component boilerplate
    /// <summary/>
    public RectangleFromArea(IReader reader) : base(reader)
    {
    }
    /// <summary/>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPlane("Base Plane", "Pl", "Rectangle base plane.").Set(Plane.WorldXY);
      inputs.AddLine("Edge", "Ed", "Rectangle edge.").Set(new Line(0, 0, 0, 1, 0, 0));
      inputs.AddNumber("Area", "Ar", "Signed rectangle area.").Set(2);
    }
    /// <summary/>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddRectangle("Rectangle", "Rc", "Rectangle with specified area.");
    }
    #endregion

    /// <summary>
    /// Contains the actual behavior of the component.
    /// </summary>
    /// <param name="access">Access to process data.</param>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Plane plane);
      access.GetItem(1, out Line edge);
      access.GetItem(2, out double area);

      var aEdge = plane.ClosestPoint(edge.From);
      var bEdge = plane.ClosestPoint(edge.To);
      // Projection happens before this check, so an edge of nonzero length can still collapse here
      // if it runs along the plane normal.
      access.VerifyNonCoincident(aEdge, bEdge, "edge start", "edge end"); // Cannot give even a vague recommendative normal

      var vecEdge = bEdge - aEdge;
      // Crossing Z with the edge turns the edge a quarter turn within the plane. A negative area
      // flips the scaled vector, which puts the rectangle on the other side of the edge.
      var vecHeight = Vector3d.CrossProduct(plane.ZAxis, vecEdge);
      vecHeight.Unitize();
      // Example: with the default unit edge along X and area 2, the height vector is (0, 2, 0),
      // giving a 1 by 2 rectangle.
      vecHeight *= area / vecEdge.Length;

      plane = new Plane(aEdge, vecEdge, vecHeight);

      access.SetItem(0, new Rectangle3d(plane, vecEdge.Length, vecHeight.Length));
    }
  }
}
