/*
 * Supplies Grasshopper's type services for Gradient values: text, parsing through
 * StandardGradients, equality and sorting on the printed form, a preview strip, and
 * one-dimensional geometry. The gradient's domain is treated as an interval on the world X axis.
 * BoundingBox lays that interval along X. Transform moves its two ends as points, then remaps the
 * gradient to their new X values. The nested Proxy captures the display domain once and draws the
 * gradient under a tick ruler whose marks contrast with the colour beneath them.
 */
using System;
using Eto.Drawing;
using Grasshopper.Data;
using Grasshopper.Display;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Colour;
using Grasshopper.UI.Numberline;
using GrasshopperIO;
using Prose;
using Rhino.Geometry;

namespace Grasshopper.Types.Assistants
{
    public sealed class GradientAssistant : TypeAssistant<Gradient>
    {
        #region constructors

        public GradientAssistant() : base("Gradient") { }

        #endregion

        #region core

        public override Gradient Copy(Gradient instance)
        {
            return instance;
        }

        #endregion

        #region description

        public override string DescribePrimary(Pear<Gradient> pear)
        {
            return pear.Item.ToString();
        }

        public override string DescribeSecondary(Pear<Gradient> pear)
        {
            // Gradients have no secondary description.
            return null;
        }

        #endregion

        #region text

        public override string Format(Gradient instance)
        {
            return instance.ToString();
        }

        public override bool Parse(string text, out Gradient instance, out ParseFailure failure)
        {
            // Only text that StandardGradients.TryParse accepts yields a gradient.
            if (StandardGradients.TryParse(text, out instance))
            {
                failure = null;
                return true;
            }

            failure = ParseFromScratchFailure;
            return false;
        }

        #endregion

        #region equality

        public override bool Same(Gradient a, Gradient b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;
            // Non-null gradients are equal when their ToString texts match ordinally.
            return string.Equals(a.ToString(), b.ToString(), StringComparison.Ordinal);
        }

        #endregion

        #region sorting

        public override int Sort(Gradient a, Gradient b)
        {
            if (ReferenceEquals(a, b)) return 0;
            // Null sorts before any gradient.
            if (a is null) return -1;
            if (b is null) return 1;
            return string.CompareOrdinal(a.ToString(), b.ToString());
        }

        #endregion

        #region formatting

        public override Text Text(Gradient instance)
        {
            return "gradient:" + instance.ToString()!;
        }

        #endregion

        #region preview

        public override IDisplayProxy Show(Pear<Gradient> pair)
        {
            // Empty pears fall back to the base display.
            if (pair.IsEmpty)
                return base.Show(pair);
            return new Proxy(pair.Item);
        }

        sealed class Proxy : IDisplayProxy
        {
            public Proxy(Gradient value)
            {
                // DisplayDomain is read once here, so later Draw calls reuse T0 and T1.
                Value = value;
                (T0, T1) = value.DisplayDomain;
            }

            private Gradient Value { get; }

            private double T0 { get; }

            private double T1 { get; }

            public Height Height => Height.Lean;

            void IDisplayProxy.Draw(Context context, Font font, Color background, DisplayFrame frame)
            {
                if (Value is null)
                {
                    context.Graphics.DrawCenteredText(frame.Inner.Center, font, background.Contrast(0.8F), "invalid gradient");
                }

                else
                {
                    // The gradient fills the whole outer frame, from T0 to T1.
                    Value.Draw(context.Graphics, frame.Outer, T0, T1);

                    Properties properties = Properties.Default;
                    properties = properties.WithTickShape(TickShape.Above);
                    properties = properties.WithLabelPlace(LabelPlace.Above);

                    // Ticks and labels sit above the strip and span the same T0..T1 range,
                    // converted to decimal for the layout.
                    TickLayout layout = TickLayout.Create(frame.Outer, (decimal)T0, (decimal)T1, properties);
                    // Both the tick colour and the label colour come from Override, evaluated at
                    // each tick value.
                    layout.Draw(context.Graphics, null, t => Override(t), t => Override(t));
                }
            }

            /// <summary>
            /// Contrasting with the gradient colour at t keeps each mark readable against the
            /// gradient beneath it.
            /// </summary>
            private Color Override(decimal t) => Value.ColourAt((double)t).Contrast(0.8F);
        }

        #endregion

        #region analysis

        public override BoundingBox BoundingBox(Gradient instance)
        {
            (double min, double max) = instance.Domain;
            // Math.Min and Math.Max reorder the ends, so a reversed domain still gives a valid
            // box: (5, 2) spans x from 2 to 5.
            return new BoundingBox(Math.Min(min, max), 0.0, 0.0, Math.Max(min, max), 0.0, 0.0);
        }

        public override object Transform(Gradient instance, Transform matrix)
        {
            (double min, double max) = instance.Domain;

            Point3d a = new Point3d(min, 0.0, 0.0);
            Point3d b = new Point3d(max, 0.0, 0.0);
            // Only the X of each transformed point is used. Translating domain (0, 1) by 3 along X
            // gives Remap(3, 4), and scaling by 2 gives (0, 2). Shifts in Y and Z change nothing.
            a.Transform(matrix);
            b.Transform(matrix);
            return instance.Remap(a.X, b.X);
        }

        #endregion
    }
}
