/*
 * Supports continuous probability distributions, a struct of a distribution type and four numeric
 * parameters A, B, C and K. Equality and ordering compare those five fields directly, while
 * formatting, parsing and the constructor list all go through the shared DistributionNotation
 * tables using the continuous notation. Show returns a wide proxy that draws the distribution's
 * PDF/CDF plot above a one-unit footer holding the distribution's text.
 */
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Random;
using System;
using System.Collections.Generic;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Types.Assistants
{
  /// <summary>
  /// Assistant for the <see cref="ContinuousDistribution"/> struct.
  /// </summary>
  public sealed class ContinuousDistributionAssistant : TypeAssistant<ContinuousDistribution>
  {
    /// <inheritdoc/>>
    public override IIcon Icon { get; } = StandardIcons.Parameters.CDistribution;

    /// <inheritdoc/>>
    public ContinuousDistributionAssistant()
      : base("C-distribution")
    {
    }

    /// <inheritdoc/>>
    public override ContinuousDistribution Copy(ContinuousDistribution instance)
    {
      return instance; // Because it's a struct.
    }

    /// <inheritdoc/>>
    public override string DescribePrimary(Pear<ContinuousDistribution> pear)
    {
      return pear.Item.ToString();
    }

    /// <inheritdoc/>>
    public override bool Same(ContinuousDistribution a, ContinuousDistribution b)
    {
      // Parameters are compared with exact floating-point equality, with no tolerance.
      return
       a.Type == b.Type &&
       a.A == b.A && a.B == b.B &&
       a.C == b.C && a.K == b.K;
    }

    /// <inheritdoc/>>
    public override int Sort(ContinuousDistribution a, ContinuousDistribution b)
    {
      // The order is lexicographic: first by distribution type, then A, B, C and K, each consulted
      // only when all earlier fields tie.
      int res = a.Type.CompareTo(b.Type);
      if (res == 0)
      {
        res = a.A.CompareTo(b.A);
      }

      if (res == 0)
      {
        res = a.B.CompareTo(b.B);
      }

      if (res == 0)
      {
        res = a.C.CompareTo(b.C);
      }

      if (res == 0)
      {
        res = a.K.CompareTo(b.K);
      }

      return res;
    }

    /// <inheritdoc/>>
    public override string Format(ContinuousDistribution instance)
    {
      return DistributionNotation.Format(DistributionNotation.Continuous, instance.Type, instance, DistributionNotation.Precise);
    }

    /// <inheritdoc/>>
    public override Parsing.Result<ContinuousDistribution> Parse(string constructor,
      string text, Pear<ContinuousDistribution> existing)
    {
      // The discrete notation table and "continuous" are passed along with the continuous table;
      // text without an explicit kind defaults to the Uniform type.
      return DistributionNotation.Parse<ContinuousDistribution, DiscreteDistribution>(
        DistributionNotation.Continuous,
        DistributionNotation.Discrete,
        "continuous",
        DistributionType.Uniform,
        constructor,
        text);
    }

    /// <inheritdoc/>
    public override IEnumerable<string> Constructors => DistributionNotation.Constructors(DistributionNotation.Continuous);

    /// <inheritdoc/>>
    public override Prose.Text Text(ContinuousDistribution instance)
    {
      return Prose.Text.Create("cd:", instance.ToString());
    }

    /// <inheritdoc/>
    public override IValueDisplay Show(Pear<ContinuousDistribution> pair)
    {
      if (pair is null)
      {
        return base.Show(pair);
      }

      return new Proxy(pair.Item);
    }

    private sealed class Proxy : IValueDisplay
    {
      /// <summary>
      /// Built once per proxy from the distribution, so redraws reuse the same plot functions.
      /// </summary>
      private readonly FxBundle _painter;

      public Proxy(ContinuousDistribution value)
      {
        Value = value;
        _painter = FxBundle.CreateStandardPdfCdf(value);
      }

      private ContinuousDistribution Value { get; }

      /// <inheritdoc/>
      public DisplayHeight Height => DisplayHeight.Wide;

      /// <inheritdoc/>
      void IValueDisplay.Draw(Context context, global::Eto.Drawing.Font font, global::Eto.Drawing.Color background, ValueDisplayFrame frame)
      {
        // The footer takes one display unit of the frame height: with a frame 90 pixels tall and 3
        // units, the bottom 30 pixels hold the text and the plot fills the rest.
        float nominalFooterHeight = frame.Outer.Height / this.Height.Units;
        float footerTop = frame.Outer.Bottom - nominalFooterHeight;
        frame.Outer.SplitVertical(footerTop, out var plotBounds, out var footerBounds);

        _painter.Draw(context.Graphics, plotBounds.ToRectangle());

        context.Graphics.DrawCenteredText(
          footerBounds.Center,
          font,
          background.Contrast(0.8f),
          this.Value.ToString());

        // The border is drawn last so it sits on top of both the plot and the footer.
        context.Graphics.DrawRectangle(
          background.Contrast(0.8f),
          frame.Outer);
      }
    }
  }
}
