/*
 * Collects labels so that a new one is accepted only when it is far enough from those already
 * placed, records a fade for each from that distance, and later draws them, nudging labels that
 * have freedom back inside the frame. Inject is the only way in; the query methods and Draw read
 * the two parallel lists it fills. Spacing is checked by a linear scan over every stored box.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.UI.Grid
{
    /// <summary>
    /// Custom spatial hashing data structure to manage label placement.
    /// </summary>
    public class LabelCoverage
    {
        /// <summary>
        /// Parallel lists: _fade[i] is the opacity factor for _labels[i]; only Inject adds, and it
        /// adds to both.
        /// </summary>
        private readonly List<Label> _labels = new List<Label>(100);
        private readonly List<float> _fade = new List<float>(100);

        public LabelCoverage()
        {
            // Labels closer than FadeEnd to an existing box are rejected; between FadeEnd and
            // FadeStart they fade linearly; at FadeStart or beyond they are fully opaque.
            FadeStart = 30f;
            FadeEnd = 10f;
        }

        public int Count => _labels.Count;

        public float FadeStart { get; set; }
        public float FadeEnd { get; set; }

        public IEnumerable<RectangleF> Boxes
        {
            get
            {
                foreach (var entry in _labels)
                {
                    yield return entry.Box;
                }
            }
        }

        public RectangleF[] ToBoxArray()
        {
            var rs = new RectangleF[_labels.Count];

            for (int i = 0; i < _labels.Count; i++)
            {
                rs[i] = _labels[i].Box;
            }

            return rs;
        }

        public int CoincidentLabel(PointF point)
        {
            for (int i = 0; i < _labels.Count; i++)
            {
                if (_labels[i].Box.Contains(point, 0f))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns -1 with distance float.MaxValue when empty, and stops early at the first box
        /// that contains or touches the point.
        /// </summary>
        public int NearestLabel(PointF point, out float distance)
        {
            distance = float.MaxValue;
            var index = -1;

            for (int i = 0; i < _labels.Count; i++)
            {
                var d = _labels[i].Box.DistanceTo(point);
                if (d < distance)
                {
                    distance = (float)d;
                    index = i;
                    if (distance <= 0) { return index; }
                }
            }

            return index;
        }

        /// <summary>
        /// Smallest distance to any stored box; float.MaxValue when empty, or 0 as soon as any box
        /// is within 0.1.
        /// </summary>
        public float LocalSpacing(PointF point)
        {
            var distance = float.MaxValue;

            for (int i = 0; i < _labels.Count; i++)
            {
                distance = Math.Min(distance, (float)_labels[i].Box.DistanceTo(point));
                if (distance <= 0.1) { return 0f; }
            }

            return distance;
        }

        public float LocalSpacing(RectangleF box)
        {
            var distance = float.MaxValue;

            for (int i = 0; i < _labels.Count; i++)
            {
                distance = Math.Min(distance, (float)_labels[i].Box.DistanceTo(box));
                if (distance <= 0.1) { return 0f; }
            }

            return distance;
        }

        public bool Inject(Label label)
        {
            // With the defaults, spacing 20 gives (20-10)/(30-10) = 0.5; spacing 10 or less is
            // rejected and 30 or more gives full opacity.
            var spacing = LocalSpacing(label.Box);
            if (spacing <= FadeEnd) return false;

            var fade = 1f;
            if (spacing < FadeStart)
            {
                fade = (spacing - FadeEnd) / (FadeStart - FadeEnd);
                fade = fade.Clip(0f, 1f);
                if (fade < 0.01f) return false;
            }

            _labels.Add(label);
            _fade.Add(fade);
            return true;
        }

        public void Draw(Eto.Drawing.Context context, RectangleF frame)
        {
            var padded = frame.AdjustSides(-2f);

            for (int i = 0; i < _labels.Count; i++)
            {
                var label = _labels[i];

                // Multiplies the label's own alpha by its stored fade; results below 0.1 are
                // skipped.
                var colour = label.Colour
                    .WithA(label.Colour.A * _fade[i]);

                if (colour.A < 0.1f) { continue; }

                // For labels free along X, a box past the left edge of padded is shifted right by
                // the overshoot, otherwise one past the right edge is shifted left; only the text
                // point moves, and Y works the same way.
                var dx = 0f;
                if (label.Freedom.HasFlag(LabelFreedom.X))
                {
                    if (label.Box.Left < padded.Left)
                        dx = padded.Left - label.Box.Left;
                    else if (label.Box.Right > padded.Right)
                        dx = padded.Right - label.Box.Right;
                }

                var dy = 0f;
                if (label.Freedom.HasFlag(LabelFreedom.Y))
                {
                    if (label.Box.Top < padded.Top)
                        dy = padded.Top - label.Box.Top;
                    else if (label.Box.Bottom > padded.Bottom)
                        dy = padded.Bottom - label.Box.Bottom;
                }

                var point = label.Point.Move(dx, dy);

                context.Graphics.DrawText(label.Font, colour, point, label.Text);
            }
        }
    }
}
