// Stand-in for the host SDK: Rhino.Geometry.TextEntity, a text annotation on a plane. Text is kept as
// plain data; turning text into surfaces needs font outlines and is a plain stand-in returning null.
using System;

namespace Rhino.Geometry
{
  public class TextEntity : AnnotationBase
  {
    public TextEntity() { }

    public Plane Plane { get; set; } = Plane.WorldXY;
    public string PlainText { get; set; } = string.Empty;
    public double TextHeight { get; set; } = 1.0;
    public bool MaskEnabled { get; set; }
    public DocObjects.TextHorizontalAlignment TextHorizontalAlignment { get; set; }
    public DocObjects.TextVerticalAlignment TextVerticalAlignment { get; set; }
    public DocObjects.TextOrientation TextOrientation { get; set; }
    public Guid DimensionStyleId { get; set; }
    public DocObjects.Font Font { get; set; }

    public override AnnotationType AnnotationType => AnnotationType.Text;

    /// <summary>Text on the plane in the style's height and alignment; wrapping and rotation need the host's text engine.</summary>
    public static TextEntity Create(string text, Plane plane, DocObjects.DimensionStyle style, bool wrapped, double rectWidth, double rotationRadians) =>
      new TextEntity
      {
        PlainText = text, Plane = plane, TextHeight = style.TextHeight, DimensionStyleId = style.Id,
        TextHorizontalAlignment = style.TextHorizontalAlignment, TextVerticalAlignment = style.TextVerticalAlignment
      };

    /// <summary>Glyph outlines come from the host's font engine: a plain stand-in returning null.</summary>
    public Brep[] CreateSurfaces(DocObjects.DimensionStyle dimStyle, double smallCapsScale, double spacing) => null;

    /// <summary>Approximate extent: 0.6 of the height per character on the longest line.</summary>
    public double TextModelWidth => 0.6 * TextHeight * MaxLine();

    int MaxLine()
    {
      var max = 0;
      foreach (var l in (PlainText ?? string.Empty).Split('\n')) max = Math.Max(max, l.TrimEnd('\r').Length);
      return max;
    }

    public override bool Transform(Transform xform)
    {
      var pl = Plane;
      var ok = pl.Transform(xform);
      Plane = pl;
      return ok;
    }

    /// <summary>The style's scaling rules need the host's text engine: the text plane is transformed.</summary>
    public bool Transform(Transform xform, DocObjects.DimensionStyle dimstyle) => Transform(xform);

    public override BoundingBox GetBoundingBox(bool accurate)
    {
      var lines = Math.Max(1, (PlainText ?? string.Empty).Split('\n').Length);
      var w = TextModelWidth; var h = TextHeight * lines * 1.2;
      return new BoundingBox(new[] { Plane.PointAt(0, 0), Plane.PointAt(w, 0), Plane.PointAt(w, -h + TextHeight), Plane.PointAt(0, -h + TextHeight) });
    }

    public override GeometryBase Duplicate()
    {
      var dup = new TextEntity { Plane = Plane, PlainText = PlainText, TextHeight = TextHeight, MaskEnabled = MaskEnabled, DimensionStyleId = DimensionStyleId };
      CopyUserStrings(dup);
      return dup;
    }

  }
}
