/*
 * Turns a text string into glyph surfaces, scales them to a set height and lays them along a base
 * curve, with optional thickness. Process builds flat glyphs at unit height on world XY through
 * CreateGlyphs and ParseFont. ResizeSymbols centres and scales them, and squashes them
 * horizontally if they would be wider than the curve. TrimSpline cuts the curve to the text width
 * around its middle. PositionGlyph then maps each glyph's place along the text's horizontal axis
 * onto that curve, orients it by the tangent and the normal field, and hands it to ExtrudeGlyph
 * for thickness.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.Types.Fields;
using GrasshopperIO;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace TextComponents.Create
{
  [IoId("00000000-2145-4dfb-98dd-6b774693639a")]
  [Author("ObleDor")]
  public sealed class TextOnCurve : Component
  {
    #region constructors

    public TextOnCurve() : base(
      new Nomen(
        "Text On Curve",
        "Create and align a collection of textual shapes onto a base curve and a normal field.",
        "Text", "Create", 10))
    { }

    public TextOnCurve(IReader reader) : base(reader)
    { }
    #endregion

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("Text", "Tx", "Text to create.", Access.Item, Requirement.MustExist).Set("Cattywampus");
      inputs.AddText("Font", "Fn", "Font name and optional properties.", Access.Item, Requirement.MustExist).Set("Sans Bold:no Italic:no");
      inputs.AddNumber("Height", "Hg", "Height of text shapes.", Access.Item, Requirement.MustExist).Set(1.0);
      // Depth is a field, so thickness can vary with position; PositionGlyph samples it at each
      // glyph's point on the curve, and ExtrudeGlyph leaves a glyph flat when the sampled value is
      // zero or less.
      inputs.AddField("Depth", "Dp", "Depth of text shapes.", new UiNumber(2, 0.5m, 0.1m, 100.0m), Access.Item, Requirement.MustExist);
      inputs.AddCurve("Base Line", "Ln", "Base line for text positioning.", Access.Item, Requirement.MustExist).Set(new Line(0.0, 0.0, 0.0, 20.0, 0.0, 0.0));
      // The normal field is sampled per glyph and becomes the glyph plane's normal; with the
      // default Z and the default base line along X, normal × tangent is +Y, so the glyphs lie
      // flat in the XY plane and read along the line.
      inputs.AddField("Normal", "Nr", "Orientation of normal direction.", Access.Item, Requirement.MustExist).Set(Vector3d.ZAxis);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("Shapes", "Sh", "Resulting text shapes.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      // Retrieve data.
      _ = access.GetItem(0, out string text);
      _ = access.GetItem(1, out string font);
      _ = access.GetItem(2, out double height);
      _ = access.GetItem(3, out Field depth);
      _ = access.GetItem(4, out object baseLine);
      _ = access.GetItem(5, out Field normal);

      // Validate data.
      Curve baseCurve = CurveBroker.ToRhinoCurve(baseLine);
      // A null result means the incoming value could not be turned into a Rhino curve.
      if (baseCurve is null)
        throw new MessageException("Invalid Base Line", "Base line must be a known type of Rhino curve.");

      Brep[] glyphs = CreateGlyphs(text, font);
      if (glyphs is null || glyphs.Length == 0)
        throw new MessageException("Glyph Failure", "Could not create any valid text shapes.");

      // The curve length caps the text width, so text that is too long is squashed to fit rather
      // than running past the curve's end.
      BoundingBox textbox = ResizeSymbols(glyphs, height, baseCurve.GetLength());
      // The axis runs through the middle of the combined box from its left side to its right side.
      // After ResizeSymbols its start sits at the origin and its length is the final text width.
      Line xAxis = new Line(textbox.PointAt(0.0, 0.5, 0.5), textbox.PointAt(1.0, 0.5, 0.5));
      // Alignment 0 selects centre alignment; for example, a 20-unit line with 8-unit text keeps
      // the span from 6 to 14 along its length.
      baseCurve = TrimSpline(baseCurve, xAxis.Length, 0 /* alignment */);

      for(int i = 0; i < glyphs.Length; ++i)
      {
        // PositionGlyph has already transformed the glyph in place, so when extrusion fails and
        // returns null, the kept glyph is placed on the curve but flat.
        glyphs[i] = PositionGlyph(xAxis, baseCurve, glyphs[i], depth, normal) ?? glyphs[i];
      }

      ITwig output = Garden.ITwigFromList(glyphs);
      access.SetTwig(0, output);
    }

    private static Brep[] CreateGlyphs(string text, string font)
    {
      // Glyphs start at unit height on world XY, so ResizeSymbols always scales from one known
      // frame.
      TextEntity entity = new TextEntity();
      entity.PlainText = text;
      entity.TextHeight = 1.0;
      entity.Plane = Plane.WorldXY;
      entity.Font = ParseFont(font);
      if (entity.Font is null)
        throw new InvalidOperationException("Invalid font specification.");

      DimensionStyle dims = new DimensionStyle();
      // The result can be null or empty, and Process reports either case as a glyph failure.
      return entity.CreateSurfaces(dims, 1.0, 0.0);
    }

    /// <summary>
    /// The spec is upper-cased first, so keyword and alias matching ignores case; a family name
    /// that is not an alias is passed on in upper case. For example, "Sans Bold:no Italic:no" loses
    /// "ITALIC:NO" and "BOLD:NO", trims to "SANS" and resolves to the platform sans family with
    /// normal weight and no italic.
    /// </summary>
    private static Font ParseFont(string name)
    {
      name = name.ToUpperInvariant();

      Font.FontStyle fontStyle = Font.FontStyle.None;
      if (name.Contains("ITALIC:YES"))
      {
        fontStyle = Font.FontStyle.Italic;
        name = name.Replace("ITALIC:YES", string.Empty);
      }
      else if (name.Contains("ITALIC:NO"))
      {
        fontStyle = Font.FontStyle.None;
        name = name.Replace("ITALIC:NO", string.Empty);
      }
      // This runs after the explicit :YES and :NO forms have been removed, so a bare "Italic" word
      // turns italic on. The explicit forms must be handled first, or this check would consume
      // their "ITALIC" part and leave ":NO" behind.
      if (name.Contains("ITALIC"))
      {
        fontStyle = Font.FontStyle.Italic;
        name = name.Replace("ITALIC", string.Empty);
      }

      Font.FontWeight fontWeight = Font.FontWeight.Normal;
      if (name.Contains("BOLD:YES"))
      {
        fontWeight = Font.FontWeight.Bold;
        name = name.Replace("BOLD:YES", string.Empty);
      }
      else if (name.Contains("BOLD:NO"))
      {
        fontWeight = Font.FontWeight.Normal;
        name = name.Replace("BOLD:NO", string.Empty);
      }
      // The same ordering applies to weight: explicit forms are removed first, then a bare "Bold"
      // sets bold.
      if (name.Contains("BOLD"))
      {
        fontWeight = Font.FontWeight.Bold;
        name = name.Replace("BOLD", string.Empty);
      }

      // Trim removes the spaces that removed keywords leave at the ends, so aliases such as "SANS"
      // match exactly.
      name = name.Trim();
      // Generic aliases resolve to the family names of the platform's default Eto fonts. The
      // 10-point size only serves to build those fonts, and any other name passes through
      // unchanged.
      switch (name)
      {
        case "SANS":
        case "SANSSERIF":
        case "SANS-SERIF":
        case "SANS SERIF":
        name = Eto.Drawing.Fonts.Sans(10.0f, Eto.Drawing.FontStyle.None, Eto.Drawing.FontDecoration.None).FamilyName;
        break;

        case "SERIF":
        name = Eto.Drawing.Fonts.Serif(10.0f, Eto.Drawing.FontStyle.None, Eto.Drawing.FontDecoration.None).FamilyName;
        break;

        case "MONO":
        case "MONOSPACE":
        case "CONSOLE":
        name = Eto.Drawing.Fonts.Monospace(10.0f, Eto.Drawing.FontStyle.None, Eto.Drawing.FontDecoration.None).FamilyName;
        break;

        case "CURSIVE":
        case "SCRIPT":
        name = Eto.Drawing.Fonts.Cursive(10.0f, Eto.Drawing.FontStyle.None, Eto.Drawing.FontDecoration.None).FamilyName;
        break;
      }

      return new Font(name, fontWeight, fontStyle, false, false);
    }

    /// <summary>
    /// Every glyph and the union box get the same transforms, so the returned box still bounds the
    /// glyphs. The uniform factor is the target height divided by the combined Y extent; for
    /// example, glyphs 0.7 tall with a target of 1.0 scale by about 1.43.
    /// </summary>
    private static BoundingBox ResizeSymbols(Brep[] glyphs, double targetHeight, double maximumWidth)
    {
      BoundingBox bbox = BoundingBox.Empty;
      foreach (Brep symbol in glyphs)
      {
        bbox.Union(symbol.GetBoundingBox(true));
      }

      double oldHeight = bbox.Diagonal.Y;
      Point3d basePt = bbox.PointAt(0.0, 0.5, 0.5);
      Transform trans = Transform.Translation(Point3d.Origin - basePt);
      // Scale is composed after the translation, so the box's left-middle point is moved to the
      // origin first and then stays fixed while scaling.
      Transform scale = Transform.Scale(Point3d.Origin, targetHeight / oldHeight) * trans;

      bbox.Transform(scale);
      foreach (Brep symbol in glyphs)
        _ = symbol.Transform(scale);

      double actWidth = bbox.Diagonal.X;
      // The squash scales only X about the world origin, which is now the text's left edge, so the
      // left end stays put; for example, a width of 30 on a 20-unit curve scales X by 2/3.
      if (actWidth > maximumWidth)
      {
        Transform squash = Transform.Scale(Plane.WorldXY, maximumWidth / actWidth, 1.0, 1.0);
        foreach (Brep symbol in glyphs)
          _ = symbol.Transform(squash);

        bbox.Transform(squash);
      }

      return bbox;
    }

    /// <summary>
    /// Returns a sub-curve as long as the width. A negative alignment keeps the start, a positive
    /// one keeps the end, and zero keeps the middle. A curve no longer than the width plus a small
    /// tolerance is returned whole, and so is the original curve when the trim fails.
    /// </summary>
    private static Curve TrimSpline(Curve spline, double width, int alignment)
    {
      double len = spline.GetLength();
      if (len < width + 1E-4)
        return spline;

      Interval interval = spline.Domain;
      if (alignment < 0)
      {
        // Left alignment.
        _ = spline.LengthParameter(width, out double ct);
        interval.T1 = ct;
      }
      else if (alignment > 0)
      {
        // Right alignment.
        _ = spline.LengthParameter(len - width, out double ct);
        interval.T0 = ct;
      }
      else
      {
        // Center alignment.
        _ = spline.LengthParameter(0.5 * len - 0.5 * width, out double ct1);
        _ = spline.LengthParameter(0.5 * len + 0.5 * width, out double ct2);

        interval.T0 = ct1;
        interval.T1 = ct2;
      }

      return spline.Trim(interval) ?? spline;
    }

    /// <summary>
    /// The glyph's box centre is projected onto the text axis. That axis parameter runs from 0 at
    /// the left edge of the text to 1 at its right edge, so it also serves as a normalised length
    /// on the trimmed curve; a glyph centred a quarter along the text lands a quarter along the
    /// curve. The world-aligned plane at the axis point is then mapped onto the curve frame, and
    /// the glyph is changed in place.
    /// </summary>
    private static Brep PositionGlyph(Line axis, Curve spline, Brep glyph, Field depth, Field normal)
    {
      Point3d centre = glyph.GetBoundingBox(true).Center;
      double t = axis.ClosestParameter(centre);

      _ = spline.NormalizedLengthParameter(t, out double ct);
      Point3d point = spline.PointAt(ct);
      Vector3d direct = spline.TangentAt(ct);
      Vector3d normlz = normal.VectorAt(point);
      Vector3d biaxis = Vector3d.CrossProduct(normlz, direct);

      Plane target = new Plane(point, direct, biaxis);

      Transform place = Transform.PlaneToPlane(new Plane(axis.PointAt(t), Vector3d.XAxis, Vector3d.YAxis), target);
      _ = glyph.Transform(place);

      // Depth is sampled at the placement point, so a varying field gives each glyph its own
      // thickness.
      return ExtrudeGlyph(glyph, depth.ScalarAt(point), normlz);
    }

    /// <summary>
    /// Makes two copies of the placed glyph, shifted half the depth to each side of its plane. The
    /// naked edges of one copy are extruded by the full depth to form the side walls. All parts are
    /// joined at a 0.01 tolerance, and further joined pieces are appended into one Brep. Zero or
    /// negative depth, or a normal that cannot be unitized, returns the glyph unchanged; a failed
    /// join returns null.
    /// </summary>
    private static Brep ExtrudeGlyph(Brep glyph, double depth, Vector3d normal)
    {
      if (depth <= 0.0)
        return glyph;

      if (normal.Unitize() == false)
        return glyph;

      Brep top = glyph.DuplicateBrep();
      Brep bot = glyph.DuplicateBrep();
      _ = top.Translate(normal * -0.5 * depth);
      _ = bot.Translate(normal * 0.5 * depth);

      Curve[] bounds = top.DuplicateNakedEdgeCurves(true, true);
      Brep[] tunnels = new Brep[bounds.Length + 2];
      tunnels[0] = top;
      tunnels[1] = bot;
      for (int i = 0; i < bounds.Length; ++i)
      {
        Surface tunnel = Surface.CreateExtrusion(bounds[i], normal * depth);
        tunnels[i + 2] = tunnel.ToBrep();
      }

      Brep[] joined = Brep.JoinBreps(tunnels, 0.01);
      if (joined is null || joined.Length == 0)
        return null;

      Brep result = joined[0];
      for (int i = 1; i < joined.Length; ++i)
        result.Append(joined[i]);
      return result;
    }
  }
}
