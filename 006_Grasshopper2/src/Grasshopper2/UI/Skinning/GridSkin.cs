/*
 * Holds an immutable grid look: a cell size that must be positive, thin and thick line colours,
 * and two thick-line frequencies clipped to -1 through 100. Fade scales only the line alphas, and
 * Interpolate blends every value. The reader constructor feeds stored values back through the main
 * constructor, so loaded data is checked and clipped exactly like new data.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Grasshopper2.UI.Skinning
{
  /// <summary>
  /// Description of a grid: cell size, thin and thick line colours, and the horizontal and vertical
  /// frequencies at which thick lines occur. Frequencies are limited to the -1 to 100 range.
  /// </summary>
  public sealed class GridSkin : IStorable
  {
    #region Statics

    /// <summary>
    /// Both defaults share cell size and frequencies; the lit one uses a fainter thin line (alpha
    /// 0.1 against 0.2).
    /// </summary>
    public static readonly GridSkin DefaultRegularLit = new GridSkin(new SizeF(100, 50), -1, -1,
      thin: Colors.Black.WithA(0.1f),
      thick: Colors.Black.WithA(0.2f));

    public static readonly GridSkin DefaultRegularDim = new GridSkin(new SizeF(100, 50), -1, -1,
      thin: Colors.Black.WithA(0.2f),
      thick: Colors.Black.WithA(0.2f));
    #endregion

    public GridSkin
    (
      SizeF cell,
      int fHorizontal,
      int fVertical,
      Color thin,
      Color thick
    )
    {
      // Blending two valid skins with a factor inside zero to one keeps both sides positive. A
      // factor outside that range can push one side to zero or below and throw here, e.g. widths
      // 100 and 50 at factor 3 give -50.
      if (cell.Width <= 0.0f || cell.Height <= 0.0f)
        throw new ArgumentException("Cell size must be strictly positive.");

      Cell = cell;
      ThinColour = thin;
      ThickColour = thick;
      HorizontalFrequency = fHorizontal.Clip(-1, 100);
      VerticalFrequency = fVertical.Clip(-1, 100);
    }

    #region Properties

    public SizeF Cell { get; }
    public int HorizontalFrequency { get; }
    public int VerticalFrequency { get; }
    public Color ThinColour { get; }
    public Color ThickColour { get; }
    #endregion

    #region Methods

    /// <summary>
    /// Factor 1 returns this. Otherwise only the alphas change, e.g. a thin alpha of 0.2 at factor
    /// 0.5 becomes 0.1.
    /// </summary>
    public GridSkin Fade(float factor) => factor.Equals(1.0f) ? this : new GridSkin(Cell, HorizontalFrequency, VerticalFrequency,
      thin: ThinColour.WithA(ThinColour.A * factor),
      thick: ThickColour.WithA(ThickColour.A * factor));

    public GridSkin Interpolate(GridSkin other, float factor)
    {
      if (factor.Equals(0.0f))
        return this;

      if (factor.Equals(1.0f))
        return other;

      float inv = 1.0f - factor;
      float cw = inv * Cell.Width + factor * other.Cell.Width;
      float ch = inv * Cell.Height + factor * other.Cell.Height;
      // Frequencies are blended and then rounded with Math.Round's default to-even rule: -1 and 10
      // at factor 0.5 give 4.5, which becomes 4.
      int fh = (int) System.Math.Round(inv * HorizontalFrequency + factor * other.HorizontalFrequency);
      int fv = (int) System.Math.Round(inv * VerticalFrequency + factor * other.VerticalFrequency);
      Color thin = ThinColour.MoveTo(other.ThinColour, factor);
      Color thick = ThickColour.MoveTo(other.ThickColour, factor);
      return new GridSkin(new SizeF(cw, ch), fh, fv, thin, thick);
    }
    #endregion

    #region IO

    private const string IoCellKey = "cell";
    private const string IoThinKey = "thin";
    private const string IoThickKey = "thick";
    private const string IoVerticalKey = "vertical";
    private const string IoHorizontalKey = "horizontal";

    public void Store(IWriter writer)
    {
      writer.EtoSizeF(IoCellKey, Cell);
      writer.EtoColor(IoThinKey, ThinColour);
      writer.EtoColor(IoThickKey, ThickColour);
      writer.Integer32(IoVerticalKey, VerticalFrequency);
      writer.Integer32(IoHorizontalKey, HorizontalFrequency);
    }

    public GridSkin(IReader reader) : this(
      cell: reader.EtoSizeF(IoCellKey),
      fHorizontal: reader.Integer32(IoHorizontalKey),
      fVertical: reader.Integer32(IoVerticalKey),
      thin: reader.EtoColor(IoThinKey),
      thick: reader.EtoColor(IoThickKey))
    {
    }
    #endregion
  }
}
