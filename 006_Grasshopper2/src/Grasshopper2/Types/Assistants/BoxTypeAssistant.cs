/*
 * Supplies everything the type machinery asks of a Rhino Box: ordering, equality, text, reading
 * and writing, validation, parsing from "box" text, geometry queries, transformation and a two-row
 * value display. Parse starts from the existing box, or a unit box on world XY, and binds four
 * required arguments. It replaces the plane and the three extents, then returns the box with
 * increasing intervals. The nested DisplayProxy precomputes the projected corners, a
 * classification and the numbers when it is built. During Draw it measures fonts and formats rows
 * lazily, caching by font size and clip width. Transform keeps a Box when the corner checks agree
 * and otherwise falls back to a Brep.
 */
using Eto.Drawing;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Grasshopper2.Types.Assistants
{
  public sealed class BoxTypeAssistant : TypeAssistant<Box>
  {
    public override IIcon Icon { get; } = StandardIcons.Parameters.Box;

    public BoxTypeAssistant() : base("box") { }

    /// <summary>
    /// Orders by surface area; this class's Area always returns true, so the -1 branch is not
    /// reached through it.
    /// </summary>
    public override int Sort(Box a, Box b) => Area(a, out var aArea) && Area(b, out var bArea) ? aArea.CompareTo(bArea) : -1;

    /// <summary>
    /// Parse reads these by position (0 plane, 1 X extent, 2 Y extent, 3 Z extent), so reordering
    /// the entries changes what each argument means.
    /// </summary>
    private static readonly ArgumentSyntax[] _syntax =
    {
      ArgumentSyntax.
        Required("box plane", "p", "pt", "point", "pl", "plane"),
      ArgumentSyntax.
        Required("box width", "x", "w", "width"),
      ArgumentSyntax.
        Required("box depth", "y", "d", "depth"),
      ArgumentSyntax.
        Required("box height", "z", "h", "height")
    };

    /// <summary>
    /// Exact comparison with no tolerance, so two boxes covering the same space with a reversed
    /// interval count as different.
    /// </summary>
    public override bool Same(Box a, Box b) =>
      a.Plane.Equals(b.Plane) &&
      a.X.Equals(b.X) &&
      a.Y.Equals(b.Y) &&
      a.Z.Equals(b.Z);

    public override Prose.Text Text(Box instance)
    {
      // BoundingBox is world-aligned, so for a rotated box min and max are not the box's own
      // corners.
      var bb = instance.BoundingBox;
      return Prose.Text.Create(new object[] { "surface area:", instance.Area, " min:", bb.Min, " max:", bb.Max, " n: ", 6 });
    }

    /// <summary>
    /// Box is a struct, so returning the instance already hands back an independent value.
    /// </summary>
    public override Box Copy(Box instance) => instance;

    public override bool Write(IWriter writer, Name location, Box instance)
    {
      writer.Box(location, instance);
      return true;
    }

    public override bool Read(IReader reader, Name location, out Box instance)
    {
      // A missing item leaves the reader untouched and yields a default box with false.
      if (reader.HasItem(location))
      {
        instance = reader.Box(location);
        return true;
      }
      instance = default;
      return false;
    }

    public override bool Test(Box instance, out string invalidReason)
    {
      var sentence = new Sentence();
      // The box passes only when Describe adds nothing; whatever it adds becomes the reason text.
      Validity.Describe(sentence, instance, true, true, false);
      invalidReason = (string)sentence;
      return sentence.Count == 0;
    }

    private sealed class DisplayProxy : IValueDisplay
    {
      private const int Rows = 2;
      private static readonly string[] _labels = { "Centre", "W×D×H" };
      private static readonly string[] _separators = { ", ", "; " };

      public DisplayHeight Height { get; } = DisplayHeight.Lean;

      /// <summary>
      /// Null when Project finds the box too small to draw; DrawPreview then draws a cross instead.
      /// </summary>
      private readonly PointF[]? _corners;
      private readonly string _class;
      private readonly double[][] _numbers; // Centre; size
      private readonly string[][] _exact;   // R-format, for details
      /// <summary>
      /// Clip width last used to format each row; together with a non-null _cells entry it decides
      /// whether EnsureValue can skip work.
      /// </summary>
      private readonly float[] _formattedWidths = new float[Rows];

      private float _measuredSize;
      private float _textHeight;
      private float _charWidth;
      /// <summary>
      /// Per-row x offset for the values: label width plus one digit width, set by EnsureMeasures
      /// before any row is drawn.
      /// </summary>
      private float[]? _indents;
      private readonly CachedTrimmedText?[] _cells = new CachedTrimmedText?[Rows];
      private readonly string[][] _pieces = new string[Rows][];
      private readonly bool[] _trimmed = new bool[Rows];

      public DisplayProxy(Box box)
      {
        _corners = Project(box);
        _class = Classify(box);

        var centre = box.Center;
        _numbers = new[]
        {
          new[] { centre.X, centre.Y, centre.Z },
          new[] { box.X.Length, box.Y.Length, box.Z.Length }
        };
        // Round-trip strings in invariant culture, attached as details when a displayed number is
        // shortened.
        _exact = _numbers.Convert(row => row.Convert(x => x.ToString("R", CultureInfo.InvariantCulture)));
      }

      //Presents the box classification ("Linear box", "Flat box"…)
      private static string Classify(Box box)
      {
        // Any invalid interval returns "Invalid box" at once; otherwise zero lengths are counted,
        // e.g. X length 0 with Y and Z nonzero gives "Flat box". The test is exact, so a tiny
        // nonzero length still counts as volumetric.
        var extents = new[] { box.X, box.Y, box.Z };
        var degeneracy = 0;

        foreach (Interval extent in extents)
        {
          if (!extent.IsValid)
            return "Invalid box";

          if (extent.Length.Equals(0.0))
            degeneracy++;
        }

        return degeneracy switch
        {
          1 => "Flat box",
          2 => "Linear box",
          3 => "Singular box",
          _ => "Volumetric box"
        };
      }

      //Projects the box corners isometrically, centred and normalised so that the larger projected extent spans two units.
      private static PointF[]? Project(Box box)
      {
        // Abs lets reversed intervals, whose Length is negative, draw the same as increasing ones.
        var x = Math.Abs(box.X.Length);
        var y = Math.Abs(box.Y.Length);
        var z = Math.Abs(box.Z.Length);

        // Corner index bits: p & 3 walks the base rectangle as 0 (0,0), 1 (x,0), 2 (x,y), 3 (0,y);
        // p 0–3 lie at z 0 and 4–7 at z. Screen X uses √3/2 and screen Y subtracts z, so height
        // points upward on screen.
        var bounds = new PointF[8];
        for (var p = 0; p < bounds.Length; p++)
        {
          var px = (p & 3) == 1 || (p & 3) == 2 ? x : 0;
          var py = (p & 3) >= 2 ? y : 0;
          var pz = p < 4 ? 0 : z;

          bounds[p] = new PointF(
            (float)((px - py) * 0.8660254037844386),
            (float)((px + py) * 0.5 - pz));
        }

        var minX = float.MaxValue;
        var maxX = float.MinValue;
        var minY = float.MaxValue;
        var maxY = float.MinValue;
        foreach (var bound in bounds)
        {
          minX = Math.Min(minX, bound.X);
          maxX = Math.Max(maxX, bound.X);
          minY = Math.Min(minY, bound.Y);
          maxY = Math.Max(maxY, bound.Y);
        }

        // Worked example, unit cube: X runs −0.866 to 0.866 and Y runs −1 (p4) to 1 (p2), so r =
        // 2, scale = 1 and the centre is already 0,0.
        var r = (float)Math.Max(maxX - minX, maxY - minY);
        // Only when every projected extent nearly vanishes, i.e. all three lengths near zero; flat
        // and linear boxes still draw.
        if (r < 1e-12)
          return null;

        var scale = 2f / r;
        var centreX = (minX + maxX) / 2;
        var centreY = (minY + maxY) / 2;
        for (var i = 0; i < bounds.Length; i++)
          bounds[i] = new PointF((bounds[i].X - centreX) * scale, (bounds[i].Y - centreY) * scale);

        return bounds;
      }

      void IValueDisplay.Draw(Context context, Font font, Color background, ValueDisplayFrame frame)
      {
        var bounds = frame.Inner;
        // The preview square takes at most a third of the width and never more than the height.
        var graphicSide = Math.Min(bounds.Height, bounds.Width / 3);
        bounds.SplitHorizontal(bounds.X + graphicSide, out var graphicRectangle, out var dataArea);

        graphicRectangle = graphicRectangle.ToInnerSquare();
        DrawPreview(context, graphicRectangle.AdjustSides(-1f));
        frame.AddDetail(graphicRectangle, _class);

        // Leaves a 5-unit gap between the preview and the text.
        var dataSpace = dataArea.AdjustSides(-5, 0, 0, 0);
        DrawDimensions(context.Graphics, font, background, dataSpace, frame);
      }

      private void DrawPreview(Context context, RectangleF bounds)
      {
        var g = context.Graphics;
        var palette = context.IconPalette ?? IconPalette.Fallback;
        var centre = bounds.Center;

        if (_corners == null)
        {
          //Degenerate geometry: the crossed marker
          using var cross = new Pen(palette.InputDark, 2);
          g.DrawLine(cross, new PointF(centre.X - 3, centre.Y - 3), new PointF(centre.X + 3, centre.Y + 3));
          g.DrawLine(cross, new PointF(centre.X - 3, centre.Y + 3), new PointF(centre.X + 3, centre.Y - 3));
          return;
        }

        // Corners span two units after Project, so scaling by half the shorter side fits them
        // inside the square.
        var radius = 0.5f * Math.Min(bounds.Width, bounds.Height);
        PointF P(int i) => new(centre.X + _corners[i].X * radius, centre.Y + _corners[i].Y * radius);

        //Visible faces only
        g.FillPolygon(palette.InputShine, new[] { P(4), P(5), P(6), P(7) });   //z max, on top
        g.FillPolygon(palette.InputLight, new[] { P(2), P(3), P(7), P(6) });   //y max, toward the viewer
        g.FillPolygon(palette.Input, new[] { P(1), P(2), P(6), P(5) });       //x max, to the right

        using var edge = new Pen(palette.InputDark, 1f);
        // Only the six-sided silhouette is stroked; the edges between faces are shown by the
        // differing fill colours alone.
        g.DrawPolygon(edge, new[] { P(4), P(5), P(1), P(2), P(3), P(7), P(4) });
      }

      private void DrawDimensions(Graphics graphics, Font font, Color background, RectangleF box, ValueDisplayFrame frame)
      {
        //Two rows, the font is shrunk only when a row is too low for it
        var half = box.Height / Rows;
        var cellHeight = font.Ascent + font.Descent + font.Leading;
        // Example: half 10, cell height 14 gives fit 0.714 and a font at 71% size; the Min with 1
        // means the font is never enlarged.
        var fit = Math.Min(1f, half / cellHeight);
        if (fit < 0.99f)
          font = font.Resize(font.Size * fit);

        // Must run before the row loop: it sets _textHeight, _charWidth and _indents, and clears
        // the cells so stale widths are reformatted.
        EnsureMeasures(font);

        var rows = new[]
        {
          new RectangleF(box.X, box.Y, box.Width, half),
          new RectangleF(box.X, box.Y + half, box.Width, half)
        };

        var colour = background.Contrast(0.8f);
        using var brush = new SolidBrush(colour);

        for (var row = 0; row < Rows; row++)
        {
          var rectangle = rows[row];
          var point = new PointF(rectangle.X, rectangle.Y + 0.5f * (half - _textHeight));
          graphics.DrawText(font, colour.WithA(0.4f), point, _labels[row]);

          // The value area starts after the label indent and leaves one character width free at
          // the right edge.
          var clip = rectangle.AdjustSides(-_indents![row], 0, -_charWidth, 0);
          EnsureValue(font, row, clip.Width);
          _cells[row]!.Draw(graphics, brush, font, clip, -1, 0);
          RegisterDetail(frame, row, clip);
        }
      }

      //Rebuilds a row's text only when its clip width changes; the cached cells are reset by EnsureMeasures
      private void EnsureValue(Font font, int index, float width)
      {
        // Exact float comparison, so any change in clip width rebuilds the row text.
        if (_cells[index] != null && width.Equals(_formattedWidths[index]))
          return;

        _formattedWidths[index] = width;
        var values = _numbers[index];
        var pieces = new string[values.Length];
        var text = string.Empty;

        //Drop decimals until the line fits, keeping at least one
        for (var decimals = NumberFormat.Honest.MaximumDecimals; decimals >= 1; decimals--)
        {
          // If no decimal count fits, text stays at the one-decimal version and is flagged as
          // trimmed below.
          var culture = NumberFormat.Honest.Modify(null, null, null, null, null, 1, decimals);
          for (var p = 0; p < values.Length; p++)
            pieces[p] = culture.Format(values[p]);

          text = string.Join(_separators[index], pieces);
          if (font.MeasureString(text).Width <= width)
            break;
        }

        _pieces[index] = pieces;
        // Measured again on the final text so RegisterDetail knows whether even the shortest form
        // overflows.
        _trimmed[index] = font.MeasureString(text).Width > width;
        _cells[index] = new CachedTrimmedText(text);
      }

      private void RegisterDetail(ValueDisplayFrame frame, int index, RectangleF bounds)
      {
        // Piece positions assume every character is one digit wide: with pieces "1.5" and "2.25"
        // and ", ", the second starts at 5 × _charWidth.
        var top = bounds.Y + 0.5f * (bounds.Height - _textHeight);
        var separator = _separators[index];
        var offset = 0;
        for (var p = 0; p < _pieces[index].Length; p++)
        {
          var piece = _pieces[index][p];
          var pieceBounds = new RectangleF(bounds.X + offset * _charWidth, top,
            piece.Length * _charWidth, _textHeight);
          offset += piece.Length + separator.Length;

          // Only pieces holding an ellipsis, or reaching the right edge of a trimmed row, get a
          // detail with their exact value.
          var terminus = _trimmed[index] && pieceBounds.Right > bounds.Right - _charWidth;
          if (piece.IndexOf('…') < 0 && !terminus)
            continue;

          // Clipped to the row so a detail never extends past the drawn area; fully clipped pieces
          // are skipped.
          pieceBounds = RectangleF.Intersect(pieceBounds, bounds);
          if (pieceBounds.Width > 0)
            frame.AddDetail(pieceBounds, _exact[index][p]);
        }
      }

      //Re-measures only when the font size changes; charWidth and indents come from the width of a single digit
      private void EnsureMeasures(Font font)
      {
        // The stored size starts at 0, so the first call always measures unless the font size is
        // itself 0.
        if (font.Size.Equals(_measuredSize))
          return;

        _measuredSize = font.Size;
        // Cached text depends on font metrics, so all cells are dropped whenever the size changes.
        Array.Clear(_cells, 0, _cells.Length);

        var digit = font.MeasureString("0");
        _textHeight = digit.Height;
        _charWidth = digit.Width;
        _indents = new float[_labels.Length];
        for (var i = 0; i < _labels.Length; i++)
          _indents[i] = font.MeasureString(_labels[i]).Width + _charWidth;
      }
    }

    public override string DescribePrimary(Pear<Box> pear) =>
      $"w:{FormatMin.Format(pear.Item.X.Length)} d:{FormatMin.Format(pear.Item.Y.Length)} h:{FormatMin.Format(pear.Item.Z.Length)}";

    /// <summary>
    /// Order of checks: referenced wins over invalid, and a valid box with zero volume reads
    /// "empty"; otherwise there is no secondary text.
    /// </summary>
    public override string? DescribeSecondary(Pear<Box> pear) => pear.HasMeta() && pear.Meta.HasReferenceId()
      ? "referenced"
      :
        pear.Item.IsValid
          ? pear.Item.Volume == 0
            ? "empty"
            : null
          : "invalid";

    /// <summary>
    /// Only the plane origin and the three lengths are written; plane orientation and interval
    /// offsets are not.
    /// </summary>
    public override string Format(Box instance) =>
      $"p:({FormatMin.Format(instance.Plane.OriginX)}, {FormatMin.Format(instance.Plane.OriginY)}, {FormatMin.Format(instance.Plane.OriginZ)})" +
      $" x:{FormatMin.Format(instance.X.Length)} y:{FormatMin.Format(instance.Y.Length)} z:{FormatMin.Format(instance.Z.Length)}";

    public override IEnumerable<string> Constructors
    {
      get
      {
        yield return "box";
      }
    }

    //Interprets either a length, centred on the existing extent, or an explicit interval.
    private static bool Extent(Fragments view, Interval existing, out Interval extent, out Result<Interval> failure)
    {
      // A bare number keeps the existing midpoint: X [0,1] with 4 gives [-1.5, 2.5]. Callers read
      // failure only when false is returned.
      var scalar = Interpret.Number(view);
      if (scalar.Success)
      {
        var origin = existing.Mid;
        extent = new Interval(origin - scalar.Value / 2, origin + scalar.Value / 2);
        failure = null!;
        return true;
      }
      failure = Interpret.Interval(view);
      extent = failure.Value;
      return failure.Success;
    }

    public override Result<Box> Parse(string constructor, string text, Pear<Box>? existing)
    {
      // Unit box on world XY when there is no existing value to edit.
      var result = existing?.Item ?? new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), new Interval(0, 1));
      if (Interpret.Bind<Box>(Fragments.Create(text, Fragmentation.Default).Reduced.InnerContent, _syntax, out var arguments, out var failure))
      {
        // The current plane is passed as the starting frame for interpreting the plane argument.
        Result<Plane> planefailure = Interpret.Frame(arguments[0].Value, result.Plane);
        if (!planefailure.Success) return planefailure.WithValue(result);
        result.Plane = planefailure.Value;

        // Each failure returns with the box built so far, whose plane may already be replaced.
        if (!Extent(arguments[1].Value, result.X, out var xextent, out var xfailure)) return xfailure.WithValue(result);

        if (!Extent(arguments[2].Value, result.Y, out var yextent, out var yfailure)) return yfailure.WithValue(result);

        if (!Extent(arguments[3].Value, result.Z, out var zextent, out var zfailure)) return zfailure.WithValue(result);

        // Extents are assigned only after all three parse, so a later failure cannot leave a mix
        // of old and new extents.
        result.X = xextent;
        result.Y = yextent;
        result.Z = zextent;

        // MakeIncreasing reverses any decreasing interval, so an interval typed as [5, 1] is
        // stored as [1, 5].
        return Result<Box>.Succeed(result.MakeIncreasing(), text, 0, int.MaxValue);
      }
      return failure;
    }

    public override IValueDisplay? Show(Pear<Box> pear)
    {
      // Null pears fall back to the base display; every other box gets its own proxy.
      return pear == null ? base.Show(pear) : new DisplayProxy(pear.Item);
    }

    public override IEnumerable<GeometryBase> ToGeometry(Pear<Box> pear)
    {
      // Invalid boxes produce no geometry at all.
      if (pear.Item.IsValid)
        yield return pear.Item.ToExtrusion();
    }

    public override void Draw(Pear<Box> pear, DisplayBag bag) => bag.AddBox(pear);

    public override bool Area(Box instance, out double area)
    {
      area = instance.Area;
      return true;
    }

    public override bool Volume(Box instance, out double volume)
    {
      volume = instance.Volume;
      return true;
    }

    public override BoundingBox BoundingBox(Box instance) { return instance.BoundingBox; }

    public override BoundingBox TransformBox(Box instance, Transform transformation)
    {
      // All eight corners are transformed, so the result bounds the transformed box even under
      // rotation or shear.
      return new BoundingBox(transformation.TransformList(instance.GetCorners()));
    }

    public override bool ClosestPoint(Box instance, Point3d locus, out Point3d site)
    {
      // With includeInterior false the result lies on the box's surface, even for a point inside
      // the box.
      site = instance.ClosestPoint(locus, false);
      return site.IsValid;
    }

    public override bool FurthestPoint(Box instance, Point3d locus, out Point3d site)
    {
      site = instance.FurthestPoint(locus);
      return site.IsValid;
    }

    ///Attempts cuboid preservation to avoid lossy conversions.
    ///Checks translation, rotation, scaling and shearing affine matrices, but not projection or any other arbitrary transformation.
    public override object Transform(Box instance, Transform matrix)
    {
      //Check if we can preserve the cuboid
      var transformedBox = instance;
      // Box is a struct, so this changes the copy and leaves instance intact for the corner
      // checks.
      transformedBox.Transform(matrix);
      // With a negative determinant the z-face compared is swapped, matching where mirrored
      // corners land.
      var flip = matrix.Determinant < 0 ? 1 : 0; //Adjusts points for mirrored transformations.

      //Threshold: 0.1% of the smallest side, clipped between 1e-8 and 1e-4
      var threshold = Math.Min(Math.Abs(instance.X.Length), Math.Min(Math.Abs(instance.Y.Length), Math.Abs(instance.Z.Length))) * 0.001;
      // Examples: a smallest side of 0.05 gives 5e-5; a side of 10 gives 0.01, clipped to 1e-4; a
      // zero side clips up to 1e-8.
      threshold = threshold.Clip(1.0E-8, 1.0E-4);

      //If the corners of a unit cuboid match the corners of the transformed input box after mirroring, it's valid to just store an inverted box
      //(Translation, rotation, scaling, shearing, mirroring are supported; but projection, twisting, deformation etc. aren't)
      if
      (
        matrix.IsCorrect(instance.PointAt(0, 0, 0), transformedBox.PointAt(0, 0, flip), threshold) &&
        matrix.IsCorrect(instance.PointAt(1, 0, 0), transformedBox.PointAt(1, 0, flip), threshold) &&
        matrix.IsCorrect(instance.PointAt(0, 1, 0), transformedBox.PointAt(0, 1, flip), threshold) &&
        matrix.IsCorrect(instance.PointAt(0, 0, 1), transformedBox.PointAt(0, 0, (1 - flip)), threshold)
      ) return transformedBox;

      //Otherwise, create a new Brep from existing properties and store the whole thing.
      var gb = instance.ToBrep();
      // Fallback for transforms that fail the corner checks; a mirrored result has its orientation
      // reversed by Flip.
      gb.Transform(matrix);
      if (matrix.Determinant < 0)
        gb.Flip();
      return gb;
    }

    public override object? Deform(Box instance, SpaceMorph morph)
    {
      var gb = instance.ToBrep();
      // Morph changes the Brep in place; a failed morph returns null instead of a partial shape.
      return morph.Morph(gb) ? gb : null;
    }
  }
}
