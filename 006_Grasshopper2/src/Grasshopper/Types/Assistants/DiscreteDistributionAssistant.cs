/*
 * Supplies Grasshopper's type services for DiscreteDistribution values: copying, text description,
 * equality and sorting, and a chart preview. Equality, ordering and description all rely on the
 * distribution's ToString output, so two distributions that print alike are treated as the same.
 * Show passes non-empty values to the nested Proxy. Proxy takes the preview arrays from the
 * distribution once, in its constructor, and reuses them on every Draw. Draw reserves a 16-pixel
 * strip at the bottom for the label and fills the rest with overlaid probability and cumulative
 * bars.
 */
using System;
using Eto.Drawing;
using Grasshopper.Data;
using Grasshopper.Display;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Random;
using GrasshopperIO;
using Prose;
using Rhino.Geometry;

namespace Grasshopper.Types.Assistants
{
    public sealed class DiscreteDistributionAssistant : TypeAssistant<DiscreteDistribution>
    {
        #region constructors

        public DiscreteDistributionAssistant() : base("Discrete Distribution")
        {
        }

        #endregion

        #region core

        public override DiscreteDistribution Copy(DiscreteDistribution instance)
        {
            // The instance itself is returned, so a copy shares the same object as its source.
            return instance;
        }

        #endregion

        #region description

        public override string DescribePrimary(Pear<DiscreteDistribution> pear)
        {
            return pear.Item.ToString()!;
        }

        #endregion

        #region equality

        public override bool Same(DiscreteDistribution a, DiscreteDistribution b)
        {
            // Ordinal comparison of the printed forms, so two distinct objects whose text matches
            // count as the same.
            return string.Equals(a.ToString(), b.ToString(), StringComparison.Ordinal);
        }

        #endregion

        #region sorting

        public override int Sort(DiscreteDistribution a, DiscreteDistribution b)
        {
            return string.CompareOrdinal(a.ToString(), b.ToString());
        }

        #endregion

        #region formatting

        public override Text Text(DiscreteDistribution instance)
        {
            // The text form is the printed distribution prefixed with dd:.
            return Prose.Text.Create("dd:", instance.ToString());
        }

        #endregion

        #region display

        public override IDisplayProxy Show(Pear<DiscreteDistribution> pear)
        {
            // Empty pears fall back to the base display, so Proxy always receives an item.
            if (pear.IsEmpty)
                return base.Show(pear);
            return new Proxy(pear.Item);
        }

        sealed class Proxy : IDisplayProxy
        {
            /// <summary>
            /// _idx, _pdf and _cdf are filled together by GetPreview. DrawGraph walks _idx.Length
            /// entries and reads the other two arrays at the same position, so they must be at
            /// least that long.
            /// </summary>
            private readonly int[]      _idx;
            private readonly double[]   _pdf;
            private readonly double[]   _cdf;
            /// <summary>
            /// The largest pdf value scales the pdf bars, so the tallest bar reaches the top of the
            /// plot area.
            /// </summary>
            private readonly double     _pdfMax;
            /// <summary>
            /// The distribution maximum, clipped to 0..200. Dividing the graph width by it gives
            /// the spacing between bars.
            /// </summary>
            private readonly int        _maximum;
            private readonly Color      _colourPdf;
            private readonly Color      _colourCdf;

            public Proxy(DiscreteDistribution value)
            {
                Value = value;

                value.GetPreview(out _idx, out _pdf, out _cdf);
                _pdfMax = _pdf.Highest();
                _maximum = value.Maximum.Clip(0, 200);
                _colourPdf = HarvestColour(value);
                // The cdf colour is the pdf colour with its hue turned by 120 degrees, so the two
                // sets of bars can be told apart.
                _colourCdf = _colourPdf.SetHue(_colourPdf.GetHue() + 120.0F);
            }

            private DiscreteDistribution Value { get; }

            private static Color HarvestColour(DiscreteDistribution value)
            {
                // Each listed distribution type maps to its own fixed colour, and any other type
                // falls back to dim grey.
                switch (value.Type)
                {
                    case DistributionType.Bernoulli:
                        return StandardColours.JapaneseViolet;
                    case DistributionType.Binomial:
                        return StandardColours.LiseranPurple;
                    case DistributionType.Geometric:
                        return StandardColours.SkyMagenta;
                    case DistributionType.HyperGeometric:
                        return StandardColours.Heliotrope;
                    case DistributionType.Zipf:
                        return StandardColours.Lavender;
                    case DistributionType.Poisson:
                        return StandardColours.PigmentMagenta;
                    case DistributionType.ConwayMaxwell:
                        return StandardColours.Thistle;
                    default:
                        return Colors.DimGray;
                }
            }

            public Height Height => Height.Medium;

            void IDisplayProxy.Draw(Context context, Font font, Color background, DisplayFrame frame)
            {
                // The bottom edge is pulled in by 16 pixels. The strip freed below frameInner
                // becomes the bounds for the centred label.
                var frameInner = frame.Outer.AdjustSides(0.0F, 0.0F, 0.0F, -16.0F);
                var bounds = new RectangleF(frameInner.Left, frameInner.Bottom, frameInner.Width, 16.0F);
                DrawGraph(context, frameInner);
                context.Graphics.DrawCenteredText(bounds.Center, font, background.Contrast(0.8F), Value.ToString()!);
                context.Graphics.DrawRectangle(background.Contrast(0.8F), frame.Outer);
            }

            void DrawGraph(Context context, RectangleF frame)
            {
                var backColour = new Color(0.95F, 0.95F, 0.95F, 1.0F);
                context.Graphics.FillRectangle(backColour, frame);

                // Bar spacing. A width of 300 with maximum 50 gives 6, and thick becomes 4. With
                // maximum 200 it gives 1.5, which is raised to 4 so each bar stays at least 2
                // pixels thick.
                var delta = (frame.Width / _maximum).Clip(4.0F, 10.0F);
                var thick = delta - 2.0F;

                // The overlap colour is the product of both colours and marks the height the two
                // bars share.
                var colourBoth = _colourPdf.Multiply(_colourCdf);
                var penPdf = new Pen(_colourPdf, thick){ LineCap = PenLineCap.Square };
                var penCdf = new Pen(_colourCdf, thick){ LineCap = PenLineCap.Square };
                var penBoth = new Pen(colourBoth, thick) { LineCap = PenLineCap.Square };

                for (var i = 0; i < _idx.Length; i++)
                {
                    // Bars start one spacing in from the left edge, and the x position follows the
                    // loop index i.
                    var x = frame.Left + delta + i * delta;
                    // The plot keeps a 10-pixel margin at top and bottom. Screen y grows downward,
                    // so a smaller y means a taller bar.
                    var low = frame.Top + 10;
                    var high = frame.Bottom - 10;

                    // Example: with top 0 and bottom 100, low is 10 and high is 90. A pdf at half
                    // the maximum gives p = 50, and a cdf of 0.25 gives c = 70.
                    var p = high - ((float)(_pdf[i] / _pdfMax) * (high - low));
                    var c = high - ((float)_cdf[i] * (high - low));

                    // When the two heights are within a pixel, they are drawn as one bar in the
                    // overlap colour.
                    if (Math.Abs(c - p) < 1.0F)
                    {
                        context.Graphics.DrawLine(penBoth, x, high, x, p);
                    }
                    else if (p > c)
                    {
                        // Here the pdf bar is shorter. The cdf bar is drawn at full height, then
                        // its part from the base up to p is overdrawn in the overlap colour.
                        context.Graphics.DrawLine(penCdf, x, high, x, c);
                        context.Graphics.DrawLine(penBoth, x, high, x, p);
                    }
                    else
                    {
                        // Here the pdf bar is taller, as in the example above. The pdf bar runs
                        // from 90 up to 50, then the part from 90 to 70 is overdrawn in the
                        // overlap colour.
                        context.Graphics.DrawLine(penPdf, x, high, x, p);
                        context.Graphics.DrawLine(penBoth, x, high, x, c);
                    }
                }

                penPdf.Dispose();
                penCdf.Dispose();
                penBoth.Dispose();
            }
        }

        #endregion
    }
}
