/*
 * Holds a straight edge as two end points plus two unit normals, and classes it as Front, Back or
 * Silhouette from the signs of the normals' Z parts. Transform returns a new edge instead of
 * changing this one. Render draws only the X and Y of the two points as a round-capped line. Store
 * and the reader constructor save and load the four vectors.
 */
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Display;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.Extensions;
using Grasshopper2.Display;

namespace Grasshopper2.UI.Crystallography
{
  public class CrystalEdge : IStorable
  {
    #region Storage Keys
    const string IoPoint0Key = "Point0";
    const string IoPoint1Key = "Point1";
    const string IoNormal0Key = "Normal0";
    const string IoNormal1Key = "Normal1";
    #endregion

    public CrystalEdge(Locus point0, Locus point1, Locus normal0, Locus normal1)
    {
      Point0 = point0;
      Point1 = point1;
      Normal0 = normal0;
      Normal1 = normal1;
      // A Z of exactly 0 counts as facing front; normals with Z of 0.3 and -0.2 make a Silhouette
      // edge.
      bool facing0 = Normal0.Z >= 0;
      bool facing1 = Normal1.Z >= 0;
      if (facing0 != facing1)
        Visibility = CrystalVisibility.Silhouette;
      else if (facing0 == true)
        Visibility = CrystalVisibility.Front;
      else
        Visibility = CrystalVisibility.Back;
    }

    public Locus Point0 { get; }
    public Locus Point1 { get; }
    public Locus Normal0 { get; }
    public Locus Normal1 { get; }
    public CrystalVisibility Visibility { get; }

    public CrystalEdge Transform(Transform transform)
    {
      var p0 = (Point3d)Point0;
      var p1 = (Point3d)Point1;
      p0.Transform(transform);
      p1.Transform(transform);

      var n0 = (Vector3d)Normal0;
      var n1 = (Vector3d)Normal1;
      // The midpoint of the untransformed end points is the anchor that both normals are
      // transformed about.
      var c0 = (Point3d)(0.5 * Point0 + 0.5 * Point1);

      n0 = n0.TransformDirection(transform, c0);
      n1 = n1.TransformDirection(transform, c0);
      // Normals are normalised again because the transform may scale or add perspective.
      n0.Unitize();
      n1.Unitize();

      return new CrystalEdge(p0, p1, n0, n1);
    }

    public void Render(global::Eto.Drawing.Graphics graphics, GuiseCurve guise)
    {
      // Z is dropped here, so the points must already be projected into graphics space.
      var p0 = new global::Eto.Drawing.PointF((float)Point0.X, (float)Point0.Y);
      var p1 = new global::Eto.Drawing.PointF((float)Point1.X, (float)Point1.Y);
      using var pen = new Pen(guise.Colour, guise.Stroke);
      pen.LineCap = PenLineCap.Round;
      graphics.DrawLine(pen, p0, p1);
    }

    public void Store(IWriter writer)
    {
      writer.SpatialVector(IoPoint0Key, Point0);
      writer.SpatialVector(IoPoint1Key, Point1);
      writer.SpatialVector(IoNormal0Key, Normal0);
      writer.SpatialVector(IoNormal1Key, Normal1);
    }

    /// <summary>
    /// Visibility is not stored; the main constructor works it out again from the read normals.
    /// </summary>
    public CrystalEdge(IReader reader)
      : this(reader.SpatialVector(IoPoint0Key), reader.SpatialVector(IoPoint1Key),
             reader.SpatialVector(IoNormal0Key), reader.SpatialVector(IoNormal1Key))
    { }
  }
}
