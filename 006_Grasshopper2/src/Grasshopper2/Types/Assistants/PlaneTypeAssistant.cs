/*
 * Supplies the plane-specific behaviour for the generic type assistant: equality, ordering, text,
 * reading and writing through GrasshopperIO, validation, picking, parsing, formatting, preview
 * geometry and transforms. Format produces a compact origin-and-normal string, with the normal
 * scaled so its largest component has magnitude one. Show returns a nested display proxy that
 * draws a small axis glyph beside a four-row table of origin and axis coordinates. The proxy
 * formats its rows lazily in EnsureRows and caches them against width and font size. Measure then
 * records where each number sits, so RegisterDetails can attach full-precision details to numbers
 * that were shortened.
 */
using System;
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Pickers;
using Grasshopper2.Parsing;
using Rhino.Commands;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using static Grasshopper2.Prose;

namespace Grasshopper2.Types.Assistants;

/// <summary>
/// Represents a type assistant that describes the functionality for manipulating <c>Plane</c> data types.
/// </summary>
public class PlaneTypeAssistant : TypeAssistant<Plane>
{
  /// <summary>
  /// Initializes static members of the <see cref="Grasshopper2.Types.Assistants.PlaneTypeAssistant"/> class.
  /// </summary>
  static PlaneTypeAssistant()
  {
    // Runs once before any Format call can read NormalFormat; normal ratios show at least one and
    // at most three decimals.
    NormalFormat = Numeric.NumberFormat.Minimal
      .Modify
      (
        minimumDecimals: 1,
        maximumDecimals: 3
      );
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="Grasshopper2.Types.Assistants.PlaneTypeAssistant"/> class.
  /// </summary>
  public PlaneTypeAssistant()
  : base("plane")
  {
  }

  /// <inheritdoc />
  public override IIcon Icon { get; }
    = StandardIcons.Parameters.Plane;

  /// <inheritdoc />
  public override bool Same(Plane a, Plane b)
    => a.Equals(b);

  /// <inheritdoc />
  public override int Sort(Plane a, Plane b)
    => a.CompareTo(b);

  /// <inheritdoc />
  public override Text Text(Plane instance)
    => Prose.Text.Create
    (
      "plane origin:", instance.Origin,
      " x-axis:", instance.XAxis,
      " y-axis:", instance.YAxis
    );

  /// <inheritdoc />
  public override Plane Copy(Plane instance)
    => instance;

  /// <inheritdoc />
  public override bool Pick(Pear<Plane>? existing, out Pear<Plane>? pear)
  {
    // The existing value is not used; only a successful pick produces a pear, and cancelled or
    // failed picks report false with a null pear.
    if (StandardPickers.GetPlane(out var plane) is Result.Success)
    {
      pear = Pear<Plane>.Create(plane);
      return true;
    }

    pear = null;
    return false;
  }

  /// <inheritdoc />
  public override IValueDisplay? Show(Pear<Plane> pear)
    => pear is null ? base.Show(pear) : new DisplayProxy(pear);

  /// <inheritdoc />
  public override bool Write(GrasshopperIO.IWriter writer, GrasshopperIO.Name location, Plane instance)
  {
    // Writing cannot report failure here; it always returns true.
    writer.Plane(location, instance);
    return true;
  }

  /// <inheritdoc />
  public override bool Read(GrasshopperIO.IReader reader, GrasshopperIO.Name location, out Plane instance)
  {
    // Checking first lets callers tell a missing item, which returns false with a default plane,
    // from a stored one.
    if (reader.HasItem(location))
    {
      instance = reader.Plane(location);
      return true;
    }

    instance = default;
    return false;
  }

  /// <inheritdoc />
  public override bool Test(Plane instance, out string? invalidReason)
  {
    if (instance.IsValid)
    {
      invalidReason = null;
      return true;
    }

    // Invalid planes get a sentence built by Validity.Describe, which is assigned to the string
    // result.
    var sentence = new Sentence();
    Validity.Describe(sentence, instance, true, true);
    invalidReason = sentence;
    return false;
  }

  /// <inheritdoc />
  public override string? DescribePrimary(Pear<Plane> pear)
    => Format(pear.Item);

  /// <inheritdoc />
  public override string? DescribeSecondary(Pear<Plane> pear)
  {
    // Tolerance for recognising the world planes. The checks run in order, so a referenced plane
    // is reported as referenced even if it is invalid or matches a world plane; otherwise null
    // means there is no secondary description.
    const double epsilon = 0.00000001;

    if (pear.Meta.HasReferenceId())
    {
      return "referenced";
    }

    if (!pear.Item.IsValid)
    {
      return "invalid";
    }

    if (pear.Item.EpsilonEquals(Plane.WorldXY, epsilon))
    {
      return "world XY";
    }

    if (pear.Item.EpsilonEquals(Plane.WorldYZ, epsilon))
    {
      return "world YZ";
    }

    if (pear.Item.EpsilonEquals(Plane.WorldZX, epsilon))
    {
      return "world ZX";
    }

    return null;
  }

  /// <inheritdoc />
  public override string Format(Plane instance)
  {
    // The origin uses FormatMid, while the normal is divided by its largest absolute component;
    // for example, normal (0, 0.6, 0.8) gives max 0.8 and ratios 0, 0.75 and 1.
    var ox = FormatMid.Format(instance.OriginX);
    var oy = FormatMid.Format(instance.OriginY);
    var oz = FormatMid.Format(instance.OriginZ);
    var n = instance.Normal;

    var max = Math.Max(Math.Abs(n.X), Math.Max(Math.Abs(n.Y), Math.Abs(n.Z)));

    // Local function that captures max, so the zero guard below takes effect before the first
    // call. Comparing with 0.0 also matches -0.0, and returning the literal stops a rounded tiny
    // negative from printing as negative zero.
    double Ratio(double value)
    {
      value = Math.Round(value / max, 3);
      if (value == 0.0)
      {
        return 0.0;
      }

      return value;
    }

    // A zero normal would otherwise divide by zero and print NaN; with max set to 1 the components
    // print as they are.
    if (max == 0.0)
    {
      max = 1;
    }

    var nx = NormalFormat.Format(Ratio(n.X));
    var ny = NormalFormat.Format(Ratio(n.Y));
    var nz = NormalFormat.Format(Ratio(n.Z));

    return $"o:({ox}, {oy}, {oz}) n:({nx}, {ny}, {nz})";
  }

  /// <inheritdoc />
  public override Result<Plane> Parse(string constructor, string text, Pear<Plane>? existing)
    => Interpret.Plane(Fragments.Create(text));

  /// <inheritdoc />
  public override BoundingBox BoundingBox(Plane instance)
    => instance.IsValid ? new BoundingBox(instance.Origin, instance.Origin) : Rhino.Geometry.BoundingBox.Unset;

  /// <inheritdoc />
  public override bool ClosestPoint(Plane instance, Point3d locus, out Point3d site)
  {
    // The closest point on the plane is reported as found only when it is a valid point.
    site = instance.ClosestPoint(locus);
    return site.IsValid;
  }

  /// <inheritdoc />
  public override IEnumerable<GeometryBase> ToGeometry(Pear<Plane> pear)
  {
    // P maps integer grid steps to plane coordinates in tenths, so P(10, 10) is the plane point
    // (1, 1) and P(20, 0) lies two units along the x axis.
    Point3d P(int u, int v) => pear.Item.PointAt(u * 0.10, v * 0.10);

    // Chooses the geometry by point count and returns null for none; every call below passes four
    // or more points, so the null-forgiving operators hold.
    static GeometryBase? M(params Point3d[] points)
    {
      if (points.Length == 1)
      {
        return new Rhino.Geometry.Point(points[0]);
      }

      if (points.Length == 2)
      {
        return new LineCurve(new Line(points[0], points[1]));
      }

      if (points.Length > 2)
      {
        return new PolylineCurve(points);
      }

      return null;
    }

    // Invalid planes yield no preview. Valid ones yield a 2-by-2 square centred on the origin, x
    // and y arrows of length 2 with heads starting at 1.7, and a single-stroke glyph near each
    // arrow tip.
    if (pear.Item.IsValid)
    {
      yield return M
      (
        P(-10, -10),
        P(-10, 10),
        P(10, 10),
        P(10, -10),
        P(-10, -10))!;

      yield return M
      (
        P(00, 00),
        P(20, 00),
        P(17, 01),
        P(17, -1),
        P(20, 00))!;

      yield return M
      (
        P(00, 00),
        P(00, 20),
        P(01, 17),
        P(-1, 17),
        P(00, 20))!;

      yield return M
      (
        P(17, 02),
        P(19, 06),
        P(18, 04),
        P(17, 06),
        P(19, 02))!;

      yield return M
      (
        P(02, 16),
        P(04, 20),
        P(03, 18),
        P(02, 20))!;
    }
  }
  
  /// <inheritdoc />
  public override void Draw(Pear<Plane> pear, DisplayBag bag)
    => bag.AddPlane(pear);

  /// <inheritdoc />
  public override bool Area(Plane instance, out double area)
  {
    // A plane is unbounded, so its area is reported as positive infinity, while volume is zero;
    // both centroids use the origin.
    area = double.PositiveInfinity;
    return true;
  }

  /// <inheritdoc />
  public override bool AreaCentroid(Plane instance, out double area, out Point3d centroid)
  {
    area = double.PositiveInfinity;
    centroid = instance.Origin;
    return true;
  }

  /// <inheritdoc />
  public override bool Volume(Plane instance, out double volume)
  {
    volume = 0.0;
    return true;
  }

  /// <inheritdoc />
  public override bool VolumeCentroid(Plane instance, out double volume, out Point3d centroid)
  {
    volume = 0.0;
    centroid = instance.Origin;
    return true;
  }

  /// <inheritdoc />
  public override object Transform(Plane instance, Rhino.Geometry.Transform matrix)
  {
    // Plane is a struct, so only the local copy is transformed; it is then boxed and returned, and
    // the caller's value stays unchanged.
    instance.Transform(matrix);
    return instance;
  }

  /// <inheritdoc />
  public override object Deform(Plane instance, SpaceMorph morph)
  {
    // The morph works on the local copy by ref, as in Transform.
    morph.Morph(ref instance);
    return instance;
  }

  /// <summary>
  /// Attempts to align a plane with the World axis.
  /// </summary>
  /// <param name="plane">Input plane.</param>
  /// <param name="aligned">Aligned plane, which is unchanged if this method fails.</param>
  /// <returns>True if the plane was aligned with the World axis, or false otherwise.</returns>
  public static bool AlignPlaneWithWorld(Plane plane, out Plane aligned)
  {
    // Starting from the input means aligned is unchanged when no branch matches. IsParallelTo
    // gives +1 for parallel and -1 for antiparallel, and the first match wins. Each new plane's
    // axes are chosen so their cross product points the same way as the input normal; for a normal
    // along +X, (-Z) × Y = +X.
    aligned = plane;

    if (plane.ZAxis.IsParallelTo(Vector3d.XAxis) == -1)
    {
      aligned = new Plane(plane.Origin, Vector3d.YAxis, -Vector3d.ZAxis);
      return true;
    }

    if (plane.ZAxis.IsParallelTo(Vector3d.XAxis) == +1)
    {
      aligned = new Plane(plane.Origin, -Vector3d.ZAxis, Vector3d.YAxis);
      return true;
    }

    if (plane.ZAxis.IsParallelTo(Vector3d.YAxis) == -1)
    {
      aligned = new Plane(plane.Origin, Vector3d.XAxis, Vector3d.ZAxis);
      return true;
    }

    if (plane.ZAxis.IsParallelTo(Vector3d.YAxis) == +1)
    {
      aligned = new Plane(plane.Origin, Vector3d.ZAxis, Vector3d.XAxis);
      return true;
    }

    if (plane.ZAxis.IsParallelTo(Vector3d.ZAxis) == -1)
    {
      aligned = new Plane(plane.Origin, Vector3d.YAxis, Vector3d.XAxis);
      return true;
    }

    if (plane.ZAxis.IsParallelTo(Vector3d.ZAxis) == +1)
    {
      aligned = new Plane(plane.Origin, Vector3d.XAxis, Vector3d.YAxis);
      return true;
    }

    return false;
  }

  /// <summary>
  /// Assigned in the static constructor and used only by Format for the scaled normal components.
  /// </summary>
  private readonly static NumberFormat NormalFormat;

  /// <summary>
  /// Captures the plane when it is built; _values holds one row each for the origin and the X, Y
  /// and Z axes, matching the order of _labels.
  /// </summary>
  private sealed class DisplayProxy : IValueDisplay
  {
    private readonly Plane _plane;
    private readonly double[][] _values;
    private CachedTrimmedText[]? _rows;
    private StringSequence[]? _numbers;
    private string?[][]? _details;
    private float _formattedWidth;
    private float _formattedSize;
    private float _textHeight;
    private (float X, float Width)[][]? _measures;
    private readonly static string[] _labels
      = [ "O: ", "X: ", "Y: ", "Z: " ];

    public DisplayProxy(Pear<Plane> pear)
    {
      Height = DisplayHeight.Medium;
      _plane = pear.Item;
      _values =
      [
        [ _plane.OriginX,   _plane.OriginY,   _plane.OriginZ ],
        [ _plane.XAxis.X,   _plane.XAxis.Y,   _plane.XAxis.Z ],
        [ _plane.YAxis.X,   _plane.YAxis.Y,   _plane.YAxis.Z ],
        [ _plane.ZAxis.X,   _plane.ZAxis.Y,   _plane.ZAxis.Z ]
      ];
    }

    private void EnsureRows(global::Eto.Drawing.Font font, float width)
    {
      // The cached rows are reused only when both the available width and the font size match
      // those they were formatted for.
      if (_rows is not null && width.Equals(_formattedWidth))
      {
        if (font.Size.Equals(_formattedSize))
        {
          return;
        }
      }

      _formattedWidth = width;
      _formattedSize = font.Size;

      var buffer = new string[4];

      // Tries fewer and fewer maximum decimals, down to two, and stops at the first precision
      // where all four rows fit the width. If none fits, the buffers from the two-decimal pass are
      // used anyway.
      for (var decimals = NumberFormat.Minimal.MaximumDecimals; decimals >= 2; decimals--)
      {
        var format = NumberFormat.Minimal.Modify(minimumDecimals: 2, maximumDecimals: decimals);

        string F(double x)
        {
          // Magnitudes below 0.0001 are shown as zero, so near-zero noise does not fill the row.
          if (Math.Abs(x) < 0.0001)
            x = 0.0;
          return format.Format(x);
        }

        _numbers = new StringSequence[4];
        for (var i = 0; i < 4; i++)
        {
          _numbers[i] = new StringSequence(F(_values[i][0]), F(_values[i][1]), F(_values[i][2]));
        }

        // Pads the numbers with spaces and aligns them on the decimal point; Measure later relies
        // on these leading spaces when it locates each number.
        StringSequence.Align('.', ' ', _numbers);

        var cleared = true;
        for (var i = 0; i < 4; i++)
        {
          buffer[i] = _labels[i] + _numbers[i].ToString(", ");
          cleared = cleared && (font.MeasureString(buffer[i]).Width <= width);
        }

        if (cleared)
          break;
      }

      _rows = new CachedTrimmedText[4];
      _details = new string?[4][];
      for (var i = 0; i < 4; i++)
      {
        _rows[i] = new CachedTrimmedText(buffer[i]);
        _details[i] = new string?[3];
        for (var j = 0; j < 3; j++)
        {
          // A round-trip string is kept as a detail only when it is longer than the displayed
          // number, meaning the display dropped digits.
          var number = _values[i][j].ToString("R");
          if (number.Length > _numbers[i][j].Trim().Length)
          {
            _details[i][j] = number;
          }
        }
      }

      // Needs _rows, _numbers and _details to be in place first, because it measures offsets
      // inside the finished row text.
      Measure(font);
    }

    public DisplayHeight Height { get; }

    void IValueDisplay.Draw(Eto.Drawing.Context context, global::Eto.Drawing.Font font, global::Eto.Drawing.Color background, ValueDisplayFrame frame)
    {
      var bounds = frame.Inner;
      // Reserves a 32-unit strip on the left for the glyph and gives the rest to the coordinate
      // table.
      bounds.SplitHorizontal(bounds.X + 32f, out var left, out var right);
      DrawPlaneDisplay(context.Graphics, left.ToInnerSquare());
      DrawCoordinates(context.Graphics, font, background, right, frame);
    }

    private void DrawPlaneDisplay(Graphics graphics, RectangleF bounds)
    {
      var xform = Rhino.Geometry.Transform.Identity;
      xform.M32 = -0.03;
      var plane = _plane;
      // Moving the origin to zero keeps the glyph centred in its square wherever the plane
      // actually sits.
      plane.Origin = Point3d.Origin;

      // Glyph sizes scale with the height of the square, so the arrows and outline keep their
      // proportions as the display grows.
      var size = bounds.Height / (2.0 * Grasshopper2.Parameters.Special.DataPanelAttributes.SizeUnit);
      var l = 8.0 * size;
      var r = l + 5.0 * size;
      var r2 = 2.0 * size;
      var r3 = 3.0 * size;
      var world = new Point3d[]
      {
        plane.PointAt(0.0, 0.0),
        plane.PointAt(r, 0.0),
        plane.PointAt(r - r3, r2),
        plane.PointAt(r - r3, -r2)
      };
      var local = new Point3d[]
      {
        plane.PointAt(0.0, 0.0),
        plane.PointAt(0.0, r),
        plane.PointAt(r2, r - r3),
        plane.PointAt(-r2, r - r3)
      };
      var origin = new Point3d[]
      {
        plane.PointAt(l, l),
        plane.PointAt(l, -l),
        plane.PointAt(-l, -l),
        plane.PointAt(-l, l)
      };

      world = xform.TransformList(world).ToArray();
      local = xform.TransformList(local).ToArray();
      origin = xform.TransformList(origin).ToArray();

      var thick = (float)Math.Max(1.0, 0.75 * size);
      DrawLines(graphics, OpenColor.Gray6, thick, bounds, origin[0], origin[1], origin[2], origin[3], origin[0]);
      DrawLines(graphics, OpenColor.Red8, thick, bounds, world[0], world[1]);
      DrawLines(graphics, OpenColor.Red8, thick, bounds, world[2], world[1], world[3]);
      DrawLines(graphics, OpenColor.Green8, thick, bounds, local[0], local[1]);
      DrawLines(graphics, OpenColor.Green8, thick, bounds, local[2], local[1], local[3]);
    }

    private void DrawLines(Graphics graphics, Color colour, float width, RectangleF box,
      params Point3d[] points)
    {
      var dx = box.Center.X;
      var dy = box.Center.Y;
      // Y is negated because screen y grows downward, and points are shifted so the plane origin
      // lands at the centre of the box.
      var pts = points.Convert(p => { p.Y = -p.Y; return p.ToPointF().Move(dx, dy); });
      using (var pen = new Pen(colour, width))
      {
        pen.LineJoin = PenLineJoin.Round;
        pen.LineCap = PenLineCap.Round;
        graphics.DrawLines(pen, pts);
      }
    }

    private void DrawCoordinates(Graphics graphics, Font font, Color back, RectangleF box, ValueDisplayFrame frame)
    {
      var required = font.Ascent + font.Descent + font.Leading;
      var perRow = box.Height / 4f;
      // Shrinks the font only when four rows of text don't fit the height; the 0.99 threshold
      // skips tiny resizes.
      var fit = Math.Min(1.0f, perRow / required);
      if (fit < 0.99f)
      {
        font = font.Resize(font.Size * fit);
      }

      // Insets the left side by five units before the rows are formatted for that width.
      box = box.AdjustSides(-5, 0, 0, 0);
      EnsureRows(font, box.Width);

      var fore = back.Contrast();
      // Darker backgrounds get light axis colours and lighter ones dark, and each row colour is
      // blended a quarter of the way toward the contrast colour.
      var axis = back.GetLuminance() < 0.4f
        ? new Color[] { fore, OpenColor.Red2, OpenColor.Green2, OpenColor.Blue2 }
        : new Color[] { fore, OpenColor.Red9, OpenColor.Green9, OpenColor.Blue9 };

      for (var i = 0; i < _rows!.Length; i++)
      {
        var rect = new RectangleF(box.X, box.Y + i * perRow, box.Width, perRow);
        var paint = axis[i].MoveTo(fore, 0.25f);

        using (var brush = new SolidBrush(paint))
        {
          _rows[i].Draw(graphics, brush, font, rect, -1, 0);
        }

        RegisterDetails(frame, i, rect);
      }
    }

    private void RegisterDetails(ValueDisplayFrame frame, int row, RectangleF bounds)
    {
      // Centres the text vertically in the row, so detail boxes cover the glyphs rather than the
      // whole row.
      var y = bounds.Y + 0.5f * (bounds.Height - _textHeight);
      for (var i = 0; i < 3; i++)
      {
        var detail = _details![row][i];
        if (detail is not null)
        {
          var (x, width) = _measures![row][i];
          var box = new RectangleF(bounds.X + x, y, width, _textHeight);
          // Clipped to the row so a detail area never spills beyond its row.
          frame.AddDetail(RectangleF.Intersect(box, bounds), detail);
        }
      }
    }

    private void Measure(Font font)
    {
      _textHeight = font.MeasureString(_rows![0].OriginalText).Height;

      _measures = new (float X, float Width)[4][];
      for (var i = 0; i < 4; i++)
      {
        _measures[i] = new (float X, float Width)[3];
        var row = _rows![i].OriginalText;
        var index = _labels[i].Length;

        for (var j = 0; j < 3; j++)
        {
          var number = _numbers![i][j];
          if (_details![i][j] is not null)
          {
            // Counts the leading padding so x is measured up to where the visible digits start,
            // not where the padded field starts.
            var trim = number.Length - number.TrimStart().Length;
            var x = font.MeasureString(row[..(index + trim)]).Width;
            var width = font.MeasureString(number.Trim()).Width;
            _measures[i][j] = (x, width);
          }

          // Moves past this number and the two-character ", " separator used when the row text was
          // joined.
          index += number.Length + 2;
        }
      }
    }
  }
}
