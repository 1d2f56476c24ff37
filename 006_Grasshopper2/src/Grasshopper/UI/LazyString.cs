/*
 * Represents text that may be slow to produce. A LazyString either holds its final text, or a
 * placeholder plus a function that computes the text on a background task. Display returns the
 * final text when available and otherwise starts the computation and returns the placeholder with
 * its dots animated by the clock. LazyStrings pairs a primary and an optional secondary
 * LazyString, measures them and draws them side by side within a rectangle. It caches trimmed text
 * once both are final, and otherwise draws directly and invalidates the context.
 */
using System;
using System.Diagnostics.Contracts;
using System.Threading.Tasks;
using Eto.Drawing;
using Grasshopper.Extensions;

namespace Grasshopper.UI
{
    public sealed class LazyString
    {
        /// <summary>
        /// Shared empty instance; the implicit conversion from string returns it for null or empty
        /// text.
        /// </summary>
        public static LazyString Empty { get; } = new LazyString(string.Empty);

        private readonly Func<string> _method;

        /// <summary>
        /// Already-final text; null is stored as empty, so Final is non-null and the compute
        /// function is never needed.
        /// </summary>
        public LazyString(string final)
        {
            Final = final ?? string.Empty;
        }
        /// <summary>
        /// Final starts null, marking the text as not yet computed.
        /// </summary>
        public LazyString(string placeholder, Func<string> computeFinal)
        {
            Final = null;
            Placeholder = placeholder ?? string.Empty;
            _method = computeFinal ?? throw new ArgumentNullException(nameof(computeFinal));
        }

        public static implicit operator LazyString(string text)
        {
            if (string.IsNullOrEmpty(text))
                return Empty;
            return new LazyString(text);
        }

        /// <summary>
        /// True once Final is set, either by the final-text constructor or when the background task
        /// completes.
        /// </summary>
        public bool Computed => Final != null;
        public string Placeholder { get; }
        /// <summary>
        /// Cycles the ellipsis by the millisecond of the current second. Above 666 the placeholder
        /// is returned as is, above 333 each "..." becomes "..", and otherwise each becomes ".".
        /// </summary>
        private string PlaceholderProgress
        {
            get
            {
                string placeholder = Placeholder ?? string.Empty;
                int millisecond = DateTime.UtcNow.Millisecond;
                if (millisecond > 666)
                    return placeholder;
                else if (millisecond > 333)
                    return placeholder.Replace("...", "..");
                return placeholder.Replace("...", ".");
            }
        }
        public string Final { get; private set; }
        internal Task<string> ComputeTask { get; private set; }

        /// <summary>
        /// Never blocks. The first call without a final value launches the task, and every call
        /// until it completes returns the animated placeholder with final set to false.
        /// </summary>
        public string Display(out bool final)
        {
            if (Final != null)
            {
                final = true;
                return Final;
            }

            // A stored task is reused; a new one starts only while none is stored.
            if (ComputeTask == null)
            {
                ComputeTask = Task.Run(() =>
                {
                    string result = null;
                    try
                    {
                        // A null result becomes empty and any exception becomes "<error>", so
                        // Final ends up non-null either way.
                        result = _method() ?? string.Empty;
                    }
                    catch
                    {
                        result = "<error>";
                    }
                    Final = result ?? string.Empty;
                    return result;
                });
            }

            final = false;
            return PlaceholderProgress;
        }
    }

    /// <summary>
    /// Pairs a primary label with an optional secondary label that share one line.
    /// </summary>
    public sealed class LazyStrings
    {
        /// <summary>
        /// Trimmed-text caches for the two strings, created together on the first draw where both
        /// are final and reused on every later draw.
        /// </summary>
        Eto.Drawing.CachedTrimmedText _cache1;
        Eto.Drawing.CachedTrimmedText _cache2;

        public LazyStrings(LazyString primary, LazyString secondary = null)
        {
            Primary = primary ?? LazyString.Empty;
            Secondary = secondary;
        }

        public LazyString Primary { get; }
        public LazyString Secondary { get; }

        /// <summary>
        /// Adds each measured width, truncated to int, plus 1, and 5 more between them when a
        /// secondary exists. Pending strings are measured as their current placeholder, and calling
        /// Display here also starts their computation.
        /// </summary>
        public int Width(Font font)
        {
            int width = 0;
            // ReSharper disable once RedundantAssignment
            width += (int)font.MeasureString(Primary.Display(out _)).Width + 1;
            if (Secondary != null)
            {
                width += 5;
                // ReSharper disable once RedundantAssignment
                width += (int)font.MeasureString(Secondary.Display(out _)).Width + 1;
            }
            return width;
        }

        public void Draw(Context context, Font font, RectangleF bounds, Brush primary, Brush secondary)
        {
            Draw(context, font, bounds, primary, secondary, out _, out _);
        }
        public void Draw(Context context, Font font, RectangleF bounds, 
            Brush primary, Brush secondary, 
            out RectangleF primaryBounds, out RectangleF secondaryBounds
            )
        {
            // A missing label counts as empty and final, so a lone primary can still take the
            // cached path.
            string t1 = string.Empty;
            string t2 = string.Empty;
            bool f1 = true;
            bool f2 = true;
            if (Primary != null)
                t1 = Primary.Display(out f1) ?? string.Empty;
            if (Secondary != null)
                t2 = Secondary.Display(out f2) ?? string.Empty;

            // Both texts final: the caches are built and measured once, and both labels are drawn
            // from them.
            if (f1 & f2)
            {
                if (_cache1 == null)
                {
                    _cache1 = new CachedTrimmedText(t1);
                    _cache1.CreateOriginalMetrics(font);
                    _cache2 = new CachedTrimmedText(t2);
                    _cache2.CreateOriginalMetrics(font);
                }

                ResolveBounds(bounds, _cache1.OriginalSize.Width, _cache2.OriginalSize.Width,
                    out primaryBounds, out secondaryBounds);

                _cache1.Draw(context.Graphics, primary, font, primaryBounds, -1);
                _cache2.Draw(context.Graphics, secondary, font, secondaryBounds, +1);

                return;
            }

            // At least one text is still a placeholder, so both are measured now and drawn
            // directly: no wrapping, ellipsis trimming, the primary left-aligned and the secondary
            // right-aligned.
            SizeF w1 = context.Graphics.MeasureString(font, t1);
            SizeF w2 = context.Graphics.MeasureString(font, t2);

            ResolveBounds(bounds, w1.Width, w2.Width, out primaryBounds, out secondaryBounds);

            var wrap = FormattedTextWrapMode.None;
            var trimming = FormattedTextTrimming.CharacterEllipsis; 
            var alignPrimary = FormattedTextAlignment.Left;
            var alignSecondary = FormattedTextAlignment.Right;

            context.Graphics.DrawText(font, primary, primaryBounds.AdjustSides(0f, 0f, 0f, 10f), t1,
                wrap, alignPrimary, trimming);

            context.Graphics.DrawText(font, secondary, secondaryBounds.AdjustSides(0f, 0f, 0f, 10f), t2,
                wrap, alignSecondary, trimming);

            // Invalidates the context after drawing placeholder text.
            context.Invalidate();
        }
        /// <summary>
        /// Divides bounds between the two labels. An empty label gets a zero-width rectangle at its
        /// own edge, and the other label takes all of bounds.
        /// </summary>
        private void ResolveBounds(RectangleF bounds, float width1, float width2, out RectangleF primary, out RectangleF secondary)
        {
            if (width1 == 0)
            {
                if (width2 == 0)
                {
                    primary = bounds;
                    secondary = new RectangleF(bounds.Right, bounds.Y, 0, bounds.Height);
                    return;
                }

                primary = new RectangleF(bounds.X, bounds.Y, 0, bounds.Height);
                secondary = bounds; // Gets the whole cake!
                return;
            }

            if (width2 == 0)
            {
                primary = bounds;
                secondary = new RectangleF(bounds.Right, bounds.Y, 0, bounds.Height);
                return;
            }

            // horizontal 'padding' between primary and secondary
            width1 += 3f;
            width2 += 3f;

            // If the padded widths fit, each label keeps its width, pinned to opposite edges:
            // widths 40 and 30 in a width of 100 pad to 43 and 33, giving a primary at 0 to 43 and
            // a secondary at 67 to 100.
            bool fitsTogether = (width1 + width2) < bounds.Width;
            if (fitsTogether)
            {
                primary = new RectangleF(bounds.Left, bounds.Y, width1, bounds.Height);
                secondary = new RectangleF(bounds.Right - width2, bounds.Y, width2, bounds.Height);
                return;
            }

            // Otherwise the split is 66% of the width, clipped between bounds.Width - width2 and
            // width1. In a width of 100 with padded widths 80 and 50 it stays at 66; with 40 and
            // 70 it moves to 40.
            float margin = 0.66f * bounds.Width;
            // Lots of margin space to starve the secondary label,
            // but do not let it take too much from the primary label.
            margin = margin.Clip(bounds.Width - width2, width1);

            bounds.SplitHorizontal(bounds.Left + margin, out primary, out secondary);
        }
    }
}
