/*
 * Describes an area fill as two colours, a hatch strength and an overall alpha, and turns it into
 * an Eto brush. The private constructor clips every input. It precomputes copies of both colours
 * with Alpha folded into their opacity and decides once whether the fill draws anything. The
 * factory methods, the With methods, Interpolate and the reader constructor all go through it.
 * CreateBrush then chooses a transparent brush, a solid brush or a cached hatch texture from those
 * precomputed values.
 */
using System;
using System.Numerics;

using Eto.Drawing;

using Grasshopper.Extensions;

using GrasshopperIO;

namespace Grasshopper.UI.Skinning
{
  public struct FillDescription : IStorable
  {
    /// <summary>
    /// Colour0 and Colour1 with their A channel multiplied by Alpha; brushes are made from these,
    /// not from the raw colours.
    /// </summary>
    private readonly Color _faded0;
    private readonly Color _faded1;


    private FillDescription(Color colour0, Color colour1, float hatch, float alpha)
    {
      _colour0 = colour0.Clip();
      _colour1 = colour1.Clip();
      _alpha = alpha.Clip(0.0f, 1.0f);
      _hatch = hatch.Clip(0.0f, 1.0f);
      _cache = null;

      _faded0 = Colour0;
      _faded1 = Colour1;
      // For example, Alpha 0.5 on a colour with A 0.8 gives a faded A of 0.4.
      if (Alpha < 1.0f)
      {
        _faded0.A *= Alpha;
        _faded1.A *= Alpha;
      }

      // Only colours the hatch can show count: at hatch 0 only Colour0 is used, at hatch 1 only
      // Colour1, and in between either one. Alpha 0 hides both.
      if (Alpha <= 0)
        _assigned = false;
      else if (Hatch <= 0)
        _assigned = Colour0.A > 0.0f;
      else if (Hatch >= 1)
        _assigned = Colour1.A > 0.0f;
      else
        _assigned = Colour0.A > 0 || Colour1.A > 0;
    }

    public static FillDescription Solid(Color colour)
    {
      return new FillDescription(colour, colour, 0.0f, 1.0f);
    }

    public static FillDescription Hatched(Color colour, float strength)
    {
      // The second colour is the same colour made fully transparent.
      return new FillDescription(colour, colour.WithA(0f), strength, 1f);
    }

    public static FillDescription Hatched(Color colour0, Color colour1, float strength)
    {
      return new FillDescription(colour0, colour1, strength, 1f);
    }


    public float Alpha => _alpha;

    public float Hatch => _hatch;

    public Color Colour0 => _colour0;

    public Color Colour1 => _colour1;

    public bool IsAssigned => _assigned;


    public FillDescription WithAlpha(float alpha)
    {
      return new FillDescription(Colour0, Colour1, Hatch, alpha);
    }

    public FillDescription WithHatch(float hatch)
    {
      return new FillDescription(Colour0, Colour1, hatch, Alpha);
    }

    public FillDescription Interpolate(FillDescription other, float factor)
    {
      if (factor.Equals(0.0f)) return this;
      if (factor.Equals(1.0f)) return other;

      var c0 = Colour0.MoveTo(other.Colour0, factor);
      var c1 = Colour1.MoveTo(other.Colour1, factor);

      // Alpha and hatch blend linearly; hatch 0 to 1 at factor 0.25 gives 0.25.
      var alpha = ((1 - factor) * Alpha) + (factor * other.Alpha);
      var hatch = ((1 - factor) * Hatch) + (factor * other.Hatch);

      return new FillDescription(c0, c1, hatch, alpha);
    }

    public Brush CreateBrush()
    {
      return CreateBrush(PointF.Empty);
    }


    public Brush CreateBrush(PointF origin)
    {
      // A default-initialised struct never ran the constructor, so its _assigned is false and it
      // also ends up here.
      if (!IsAssigned)
        return new SolidBrush(Colors.Transparent);

      if (Hatch <= 0)
        return new SolidBrush(_faded0);

      if (Hatch >= 1)
        return new SolidBrush(_faded1);

      // The hatch texture is built on first use and kept in this value's _cache. Copies of the
      // struct made before that keep a null cache.
      var m = _cache;
      if (m is null)
      {
        m = new Motif(MotifFlavour.Lines, Hatch, _faded1, _faded0);
        _cache = m;
      }

      // Full opacity here, as Alpha is already multiplied into the faded colours.
      var brush = new TextureBrush(m.Texture, 1f);
      // The texture is drawn at a quarter of its size and shifted by origin.
      brush.Transform = Matrix.Multiply(
        Matrix.FromScale(0.25f, 0.25f),
        Matrix.FromTranslation(origin));
      return brush;
    }

    void IStorable.Store(IWriter writer)
    {
      writer.EtoColor(IoColour0Key, Colour0);
      writer.EtoColor(IoColour1Key, Colour1);
      writer.Number32(IoHatchKey, Hatch);
      writer.Number32(IoAlphaKey, Alpha);
    }

    /// <summary>
    /// Stored values pass through the clipping constructor, so out-of-range numbers read back are
    /// clamped.
    /// </summary>
    public FillDescription(IReader reader)
      : this(reader.EtoColor(IoColour0Key), reader.EtoColor(IoColour1Key), reader.Number32(IoHatchKey), reader.Number32(IoAlphaKey))
    { }
    private const string IoColour0Key = "colour0";
    private const string IoColour1Key = "colour1";
    private const string IoHatchKey = "hatch";
    private const string IoAlphaKey = "alpha";
    #region [FIELDS]
    private readonly float _alpha;
    private readonly float _hatch;
    private readonly Color _colour0;
    private readonly Color _colour1;
    private readonly bool _assigned;
    /// <summary>
    /// The only field changed after construction; the constructor sets it to null.
    /// </summary>
    private Motif _cache;
    #endregion
  }
}
