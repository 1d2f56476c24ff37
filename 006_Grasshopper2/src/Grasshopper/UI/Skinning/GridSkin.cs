/*
 * Describes a background grid with cell size, two line frequencies, and thin and thick line
 * colours, and supports fading, blending and storage. Four presets cover lit and dim documents and
 * clusters. The constructor checks the cell and clips both frequencies to -1..100, and every other
 * way of creating one, reading included, goes through it.
 */
using System;

using Eto.Drawing;

using Grasshopper.Extensions;

using GrasshopperIO;

namespace Grasshopper.UI.Skinning
{
  public sealed class GridSkin : IStorable
  {
    private const string IoCellKey = "cell";
    private const string IoThinKey = "thin";
    private const string IoThickKey = "thick";
    private const string IoVerticalKey = "vertical";
    private const string IoHorizontalKey = "horizontal";

    public GridSkin(SizeF cell, int fHorizontal, int fVertical, Color thin, Color thick)
    {
      // A zero or negative width or height throws, including when the values come from storage.
      if (cell.Width <= 0.0f || cell.Height <= 0.0f)
        throw new ArgumentException("Cell size must be strictly positive.");

      Cell = cell;
      ThinColour = thin;
      ThickColour = thick;
      HorizontalFrequency = fHorizontal.Clip(-1, 100);
      VerticalFrequency = fVertical.Clip(-1, 100);
    }

    public SizeF Cell { get; }

    public int HorizontalFrequency { get; }

    public int VerticalFrequency { get; }

    public Color ThinColour { get; }

    public Color ThickColour { get; }

    public GridSkin Fade(float factor)
    {
      // Only alpha is scaled; cell and frequencies carry over. Factor 0.5 on a thin colour with A
      // 0.2 gives 0.1.
      if (factor.Equals(1.0f))
        return this;

      return new GridSkin(
        Cell,
        HorizontalFrequency,
        VerticalFrequency,
        thin: ThinColour.WithA(ThinColour.A * factor),
        thick: ThickColour.WithA(ThickColour.A * factor));
    }

    public GridSkin Interpolate(GridSkin other, float factor)
    {
      if (factor.Equals(0.0f)) return this;
      if (factor.Equals(1.0f)) return other;

      var fb = 1.0f - factor;

      // The cell blends linearly; width 100 to 30 at factor 0.5 gives 65.
      var w = fb * Cell.Width + factor * other.Cell.Width;
      var h = fb * Cell.Height + factor * other.Cell.Height;
      // Frequencies are blended, then rounded to whole numbers; -1 to 5 at factor 0.5 gives -0.5 +
      // 2.5 = 2.
      var fh = (int)Math.Round(fb * HorizontalFrequency + factor * other.HorizontalFrequency);
      var fv = (int)Math.Round(fb * VerticalFrequency + factor * other.VerticalFrequency);
      var th = ThinColour.MoveTo(other.ThinColour, factor);
      var tk = ThickColour.MoveTo(other.ThickColour, factor);

      return new GridSkin(new SizeF(w, h), fh, fv, th, tk);
    }

    public void Store(IWriter writer)
    {
      writer.EtoSizeF(IoCellKey, Cell);
      writer.EtoColor(IoThinKey, ThinColour);
      writer.EtoColor(IoThickKey, ThickColour);
      writer.Integer32(IoVerticalKey, VerticalFrequency);
      writer.Integer32(IoHorizontalKey, HorizontalFrequency);
    }

    public GridSkin(IReader reader)
      : this(
        cell: reader.EtoSizeF(IoCellKey),
        fHorizontal: reader.Integer32(IoHorizontalKey),
        fVertical: reader.Integer32(IoVerticalKey),
        thin: reader.EtoColor(IoThinKey),
        thick: reader.EtoColor(IoThickKey))
    {
    }

    /// <summary>
    /// Both document presets share 100 by 50 cells and -1 frequencies and differ only in base
    /// colour. Each preset's thick colour is more opaque than its thin one.
    /// </summary>
    public static readonly GridSkin DefaultDocumentLit = new GridSkin(
      new SizeF(100, 50),
      -1,
      -1,
      OpenColor.Flat9.WithA(0.1f),
      OpenColor.Flat9.WithA(0.3f));

    public static readonly GridSkin DefaultDocumentDim = new GridSkin(
      new SizeF(100, 50),
      -1,
      -1,
      OpenColor.Flat0.WithA(0.1f),
      OpenColor.Flat0.WithA(0.3f));

    /// <summary>
    /// Cluster presets use square 30 cells, frequency 5 and blue-based colours.
    /// </summary>
    public static readonly GridSkin DefaultClusterLit = new GridSkin(
      new SizeF(30, 30),
      5,
      5,
      OpenColor.Blue9.WithA(0.2f),
      OpenColor.Blue9.WithA(0.4f));

    public static readonly GridSkin DefaultClusterDim = new GridSkin(
      new SizeF(30, 30),
      5,
      5,
      OpenColor.Blue0.WithA(0.2f),
      OpenColor.Blue0.WithA(0.4f));
  }
}
