/*
 * Builds a row of small, randomly jittered and tilted plus signs along a line once at
 * construction, then reveals and erases them stroke by stroke. Two float animations run from 0 to
 * 1: _draw starts immediately and reveals strokes in order, while _wipe starts finished at 0 and
 * is advanced by Erase to remove strokes from the front. Draw renders only the strokes between the
 * wipe and draw fractions, cutting partial strokes at the moving end. Sparkling stays true until
 * the wipe value reaches 1.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;

namespace Grasshopper2.UI.Sparkles
{
    internal sealed class PlussesSparkle : ISparkle
    {
        private readonly LineF[] _lines;
        private Animated<float> _draw;
        private Animated<float> _wipe;

        public PlussesSparkle(LineF line)
        {
            _lines = PlusLines(line);
            _draw = Animators.Unfinished(0f, 1f, Duration.Fast, Motion.Linear);
            _wipe = Animators.Finished(0f, Duration.Fast, Motion.Linear);
        }

        private static LineF[] PlusLines(LineF line)
        {
            // Rotates around a given centre point by a given angle (measured from the positive X-axis, in degrees).
            PointF R(PointF centre, PointF point, float angle)
            {
                // Translate to the origin, rotate, then translate back so the rotation pivots on
                // the centre.
                point.X -= centre.X;
                point.Y -= centre.Y;
                point.Rotate(angle);
                point.X += centre.X;
                point.Y += centre.Y;

                return point;
            }

            List<LineF> results = [];
            Random rand = new();

            // Returns a random float between -radius and +radius
            float S(float radius) => (float)rand.NextDouble(-radius, radius);

            // Gives about one plus per ten units of length; for example, a 50-unit line gives a
            // step of 0.2.
            float step = (float)(1.0f / (0.1f * line.Length));
            for (float t = 0.0f; t <= 1.0f; t += step)
            {
                // Samples the middle of each interval so every plus sits centred in its share of
                // the line.
                PointF pt = line.PointAt(t + (step / 2.0f));

                pt = pt.Move(S(0.30f), S(0.30f));
                float angle = S(6.0f);
                // Each plus adds two 6-unit strokes, horizontal then vertical, both turned by the
                // same angle about the jittered point.
                results.Add(new LineF(R(pt, pt.Move(-3, 0), angle), R(pt, pt.Move(+3, 0), angle)));
                results.Add(new LineF(R(pt, pt.Move(0, -3), angle), R(pt, pt.Move(0, +3), angle)));
            }

            return results.ToArray();
        }

        /// <summary>
        /// <c>true</c> if this element has not been erased; otherwise <c>false</c>.
        /// </summary>
        public bool Sparkling => _wipe.ValueNow < 1;

        /// <summary>
        /// Erases the drawn element.
        /// </summary>
        public void Erase() => _wipe += 1;

        /// <summary>
        /// Draws the element.
        /// </summary>
        /// <param name="graphics">Graphics object.</param>
        public void Draw(ControlGraphics graphics)
        {
            Draw(graphics.ContentContext, SystemColors.ControlText, 2);
        }

        /// <summary>
        /// Draws the element.
        /// </summary>
        /// <param name="context">Context object.</param>
        /// <param name="colour">Colour of the scratch line.</param>
        /// <param name="width">Width of the scratch line.</param>
        public void Draw(Context context, Color colour, float width)
        {
            float draw = context.Animate(_draw);
            float wipe = context.Animate(_wipe);
            // Once the wipe has caught up with the draw, no stroke is visible.
            if (draw <= wipe)
            {
                return;
            }

            int total = _lines.Length;

            // Fractions become stroke positions; with 10 strokes, wipe 0.25 and draw 0.75 give
            // begin 2.5 and end 7.5.
            float begin = total * wipe;
            float end = total * draw;

            using Pen pen = new(colour, width);
            pen.LineCap = PenLineCap.Round;
            for (int i = 0; i < total; i++)
            {
                // Indices only grow, so the first stroke past the revealed end stops the loop.
                if (i > Math.Floor(end))
                {
                    return;
                }

                if (i < Math.Ceiling(begin))
                {
                    continue;
                }

                float b = 0;
                float e = 1;
                if (begin > i)
                {
                    b = begin - (float)Math.Floor(begin);
                }

                // The stroke holding the draw front is cut short; at end 7.5, stroke 7 draws its
                // first half.
                if (end < i + 1)
                {
                    e = end - (float)Math.Floor(end);
                }

                // When end lands exactly on an integer, that stroke gets e = 0 and is skipped.
                if (b >= e)
                {
                    continue;
                }

                LineF part = new(_lines[i].PointAt(b), _lines[i].PointAt(e));
                context.Graphics.DrawLine(pen, part);
            }
        }
    }
}
