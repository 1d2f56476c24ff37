// Stand-in for the host SDK: Rhino.Geometry.AngularDimension, an annotation showing the angle between
// two lines. It keeps its lines, points and text settings; nothing is drawn or measured as text.
using Rhino.DocObjects;

namespace Rhino.Geometry
{
  public class AngularDimension : Dimension
  {
    Line m_line1, m_line2;
    Point3d m_point1, m_point2, m_arcPoint;

    public AngularDimension(Line line1, Point3d pointOnLine1, Line line2, Point3d pointOnLine2, Point3d pointOnAngularDimensionArc)
    {
      m_line1 = line1;
      m_line2 = line2;
      m_point1 = pointOnLine1;
      m_point2 = pointOnLine2;
      m_arcPoint = pointOnAngularDimensionArc;
    }

    public override AnnotationType AnnotationType => AnnotationType.Angular;

    public double TextHeight { get; set; } = 1.0;
    public double ArrowSize { get; set; } = 1.0;
    public int AngleResolution { get; set; }
    public DimensionStyle.AngleDisplayFormat AngleFormat { get; set; }
    public bool ForceDimensionLineBetweenExtensionLines { get; set; }

    public override bool Transform(Transform xform)
    {
      m_line1.Transform(xform);
      m_line2.Transform(xform);
      m_point1.Transform(xform);
      m_point2.Transform(xform);
      m_arcPoint.Transform(xform);
      return true;
    }

    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(new[] { m_line1.From, m_line1.To, m_line2.From, m_line2.To, m_arcPoint });

    public override GeometryBase Duplicate() => (AngularDimension)MemberwiseClone();
  }
}
