/*
 * Supplies the type behaviour for discrete distributions: equality and ordering over the type and
 * the A, B and K parameters, text formatting and parsing through DistributionNotation, and a
 * graphical value display. Show hands a non-null item to the nested Proxy. The Proxy computes the
 * preview arrays once in its constructor and redraws them as vertical bars on every Draw call,
 * with each bar overlaying the scaled PDF value and the CDF value at one index.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Data;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Random;
using Eto.Drawing;

namespace Grasshopper2.Types.Assistants
{
  #region DiscreteDistribution
  public sealed class DiscreteDistributionAssistant : Assistant.TypeAssistant<DiscreteDistribution>
  {
    public override UI.Icon.IIcon Icon { get; } = UI.Icon.StandardIcons.Parameters.DDistribution;

    public DiscreteDistributionAssistant() : base("D-distribution") { }

    /// <summary>
    /// The same instance is returned rather than a duplicate, so a copy shares the object with its
    /// original.
    /// </summary>
    public override DiscreteDistribution Copy(DiscreteDistribution instance) => instance;

    public override string DescribePrimary(Pear<DiscreteDistribution> pear) => pear.Item.ToString();

    /// <summary>
    /// Two distributions count as the same only when the type and all three parameters match
    /// exactly with ==.
    /// </summary>
    public override bool Same(DiscreteDistribution a, DiscreteDistribution b) => a.Type == b.Type
                                                                              && a.A == b.A
                                                                              && a.B == b.B
                                                                              && a.K == b.K;

    /// <summary>
    /// Orders lexicographically by type, then A, B and K, with each key consulted only on a tie so
    /// far; two items of equal type and A are ranked by B.
    /// </summary>
    public override int Sort(DiscreteDistribution a, DiscreteDistribution b)
    {
      int c = a.Type.CompareTo(b.Type);

      if (c == 0)
        c = a.A.CompareTo(b.A);

      if (c == 0)
        c = a.B.CompareTo(b.B);

      if (c == 0)
        c = a.K.CompareTo(b.K);

      return c;
    }

    public override string Format(DiscreteDistribution instance) => DistributionNotation.Format(DistributionNotation.Discrete, instance.Type, instance, DistributionNotation.Precise);

    /// <summary>
    /// Hands DistributionNotation both the discrete and the continuous notation, the word
    /// "discrete" and UniformDiscreet as the type argument; constructor and text pass through while
    /// existing is not used.
    /// </summary>
    public override Result<DiscreteDistribution> Parse(string constructor, string text, Pear<DiscreteDistribution> existing) 
      => DistributionNotation.Parse<DiscreteDistribution, ContinuousDistribution>(
       DistributionNotation.Discrete,
       DistributionNotation.Continuous,
        "discrete",
        DistributionType.UniformDiscreet,
        constructor,
        text);

    public override IEnumerable<string> Constructors => DistributionNotation.Constructors(DistributionNotation.Discrete, new[] { "Uniform", "Binomial" });

    public override Prose.Text Text(DiscreteDistribution instance) => Prose.Text.Create("dd:", instance.ToString());

    /// <summary>
    /// A null pear falls back to the base display; otherwise a Proxy is built whose preview data is
    /// computed once, not on each redraw.
    /// </summary>
    public override Assistant.IValueDisplay Show(Pear<DiscreteDistribution> pear)
    {
      if (pear is null)
        return base.Show(pear);
      else
        return new Proxy(pear.Item);
    }

    private sealed class Proxy : Assistant.IValueDisplay
    {
      private readonly int[] _idx;
      private readonly double[] _pdf;
      private readonly double[] _cdf;
      private readonly double _pdfMax;
      private readonly int _maximum;
      private readonly Color _colourPdf;
      private readonly Color _colourCdf;

      /// <summary>
      /// Keeps the highest PDF value for scaling the bars, clamps the maximum into 0..200 for bar
      /// spacing, and rotates the type colour's hue by 120 for the second colour.
      /// </summary>
      public Proxy(DiscreteDistribution value)
      {
        this.Value = value;

        value.GetPreview(out _idx, out _pdf, out _cdf);
        _pdfMax = _pdf.Highest();

        _maximum = value.Maximum.Clip(0, 200);
        _colourPdf = HarvestColour(value);
        _colourCdf = _colourPdf.SetHue(_colourPdf.GetHue() + 120);
      }

      private DiscreteDistribution Value { get; }

      #region assistant display

      public Assistant.DisplayHeight Height => Assistant.DisplayHeight.Medium;
      void Assistant.IValueDisplay.Draw(Context context, Font font, Color background, Assistant.ValueDisplayFrame frame)
      {
        // The graph loses 16 units, and the label strip of that height starts at the graph's
        // bottom edge, so the text sits under the bars.
        var area = frame.Outer.AdjustSides(0f, 0f, 0f, -16f);
        var subframe = new RectangleF(area.Left, area.Bottom, area.Width, 16f);

        DrawGraph(context, area);
        context.Graphics.DrawCenteredText(subframe.Center, font, background.Contrast(0.8f), Value.ToString());

        context.Graphics.DrawRectangle(background.Contrast(0.8f), frame.Outer);
      }

      private void DrawGraph(Context context, RectangleF frame)
      {
        var background = new Color(0.95f, 0.95f, 0.95f, 1f);
        context.Graphics.FillRectangle(background, frame);

        var dx = (frame.Width / _maximum).Clip(4f, 10f); // Horizontal distance between values.
        var lw = dx - 2f; // Line width.
        var mixed = _colourPdf.Multiply(_colourCdf);

        var penCdf = new Pen(_colourPdf, lw) { LineCap = PenLineCap.Round };
        var penPdf = new Pen(_colourCdf, lw) { LineCap = PenLineCap.Round };
        var penMixed = new Pen(mixed, lw) { LineCap = PenLineCap.Round };

        for (int i = 0; i < _idx.Length; i++)
        {
          var x = frame.Left + dx + i * dx;
          var t = frame.Top + 10f;
          var b = frame.Bottom - 10f;
          // PDF heights are divided by the highest PDF value so the tallest reaches the top
          // margin, while CDF values are used as fractions directly; screen y grows downward, so
          // subtracting from b makes larger values taller.
          var pdf = b - (float)(_pdf[i] / _pdfMax) * (b - t);
          var cdf = b - (float)(_cdf[i]) * (b - t);

          // When both heights lie within one unit, a single mixed bar replaces two overlapping
          // ones.
          if (Math.Abs(cdf - pdf) < 1f)
          {
            context.Graphics.DrawLine(penMixed, x, b, x, pdf);
            continue;
          }

          // A larger y means a shorter bar, so the taller one is drawn first and the shorter one
          // is laid over it in the mixed colour.
          if (pdf > cdf)
          {
            context.Graphics.DrawLine(penPdf, x, b, x, cdf);
            context.Graphics.DrawLine(penMixed, x, b, x, pdf);
          }
          else
          {
            context.Graphics.DrawLine(penCdf, x, b, x, pdf);
            context.Graphics.DrawLine(penMixed, x, b, x, cdf);
          }
        }

        penCdf.Dispose();
        penPdf.Dispose();
        penMixed.Dispose();
      }

      private static Color HarvestColour(DiscreteDistribution value)
      {
        switch (value.Type)
        {
          case DistributionType.Bernoulli: return StandardColours.JapaneseViolet;
          case DistributionType.Binomial: return StandardColours.LiseranPurple;
          case DistributionType.Geometric: return StandardColours.SkyMagenta;
          case DistributionType.HyperGeometric: return StandardColours.Heliotrope;
          case DistributionType.Zipf: return StandardColours.Lavender;
          case DistributionType.Poisson: return StandardColours.PigmentMagenta;
          case DistributionType.ConwayMaxwell: return StandardColours.Thistle;
        }

        // Discrete types not listed above, such as UniformDiscreet, get a neutral grey.
        return Color.FromArgb(105, 105, 105);
      }
      #endregion
    }

  }
  #endregion
}
