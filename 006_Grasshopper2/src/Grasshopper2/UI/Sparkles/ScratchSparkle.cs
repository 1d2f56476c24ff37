using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Rhino.Geometry;
using Curve = Rhino.Geometry.Curve;
using Point3d = Rhino.Geometry.Point3d;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.UI.Sparkles
{
    /// <summary>
    /// A hand-drawn zigzag hatching across a box. It draws in, and once Erase is called it wipes
    /// away from its first point onward.
    /// </summary>
    internal sealed class ScratchSparkle : ISparkle
    {
        private readonly PointF[] _scratch;
        private Animated<float> _draw;
        private Animated<float> _wipe;

        /// <summary>
        /// Initialises a new instance of the <see cref="ScratchSparkle"/> class.
        /// </summary>
        /// <param name="box">Area to sparkle across with a scratch.</param>
        /// <param name="leftToRight"><c>true</c> to sparkle from left to right (i.e. a value of <c>true</c> causes the first <see cref="Point"/> to be located at <see cref="RectangleF.TopLeft"/>; <c>false</c> to sparkle right to left (i.e. a value of <c>false</c> causes the first point to be located at <see cref="RectangleF.TopRight"/>.</param>
        /// <param name="amplitude">Average step length between points. This influences the path's deviation from <paramref name="box"/>. Smaller values will generally result in points needing to be computed, while larger values result in points being computed less often.</param>
        public ScratchSparkle(RectangleF box, bool leftToRight, float amplitude = 5)
        {
            _scratch = ScratchCurvePoints(box, amplitude, leftToRight);
            _draw = Animators.Unfinished(0f, 1f, Duration.Normal, Motion.Linear);
            // Wipe starts finished at 0. Erase adds 1, which animates it to 1, and Sparkling ends
            // at that point.
            _wipe = Animators.Finished(0f, Duration.Normal, Motion.Linear);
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
        /// Produces a zigzag of 45° strokes. Each stroke goes up-right to the top or right edge,
        /// steps one step east (or slides down the right edge), goes down-left to the bottom or
        /// left edge, then steps one step south.
        /// </summary>
        private static PointF[] ScratchControlPoints(RectangleF box, float step)
        {
            LineF ymin = box.Edge(RectangleEdge.Bottom, true);
            LineF ymax = box.Edge(RectangleEdge.Top, true);
            LineF xmin = box.Edge(RectangleEdge.Left, true);
            LineF xmax = box.Edge(RectangleEdge.Right, true);

            PointF NorthEast(PointF τ)
            {
                LineF line = new(τ.X, τ.Y, τ.X + 1, τ.Y - 1);
                line.Intersect(ymax, out float xi0, out _);
                line.Intersect(xmax, out float xi1, out _);
                // Taking the smaller parameter keeps the first edge hit along the diagonal, so the
                // point stays on the box boundary.
                return line.PointAt(Math.Min(xi0, xi1));
            }

            PointF SouthWest(PointF τ)
            {
                LineF line = new(τ.X, τ.Y, τ.X - 1, τ.Y + 1);
                line.Intersect(ymin, out float xi0, out _);
                line.Intersect(xmin, out float xi1, out _);
                return line.PointAt(Math.Min(xi0, xi1));
            }

            PointF JustEast(PointF τ)
            {
                τ.X += step;
                if (τ.X <= box.Right)
                {
                    return τ;
                }

                // Stepping past the right edge instead slides back along the 45° diagonal onto the
                // right edge, keeping the step length.
                LineF line = new(τ.X, τ.Y, τ.X - 1, τ.Y + 1);
                line.Intersect(xmax, out float xi, out _);
                return line.PointAt(xi);
            }

            PointF JustSouth(PointF τ)
            {
                τ.Y += step;
                if (τ.Y <= box.Bottom)
                {
                    return τ;
                }

                LineF line = new(τ.X, τ.Y, τ.X + 1, τ.Y - 1);
                line.Intersect(ymin, out float xi, out _);
                return line.PointAt(xi);
            }

            List<PointF> ctrlPts =
            [
                box.TopLeft.Move(0, step),
            ];

            do
            {
                PointF t = ctrlPts.Last();
                t = NorthEast(t);
                ctrlPts.Add(t);

                t = JustEast(t);
                // The zigzag stops once it gets within 1.5 steps of the bottom-right corner, which
                // is where the sweep ends.
                if (t.Distance(box.BottomRight) < 1.5 * step)
                {
                    break;
                }

                ctrlPts.Add(t);
                t = SouthWest(t);
                ctrlPts.Add(t);

                t = JustSouth(t);
                if (t.Distance(box.BottomRight) < 1.5 * step)
                {
                    break;
                }

                ctrlPts.Add(t);
            } while (true);

            return ctrlPts.ToArray();
        }

        private static PointF[] ScratchCurvePoints(RectangleF box, float step, bool leftToRight)
        {
            PointF[] ctrlPts = ScratchControlPoints(box, step);
            if (!leftToRight)
            {
                for (int i = 0; i < ctrlPts.Length; i++)
                {
                    PointF pt = ctrlPts[i];
                    // Mirrors about the box's vertical centre line, so the scratch starts at the
                    // top right instead.
                    pt.X = box.Right - (pt.X - box.Left);
                    ctrlPts[i] = pt;
                }
            }

            // Fits a degree-3 curve through the zigzag so that the corners become rounded strokes.
            Curve curve = Curve.CreateControlPointCurve(ctrlPts.ToArray().Convert(p => p.To3d()), 3);
            // Samples every 0.5 units of length, so the fraction drawn is proportional to the
            // distance along the scratch. A scratch 200 long gives about 401 points.
            double[] divisions = curve.DivideByLength(0.5, true);
            PointF[] result = new PointF[divisions.Length];
            for (int i = 0; i < divisions.Length; i++)
            {
                result[i] = curve.PointAt(divisions[i]).ToPointF();
            }

            return result;
        }

        /// <summary>
        /// Draws a scratch across the element's bounding area.
        /// </summary>
        /// <param name="graphics">Graphics object.</param>
        public void Draw(ControlGraphics graphics)
        {
            Draw(graphics.ContentContext, SystemColors.ControlText, 2);
        }

        /// <summary>
        /// Draws a scratch across the element's bounding area.
        /// </summary>
        /// <param name="context">Context object.</param>
        /// <param name="colour">Colour of the scratch line.</param>
        /// <param name="width">Width of the scratch line.</param>
        public void Draw(Context context, Color colour, float width)
        {
            float draw = context.Animate(_draw);
            float wipe = context.Animate(_wipe);

            int total = _scratch.Length;
            int begin = 0;
            int end = total;
            if (draw < 1)
            {
                // The drawn fraction maps directly to a point count. For example, 0.5 of 400
                // points shows the first 200.
                end = ((int)(draw * _scratch.Length)).Clip(0, total);
            }

            if (wipe > 0)
            {
                // The wipe removes points from the start and is clamped to end, so the slice
                // length is never negative.
                begin = ((int)(wipe * _scratch.Length)).Clip(0, end);
            }

            PointF[] lines = _scratch;
            if (begin != 0 || end != total)
            {
                lines = new PointF[end - begin];
                Array.Copy(_scratch, begin, lines, 0, end - begin);
            }

            // A polyline needs at least two points.
            if (lines.Length <= 1)
            {
                return;
            }

            using Pen pen = new(colour, width);
            pen.LineCap = PenLineCap.Round;
            pen.LineJoin = PenLineJoin.Round;
            context.Graphics.DrawLines(pen, lines);
        }
    }
}
