using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Matrix = Eto.Drawing.Matrix;

namespace Grasshopper2.UI.Skinning
{
  /// <summary>
  /// Description of a fill: up to two colours, a hatch blend between them and an overall opacity.
  /// An unassigned description fills nothing.
  /// </summary>
  public struct FillDescription : IStorable
  {
    private readonly Color _faded0;
    private readonly Color _faded1;
    private readonly float _alpha;
    private readonly float _hatch;
    private readonly Color _colour0;
    private readonly Color _colour1;
    private readonly bool _assigned;
    private Motif _cache;
    private const string IoColour0Key = "colour0";
    private const string IoColour1Key = "colour1";
    private const string IoHatchKey = "hatch";
    private const string IoAlphaKey = "alpha";

    #region Constructors

    private FillDescription(Color colour0, Color colour1, float hatch, float alpha)
    {
      _colour0 = colour0.Clip();
      _colour1 = colour1.Clip();
      _alpha = alpha.Clip(0.0f, 1.0f);
      _hatch = hatch.Clip(0.0f, 1.0f);
      _cache = null;

      _faded0 = Colour0;
      _faded1 = Colour1;
      // Alpha is folded into the faded colours: colour alpha 0.8 with Alpha 0.5 draws at 0.4.
      if (Alpha < 1.0f)
      {
        _faded0.A *= Alpha;
        _faded1.A *= Alpha;
      }

      // A fill counts as assigned only if the colours that can show are visible. With no hatch
      // only Colour0 counts, with full hatch only Colour1, and in between at least one must have
      // some alpha. Zero alpha never counts.
      _assigned = Alpha <= 0.0f ? false : Hatch <= 0.0f ? Colour0.A > 0.0f : Hatch >= 1.0f ? Colour1.A > 0.0f : Colour0.A > 0.0f || Colour1.A > 0.0f;
    }
    #endregion

    #region Statics

    public static FillDescription Solid(Color colour) => new FillDescription(colour, colour, 0.0f, 1.0f);

    /// <summary>
    /// The second colour is fully transparent, so the hatch lines lie over nothing. Any strength
    /// above zero therefore needs the colour visible to count as assigned.
    /// </summary>
    public static FillDescription Hatched(Color colour, float strength) => new FillDescription(colour, colour.WithA(0.0f), strength, 1.0f);

    public static FillDescription Hatched(Color colour0, Color colour1, float strength) => new FillDescription(colour0, colour1, strength, 1.0f);
    #endregion

    #region Properties

    public readonly float Alpha => _alpha;
    public readonly float Hatch => _hatch;
    public readonly Color Colour0 => _colour0;
    public readonly Color Colour1 => _colour1;
    public readonly bool IsAssigned => _assigned;
    #endregion

    #region Methods

    public FillDescription WithAlpha(float alpha) => new FillDescription(Colour0, Colour1, Hatch, alpha);

    public FillDescription WithHatch(float hatch) => new FillDescription(Colour0, Colour1, hatch, Alpha);

    public FillDescription Interpolate(FillDescription other, float factor)
    {
      if (factor.Equals(0.0f))
        return this;
      if (factor.Equals(1.0f))
        return other;

      Color col0 = Colour0.MoveTo(other.Colour0, factor);
      Color col1 = Colour1.MoveTo(other.Colour1, factor);
      float a = (1.0f - factor) * Alpha + factor * other.Alpha;
      float h = (1.0f - factor) * Hatch + factor * other.Hatch;
      return new FillDescription(col0, col1, h, a);
    }

    public Brush CreateBrush() => CreateBrush(PointF.Empty);

    public Brush CreateBrush(PointF origin)
    {
      if (!IsAssigned)
        return new SolidBrush(Colors.Transparent);

      if (Hatch <= 0.0f)
        return new SolidBrush(_faded0);

      if (Hatch >= 1.0f)
        return new SolidBrush(_faded1);

      // The motif is built once per struct copy and stored in that copy only. Changed values go
      // through the constructor, which resets it.
      Motif motif = _cache ??= new Motif(MotifFlavour.Lines, Hatch, _faded1, _faded0);

      // The texture is drawn at a quarter scale and moved by origin, so hatches line up with the
      // shape rather than the canvas. Full opacity, as Alpha is already in the faded colours.
      return new TextureBrush(motif.Texture, 1.0f)
      {
        Transform = Matrix.Multiply(
          Matrix.FromScale(0.25f, 0.25f),
          Matrix.FromTranslation(origin)
          ),
      };
    }
    #endregion

    #region IO

    void IStorable.Store(IWriter writer)
    {
      writer.EtoColor(IoColour0Key, Colour0);
      writer.EtoColor(IoColour1Key, Colour1);
      writer.Number32(IoHatchKey, Hatch);
      writer.Number32(IoAlphaKey, Alpha);
    }

    /// <summary>
    /// Loading goes through the main constructor, so stored values are clipped again and the faded
    /// colours and assignment are rebuilt.
    /// </summary>
    public FillDescription(IReader reader) : this(
      colour0: reader.EtoColor(IoColour0Key),
      colour1: reader.EtoColor(IoColour1Key),
      hatch: reader.Number32(IoHatchKey),
      alpha: reader.Number32(IoAlphaKey))
    {
    }
    #endregion
  }
}
