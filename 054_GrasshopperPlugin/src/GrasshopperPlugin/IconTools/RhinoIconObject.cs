/*
 * Reads and writes an icon style for one Rhino object, and draws that object into an icon builder.
 * The constructor loads every style field from the object's user strings. Missing or unreadable
 * values get defaults: fill type 0, white fills, a black edge, width 1, round caps and both parts
 * drawn with the fill first. Callers may change the properties, then call SaveToObject to write
 * them back as invariant-culture text. AddToIconBuilder turns the geometry into circles, text or
 * polylines with the Y axis flipped, and applies the fill from MakeFill and the edge.
 */
using System;
using System.Globalization;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.UI.Icon.Vector;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace GrasshopperPlugin.IconTools
{
  /// <summary>
  /// A point, curve, text or text dot of an icon document together with its icon style, which is
  /// kept in the object's user strings (keys starting with <see cref="IconDocument.Prefix"/>).
  /// </summary>
  public sealed class RhinoIconObject
  {
    /// <summary>
    /// Fill type codes: 0 flat (first colour), 25, 50 and 75 a mixture with that percentage of the
    /// second colour, 1 a linear and 2 a radial gradient along the gradient points.
    /// </summary>
    public static class RhinoFillType
    {
      /// <summary>The even mixture of the two fill colours.</summary>
      public const int Pattern = 50;
    }

    /// <summary>
    /// Every property except DrawDepth and DrawOrder is a copy of the object's data, read once at
    /// construction.
    /// </summary>
    readonly RhinoObject _object;

    /// <summary>
    /// An id that FindId does not match, or having no active document, gives null, and the other
    /// constructor throws for it.
    /// </summary>
    public RhinoIconObject(Guid objectId) : this(RhinoDoc.ActiveDoc?.Objects.FindId(objectId)) { }

    public RhinoIconObject(RhinoObject obj)
    {
      _object = obj ?? throw new ArgumentNullException(nameof(obj));
      var a = obj.Attributes;
      // Only the exact Enabled text counts; a missing key means the object has not been styled.
      HasData = a.GetUserString(IconDocument.Prefix + "Style") == IconDocument.Enabled;
      // An absent or non-integer value gives 0, which MakeFill draws as a flat first colour.
      FillType = int.TryParse(a.GetUserString(IconDocument.Prefix + "FillType"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int type) ? type : 0;
      FillColour1 = ReadColour(a, "Fill1", Colors.White);
      FillColour2 = ReadColour(a, "Fill2", Colors.White);
      EdgeColour = ReadColour(a, "Edge", Colors.Black);
      // A missing width reads as 1, the default edge width.
      EdgeWidth = decimal.TryParse(a.GetUserString(IconDocument.Prefix + "EdgeWidth"), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal width) ? width : 1m;
      // A missing key or an unknown cap name both fall back to Round.
      EdgeCap = Enum.TryParse(a.GetUserString(IconDocument.Prefix + "EdgeCap"), out PenLineCap cap) ? cap : PenLineCap.Round;
      // These three flags compare against Disabled, so a missing key reads as true and both parts
      // are drawn, fill first.
      DrawFill = a.GetUserString(IconDocument.Prefix + "DrawFill") != IconDocument.Disabled;
      DrawEdge = a.GetUserString(IconDocument.Prefix + "DrawEdge") != IconDocument.Disabled;
      DrawFillFirst = a.GetUserString(IconDocument.Prefix + "FillFirst") != IconDocument.Disabled;
      StateName = a.GetUserString(IconDocument.Prefix + "State");
      // Points that are absent or malformed read as the origin.
      GradientPointA = ReadPoint(a, "GradientA");
      GradientPointB = ReadPoint(a, "GradientB");
    }

    /// <summary>True once the object has been styled as part of the icon.</summary>
    public bool HasData { get; set; }
    public int FillType { get; set; }
    public Color FillColour1 { get; set; }
    public Color FillColour2 { get; set; }
    public Color EdgeColour { get; set; }
    public decimal EdgeWidth { get; set; }
    public PenLineCap EdgeCap { get; set; }
    public bool DrawFill { get; set; }
    public bool DrawEdge { get; set; }
    public bool DrawFillFirst { get; set; }
    public string StateName { get; set; }
    public Point3d GradientPointA { get; set; }
    public Point3d GradientPointB { get; set; }

    /// <summary>Lower objects are drawn first.</summary>
    public double DrawDepth => _object.Geometry.GetBoundingBox(true).Min.Z;
    public int DrawOrder => _object.Attributes.DisplayOrder;

    /// <summary>Writes the style into the object's user strings.</summary>
    public void SaveToObject()
    {
      var doc = _object.Document ?? RhinoDoc.ActiveDoc;
      // The changes are made on a copy of the attributes, which only ModifyAttributes below puts
      // onto the object.
      var a = _object.Attributes.Duplicate();
      Write(a, "Style", HasData ? IconDocument.Enabled : IconDocument.Disabled);
      Write(a, "FillType", FillType.ToString(CultureInfo.InvariantCulture));
      Write(a, "Fill1", FillColour1.ToHex());
      Write(a, "Fill2", FillColour2.ToHex());
      Write(a, "Edge", EdgeColour.ToHex());
      Write(a, "EdgeWidth", EdgeWidth.ToString(CultureInfo.InvariantCulture));
      Write(a, "EdgeCap", EdgeCap.ToString());
      Write(a, "DrawFill", DrawFill ? IconDocument.Enabled : IconDocument.Disabled);
      Write(a, "DrawEdge", DrawEdge ? IconDocument.Enabled : IconDocument.Disabled);
      Write(a, "FillFirst", DrawFillFirst ? IconDocument.Enabled : IconDocument.Disabled);
      Write(a, "State", StateName);
      Write(a, "GradientA", FormatPoint(GradientPointA));
      Write(a, "GradientB", FormatPoint(GradientPointB));
      // With no document at all, the copy is dropped and nothing is saved.
      doc?.Objects.ModifyAttributes(_object, a, true);
    }

    /// <summary>
    /// Adds the object's shape in its style. Icon space has its Y axis pointing down, so the icon's
    /// point (x, y) is the document's (x, -y).
    /// </summary>
    public void AddToIconBuilder(Builder builder)
    {
      // The usings set order, fill and edge for the shapes added inside them, and are undone in
      // reverse order on leaving.
      using (builder.WithOrder(DrawFillFirst ? FillEdgeOrder.FillFirst : FillEdgeOrder.EdgeFirst))
      using (builder.WithFill(DrawFill ? MakeFill() : null))
      using (builder.WithEdge(DrawEdge ? Edge.Make(EdgeColour, (float)EdgeWidth, EdgeCap, PenLineJoin.Round) : null))
      {
        // A blank state name is passed as null.
        string state = string.IsNullOrWhiteSpace(StateName) ? null : StateName;
        switch (_object.Geometry)
        {
          // A point is drawn as a circle of radius 0.5 around it.
          case Rhino.Geometry.Point point:
            builder.Circle(point.Location.X, -point.Location.Y, 0.5, state);
            break;
          case TextDot dot:
            builder.Text(dot.Text, dot.Point.X, -dot.Point.Y, dot.FontHeight);
            break;
          case TextEntity text:
            builder.Text(text.PlainText, text.Plane.Origin.X, -text.Plane.Origin.Y, text.TextHeight);
            break;
          // This case must come before the general Curve case, since a circle is also a Curve and
          // would otherwise become a polyline.
          case Curve curve when curve.TryGetCircle(out var circle, RhinoMath.ZeroTolerance):
            builder.Circle(circle.Center.X, -circle.Center.Y, circle.Radius, state);
            break;
          case Curve curve:
            if (!curve.TryGetPolyline(out var polyline))
            {
              var domain = curve.Domain;
              // A curve that is not already a polyline is sampled at 65 parameters, i/64 of the
              // domain for i from 0 to 64, so both ends are included; the steps are equal in
              // parameter, not in length.
              polyline = new Polyline(Enumerable.Range(0, 65).Select(i => curve.PointAt(domain.ParameterAt(i / 64.0))));
            }
            // Y is negated as in the other cases, so a document point (3, 2) becomes icon point
            // (3, -2).
            builder.Polyline(polyline.Select(p => new PointF((float)p.X, (float)-p.Y)).ToArray());
            break;
        }
      }
    }

    Fill MakeFill()
    {
      // The gradient points get the same Y flip as the shapes, so gradients line up with them.
      var a = new PointF((float)GradientPointA.X, (float)-GradientPointA.Y);
      var b = new PointF((float)GradientPointB.X, (float)-GradientPointB.Y);
      switch (FillType)
      {
        case 1:
          return Fill.Make(a, b, FillColour1, FillColour2);
        case 2:
          // Radial: centred on A, with the radius being the distance from A to B.
          return Fill.Make(a, (float)GradientPointA.DistanceTo(GradientPointB), FillColour1, FillColour2);
        case 25:
        case 50:
        case 75:
          // Equal colours would mix to the same colour, so the blend is skipped.
          if (FillColour1 == FillColour2)
            return Fill.Make(FillColour1);
          // Linear mix per channel: with type 25, a white first colour (1) and a black second
          // colour (0) give 1 + 0.25 × (0 − 1) = 0.75.
          float t = FillType / 100f;
          return Fill.Make(new Color(
            FillColour1.R + t * (FillColour2.R - FillColour1.R),
            FillColour1.G + t * (FillColour2.G - FillColour1.G),
            FillColour1.B + t * (FillColour2.B - FillColour1.B),
            FillColour1.A + t * (FillColour2.A - FillColour1.A)));
        default:
          // Type 0 and any unlisted code give the flat first colour.
          return Fill.Make(FillColour1);
      }
    }

    static void Write(ObjectAttributes a, string key, string value) => a.SetUserString(IconDocument.Prefix + key, value);

    static Color ReadColour(ObjectAttributes a, string key, Color fallback)
    {
      var text = a.GetUserString(IconDocument.Prefix + key);
      // A missing key or text that Color.TryParse rejects gives the fallback colour.
      return text != null && Color.TryParse(text, out var colour) ? colour : fallback;
    }

    /// <summary>
    /// The invariant culture keeps "." as the decimal point, so the commas only separate
    /// coordinates and ReadPoint can split on them.
    /// </summary>
    static string FormatPoint(Point3d p) => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", p.X, p.Y, p.Z);

    static Point3d ReadPoint(ObjectAttributes a, string key)
    {
      // A missing string becomes empty, which splits into one part and so reads as the origin.
      var parts = (a.GetUserString(IconDocument.Prefix + key) ?? string.Empty).Split(',');
      var xyz = new double[3];
      if (parts.Length != 3)
        return Point3d.Origin;
      for (int i = 0; i < 3; i++)
        if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out xyz[i]))
          return Point3d.Origin;
      return new Point3d(xyz[0], xyz[1], xyz[2]);
    }
  }
}
