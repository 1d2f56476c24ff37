/*
 * Lets continuous probability distributions take part in the data system. Comparison, sorting and
 * text output all go through the distribution's string form. On screen, a distribution is drawn as
 * a wide PDF/CDF chart with its description beneath.
 */
using System;
using Eto.Drawing;
using Grasshopper.Data;
using Grasshopper.Display;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Random;
using Grasshopper.UI.Graphing;

namespace Grasshopper.Types.Assistants
{
    public sealed class ContinuousDistributionAssistant : TypeAssistant<ContinuousDistribution>
    {
        public ContinuousDistributionAssistant() : base("Continuous Distribution")
        {
        }

        public override ContinuousDistribution Copy(ContinuousDistribution instance)
        {
            return instance;
        }

        public override string DescribePrimary(Pear<ContinuousDistribution> pear)
        {
            return pear.Item.ToString();
        }

        /// <summary>
        /// Two distributions are the same exactly when their strings match ordinally, so equal
        /// parameters written differently would differ.
        /// </summary>
        public override bool Same(ContinuousDistribution a, ContinuousDistribution b)
        {
            return string.Equals(a.ToString(), b.ToString(), StringComparison.Ordinal);
        }

        public override int Sort(ContinuousDistribution a, ContinuousDistribution b)
        {
            return string.CompareOrdinal(a.ToString(), b.ToString());
        }

        public override Prose.Text Text(ContinuousDistribution instance)
        {
            return Prose.Text.Create("cd:", instance.ToString());
        }

        public override IDisplayProxy? Show(Pear<ContinuousDistribution> pair)
        {
            if (pair.IsEmpty)
                return base.Show(pair);

            return new Proxy(pair.Item);
        }

        private sealed class Proxy : IDisplayProxy
        {
            /// <summary>
            /// The chart painter is built once per proxy from the distribution, then reused for
            /// every redraw.
            /// </summary>
            private readonly FxBundle _painter;
            public Proxy(ContinuousDistribution value)
            {
                Value = value;
                _painter = FxBundle.CreateStandardPdfCdf(value);
            }

            private ContinuousDistribution Value { get; }

            public Height Height => Height.Wide;

            void IDisplayProxy.Draw(Context context, Font font, Color background, DisplayFrame frame)
            {
                // Reserves one height unit at the bottom of the frame for the description and
                // gives the rest to the chart. With an outer height of 90 and 3 units, for
                // example, the bottom 30 holds the text.
                float desiredHeight = frame.Outer.Height / Height.Units;
                frame.Outer.SplitVertical(frame.Outer.Bottom - desiredHeight, out var fxArea, out var nameArea);
                _painter.Draw(context.Graphics, fxArea.ToRectangle());
                context.Graphics.DrawCenteredText(nameArea.Center, font, background.Contrast(0.8f), Value.ToString());
                context.Graphics.DrawRectangle(background.Contrast(0.8f), frame.Outer);
            }

        }
    }
}
