using System;
using Eto.Drawing;
using Grasshopper.Extensions;
using GrasshopperIO;
using Rhino.Display;
using Rhino.DocObjects;

namespace Grasshopper.Preview
{
  /// <summary>
  /// Describes visual properties for curve objects.
  /// </summary>
  [IoId("00000000-2ACA-4BC8-836F-D897687C0023")]
  public sealed class CurveSemblance : IStorable
  {
    DisplayPen _atts;

    /// <summary>
    /// Creates a new simple curve semblance from display properties.
    /// </summary>
    public static CurveSemblance CreateSimple(Color colour, float stroke, Dashes dashes = Dashes.Solid)
    {
      // Only Dashes.None turns the dash flag off. Colour and stroke are always requested, though
      // the constructor still drops them if they are unset.
      return new CurveSemblance(colour, true, stroke, true, dashes, dashes != Dashes.None);
    }

    /// <summary>
    /// Convenience constructor accounting for nullable parameters.
    /// </summary>
    public CurveSemblance(Color? colour, float? stroke, Dashes? dashes)
    {
      // Defaults
      var useColour = colour != null;
      var useStroke = stroke != null;
      var useDashes = dashes != null;

      // B-sides
      colour = colour ?? Defaults.UnsetColour;
      stroke = stroke ?? Defaults.UnsetNumber;
      dashes = dashes ?? Dashes.None;

      // Finally
      this.Stroke = stroke.Value;
      this.Colour = colour.Value;
      this.Dashes = dashes.Value;

      // A value given but equal to the unset marker still counts as unused, so passing the unset
      // sentinel explicitly behaves the same as passing null.
      this.UseStroke = useStroke && Defaults.IsSet(stroke.Value);
      this.UseColour = useColour && Defaults.IsSet(colour.Value);
      this.UseDashes = useDashes && Defaults.IsSet(dashes.Value);
    }

    /// <summary>
    /// Creates a new curve semblance from display properties.
    /// </summary>
    public CurveSemblance(Color colour, bool useColour, float stroke, bool useStroke, Dashes dashes, bool useDashes)
    {
      this.Stroke = stroke;
      this.Colour = colour;
      this.Dashes = dashes;

      // A use flag holds only when its value is set. This lets a caller pass true blindly, as the
      // With methods do, without turning on an unset value.
      this.UseStroke = useStroke && Defaults.IsSet(stroke);
      this.UseColour = useColour && Defaults.IsSet(colour);
      this.UseDashes = useDashes && Defaults.IsSet(dashes);
    }

    /// <summary>
    /// Reads a curve semblance from a stored record.
    /// </summary>
    public CurveSemblance(IReader reader)
    {
      this.Stroke = reader.Number32((Name)"Stroke");
      this.Colour = reader.EtoColor((Name)"Colour");
      // The dash pattern is stored as its integer value, so renumbering the Dashes members would
      // change how saved records load.
      this.Dashes = (Dashes)reader.Integer32((Name)"Dashes");

      // The use flags are read back as stored, without the set-value check the other constructors
      // apply.
      this.UseStroke = reader.Boolean((Name)"UseStroke");
      this.UseColour = reader.Boolean((Name)"UseColour");
      this.UseDashes = reader.Boolean((Name)"UseDashes");
    }

    /// <summary>
    /// Writes this curve semblance to a record.
    /// </summary>
    public void Store(IWriter writer)
    {
      writer.Number32((Name)"Stroke", this.Stroke);
      writer.EtoColor((Name)"Colour", this.Colour);
      writer.Integer32((Name)"Dashes", (int)this.Dashes);

      writer.Boolean((Name)"UseStroke", this.UseStroke);
      writer.Boolean((Name)"UseColour", this.UseColour);
      writer.Boolean((Name)"UseDashes", this.UseDashes);
    }

    /// <summary>
    /// Describes a curve's stroke width.
    /// </summary>
    /// <remarks>
    /// Ignored if useStroke is False.
    /// </remarks>
    public float Stroke { get; }

    /// <summary>
    /// Whether the stroke width property should be used.
    /// </summary>
    public bool UseStroke { get; }

    /// <summary>
    /// Describes the curve's stroke colour.
    /// </summary>
    /// <remarks>
    /// Ignored if useColour is False.
    /// </remarks>
    public Color Colour { get; }

    /// <summary>
    /// Whether the colour property should be used.
    /// </summary>
    public bool UseColour { get; }

    /// <summary>
    /// Describes the curve's stroke dash pattern.
    /// </summary>
    /// <remarks>
    /// Ignored if useDashes is False.
    /// </remarks>
    public Dashes Dashes { get; }

    /// <summary>
    /// Whether the dashes property should be used.
    /// </summary>
    public bool UseDashes { get; }

    /// <summary>
    /// This is null when dashes are unused or when the pattern has no standard form, such as
    /// Dashes.None.
    /// </summary>
    internal float[] DashPattern => UseDashes ? StandardDashPattern(this.Dashes) : null;

    internal static float[] StandardDashPattern(Dashes pattern)
    {
      switch (pattern)
      {
        case Dashes.Short: return new float[]
        {
          Defaults.Scale * 5f,
          Defaults.Scale * 5f
        };
        case Dashes.Medium: return new float[]
        {
          Defaults.Scale * 10f,
          Defaults.Scale * 10f
        };
        case Dashes.Long: return new float[]
        {
          Defaults.Scale * 20f,
          Defaults.Scale * 20f
        };
        case Dashes.Varying: return new float[]
        {
          Defaults.Scale * 20f,
          Defaults.Scale * 10f,
          Defaults.Scale * 5f,
          Defaults.Scale * 10f
        };
      }
      // Dashes.None, Solid and any unlisted value give null, meaning no dash pattern.
      return null;
    }

    internal static float[] AdjustDashPattern(float width, float[] pattern)
    {
      // A zero or negative width leaves the pattern as given, so the caller gets back the very
      // same array unchanged.
      if (width <= 0f) { return pattern; }
      if (pattern.IsNullOrEmpty()) { return pattern; }
      // Odd-length patterns get their first entry appended so dash/gap pairs line up; the copy
      // also keeps the shared standard array untouched. For example, {20, 10, 5} becomes {20, 10,
      // 5, 20}.
      if (pattern.Length % 2 == 1) { pattern = pattern.Append(pattern[0]); }
      else { pattern = (float[])pattern.Duplicate(); }

      var take = width;
      for (var i = 0; i < pattern.Length; i += 2)
      {
        // A round cap widens each dash by roughly the line width, so the dash shrinks by the width
        // and the following gap grows by the same amount. The 0.1 floor keeps a dash from
        // vanishing. With width 3, {5, 5} becomes {2, 8}, and with width 8 it becomes {0.1, 13}.
        pattern[i] = Math.Max(pattern[i] - take, 0.1f);
        pattern[i + 1] += take;
      }
      return pattern;
    }

    /// <summary>
    /// This checks the raw values whatever the use flags say, and differs from AllUnused.
    /// </summary>
    internal bool AllUnset => Defaults.IsUnset(this.Colour) && Defaults.IsUnset(this.Stroke) && this.Dashes == Dashes.None;

    internal bool AllUnused => UseColour == false && UseStroke == false && UseDashes == false;

    /// <summary>
    /// Creates a RhinoCommon DisplayPen using the current curve attributes.
    /// </summary>
    public DisplayPen Attributes
    {
      get
      {
        // The pen is built once and cached. That is sound because every property is get-only, so
        // the settings behind it cannot change afterwards.
        if (_atts == null)
        {
          var at = new DisplayPen
          {
            PatternBySegment = false,
            PatternLengthInWorldUnits = false,
            CapStyle = LineCapStyle.Round,
            JoinStyle = LineJoinStyle.Round
          };

          if (UseStroke) { at.Thickness = Stroke; }
          if (UseColour) { at.Color = Colour.ToGdi(); }
          if (UseDashes) { at.SetPattern(DashPattern); }

          _atts = at;
        }
        return _atts;
      }
    }

    /// <summary>
    /// Creates a modified copy of this instance, preserving stroke dash and colour but overwriting stroke width.
    /// </summary>
    public CurveSemblance WithStroke(float stroke)
    {
      // Passing an unset stroke still leaves the stroke unused, because the constructor checks the
      // value.
      return new CurveSemblance(this.Colour, this.UseColour, stroke, true, this.Dashes, this.UseDashes);
    }

    /// <summary>
    /// Creates a modified copy of this instance, preserving stroke width and dash patterns but overwriting stroke colour.
    /// </summary>
    public CurveSemblance WithColour(Color colour)
    {
      return new CurveSemblance(colour, true, this.Stroke, this.UseStroke, this.Dashes, this.UseDashes);
    }

    /// <summary>
    /// Creates a modified copy of this instance, preserving stroke width and colour but overwriting stroke dash pattern.
    /// </summary>
    public CurveSemblance WithDashes(Dashes dashes)
    {
      return new CurveSemblance(this.Colour, this.UseColour, this.Stroke, this.UseStroke, dashes, true);
    }

    /// <summary>
    /// Creates a modified copy of this instance, marking the stroke width as unused.
    /// </summary>
    public CurveSemblance WithoutStroke()
    {
      return new CurveSemblance(this.Colour, this.UseColour, this.Stroke, false, this.Dashes, this.UseDashes);
    }

    /// <summary>
    /// Creates a modified copy of this instance, marking the stroke colour as unused.
    /// </summary>
    public CurveSemblance WithoutColour()
    {
      return new CurveSemblance(this.Colour, false, this.Stroke, this.UseStroke, this.Dashes, this.UseDashes);
    }

    /// <summary>
    /// Creates a modified copy of this instance, marking the stroke dash pattern as unused.
    /// </summary>
    public CurveSemblance WithoutDashes()
    {
      return new CurveSemblance(this.Colour, this.UseColour, this.Stroke, this.UseStroke, this.Dashes, false);
    }

    internal static CurveSemblance ResolveSoft(CurveSemblance basis, PointSemblance fallback)
    {
      return Resolve(basis, fallback, true);
    }

    internal static CurveSemblance ResolveHard(CurveSemblance basis, PointSemblance fallback)
    {
      return Resolve(basis, fallback, false);
    }

    /// <summary>
    /// A point fallback can only supply colour; stroke and dashes always come from the basis, or
    /// from the standard curves when the basis is null.
    /// </summary>
    static CurveSemblance Resolve(CurveSemblance basis, PointSemblance fallback, bool soft)
    {
      if (fallback == null) { throw new ArgumentNullException("fallback"); }
      // Defaults
      var curve = basis ?? Defaults.StandardCurves;

      // Resolve
      var colour = curve.Colour;
      var useColour = curve.UseColour;
      // In a soft resolve the flag tells Defaults.Resolve whether to take the fallback or keep the
      // curve's own colour when the curve has none in use.
      Defaults.Resolve(ref colour, ref useColour, fallback.Colour, fallback.UseColour, soft);

      // Finally
      return new CurveSemblance(colour, useColour, curve.Stroke, curve.UseStroke, curve.Dashes, curve.UseDashes);
    }

    internal static CurveSemblance ResolveSoft(CurveSemblance basis, CurveSemblance fallback)
    {
      return Resolve(basis, fallback, true);
    }

    internal static CurveSemblance ResolveHard(CurveSemblance basis, CurveSemblance fallback)
    {
      return Resolve(basis, fallback, false);
    }

    static CurveSemblance Resolve(CurveSemblance basis, CurveSemblance fallback, bool soft)
    {
      if (fallback == null) { throw new ArgumentNullException("fallback"); }
      // With no basis the fallback instance itself is returned rather than a copy. That is fine
      // here because instances never change.
      if (basis == null) { return fallback; }

      // B-sides
      var colour = basis.Colour;
      var stroke = basis.Stroke;
      var dashes = basis.Dashes;

      var useColour = basis.UseColour;
      var useStroke = basis.UseStroke;
      var useDashes = basis.UseDashes;

      // Resolve
      Defaults.Resolve(ref colour, ref useColour, fallback.Colour, fallback.UseColour, soft);
      // Each property resolves on its own, so the result can mix basis and fallback values, for
      // example a basis colour with a fallback stroke.
      Defaults.Resolve(ref stroke, ref useStroke, fallback.Stroke, fallback.UseStroke, soft);
      Defaults.Resolve(ref dashes, ref useDashes, fallback.Dashes, fallback.UseDashes, soft);

      // Finally
      return new CurveSemblance(colour, useColour, stroke, useStroke, dashes, useDashes);
    }
  }
}
