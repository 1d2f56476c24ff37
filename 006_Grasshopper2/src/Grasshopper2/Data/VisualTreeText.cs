/*
 * Builds a short string as outline strokes made only of hard-coded cubic Bézier curves, then draws
 * it with an Eto pen. Create walks the text from left to right and carries a ref x pen position:
 * each glyph helper draws at that position and then advances it. Create hands the collected curves
 * to the private constructor, which takes the union of their bounds as Bounds. Centre moves the
 * curves, the bounds and any cached path together, and Draw builds a GraphicsPath on its first
 * call and reuses it afterwards. Glyphs sit on a baseline at y = 0 and rise to about y = -height,
 * so negative y points up.
 */
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using System;

namespace Grasshopper2.Data
{
    /// <summary>
    /// Each instance owns one curve array and changes it in place when Centre runs, so an instance
    /// stands for a single placement of one string.
    /// </summary>
    public sealed class VisualTreeText
    {
        /// <summary>
        /// Only digits, uppercase A to Z, curly braces, semicolons and spaces produce output. Every
        /// other character, lowercase letters included, is dropped without moving the pen. Each
        /// character that is kept is followed by an extra gap of 0.1 * height after its own
        /// advance. Example with height 10 and text "A1": A is drawn at x = 0 and advances 0.83 *
        /// 1.4 * 10 = 11.62, and the gap brings x to 12.62. Then 1 is drawn there, advances 4.2,
        /// and its gap leaves x at 17.82.
        /// </summary>
        public static VisualTreeText Create(string text, float height)
        {
            var s = height;

            // The capacity assumes two curves per character. Glyphs use between one and four
            // curves, so the list may still grow, and skipped characters leave unused room.
            var cs = new List<BezierF>(text.Length * 2);
            // This is the pen position in drawing units. Each Append helper treats it as the
            // glyph's left edge and adds the glyph's advance to it.
            float x = 0;

            foreach (var c in text)
            {
                switch (c)
                {
                // These punctuation marks have no glyph. The continue skips both the drawing and
                // the trailing gap at the end of the loop body, so they take up no width at all.
                case '!':
                case '"':
                case '#':
                case '$':
                case '%':
                case '&':
                case '\'':
                case '(':
                case ')':
                case '*':
                case '+':
                case ',':
                case '-':
                case '.':
                case '/':
                case ':':
                case '<':
                case '=':
                case '>':
                case '@':
                case '?':
                continue;

                case '0':
                Append0(cs, s, ref x);
                break;

                case '1':
                Append1(cs, s, ref x);
                break;

                case '2':
                Append2(cs, s, ref x);
                break;

                case '3':
                Append3(cs, s, ref x);
                break;

                case '4':
                Append4(cs, s, ref x);
                break;

                case '5':
                Append5(cs, s, ref x);
                break;

                case '6':
                Append6(cs, s, ref x);
                break;

                case '7':
                Append7(cs, s, ref x);
                break;

                case '8':
                Append8(cs, s, ref x);
                break;

                case '9':
                Append9(cs, s, ref x);
                break;

                case 'A':
                AppendA(cs, s, ref x);
                break;

                case 'B':
                AppendB(cs, s, ref x);
                break;

                case 'C':
                AppendC(cs, s, ref x);
                break;

                case 'D':
                AppendD(cs, s, ref x);
                break;

                case 'E':
                AppendE(cs, s, ref x);
                break;

                case 'F':
                AppendF(cs, s, ref x);
                break;

                case 'G':
                AppendG(cs, s, ref x);
                break;

                case 'H':
                AppendH(cs, s, ref x);
                break;

                case 'I':
                AppendI(cs, s, ref x);
                break;

                case 'J':
                AppendJ(cs, s, ref x);
                break;

                case 'K':
                AppendK(cs, s, ref x);
                break;

                case 'L':
                AppendL(cs, s, ref x);
                break;

                case 'M':
                AppendM(cs, s, ref x);
                break;

                case 'N':
                AppendN(cs, s, ref x);
                break;

                case 'O':
                AppendO(cs, s, ref x);
                break;

                case 'P':
                AppendP(cs, s, ref x);
                break;

                case 'Q':
                AppendQ(cs, s, ref x);
                break;

                case 'R':
                AppendR(cs, s, ref x);
                break;

                case 'S':
                AppendS(cs, s, ref x);
                break;

                case 'T':
                AppendT(cs, s, ref x);
                break;

                case 'U':
                AppendU(cs, s, ref x);
                break;

                case 'V':
                AppendV(cs, s, ref x);
                break;

                case 'W':
                AppendW(cs, s, ref x);
                break;

                case 'X':
                AppendX(cs, s, ref x);
                break;

                case 'Y':
                AppendY(cs, s, ref x);
                break;

                case 'Z':
                AppendZ(cs, s, ref x);
                break;

                case '{':
                AppendOpen(cs, s, ref x);
                break;

                case '}':
                AppendClose(cs, s, ref x);
                break;

                // The semicolon is the only punctuation mark that gets a glyph, while the colon in
                // the list above is skipped.
                case ';':
                AppendSemiColon(cs, s, ref x);
                break;

                // A space draws nothing but advances 0.3 * height. With the common gap below, it
                // moves the pen 0.4 * height in total, for example 4 units at height 10.
                case ' ':
                x += 0.3f * s;
                break;

                // Anything not listed, such as lowercase letters, digits from other scripts or
                // line breaks, is skipped in the same way as the punctuation above: no curves and
                // no advance.
                default:
                continue;
                }

                // Only cases that break rather than continue reach this gap. It also follows the
                // last drawn character, but Bounds is computed from the curves alone, so trailing
                // gaps and spaces never widen it.
                x += 0.1f * s;
            }

            // ToArray gives the new instance an array of its own, which Centre later overwrites
            // element by element.
            return new VisualTreeText(cs.ToArray());
        }


        /// <summary>
        /// Draws an oval as two curves that meet at (0.42, -1) at the top and (0.38, 0) at the
        /// bottom. The side control points lie at -0.04 and 0.84, so the sides bulge slightly past
        /// the 0 to 0.8 box. Digits advance by their width times size alone, here 0.8 * size.
        /// </summary>
        static void Append0(List<BezierF> beziers, float size, ref float x)
        {
            // Every coordinate below is a multiple of size and is offset horizontally by the pen
            // position, so the glyph scales evenly with the text height. The other helpers follow
            // the same pattern.
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.42f, s * -1f),
                new PointF(x + s * 0.0f, s * -1f),
                new PointF(x + s * -0.04f, s * 0f),
                new PointF(x + s * 0.38f, s * 0f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.38f, s * 0f),
                new PointF(x + s * 0.8f, s * 0f),
                new PointF(x + s * 0.84f, s * -1f),
                new PointF(x + s * 0.42f, s * -1f)
            ));

            x += (0.8f) * s;
        }

        /// <summary>
        /// A single curve runs from a flag near (0.08, -0.8) down to the foot at (0.32, 0). Its
        /// control points at -1.1 and -1.22 pull the top of the stroke above cap height. The
        /// advance is 0.42 * size, the narrowest digit.
        /// </summary>
        static void Append1(List<BezierF> beziers, float size, ref float x)
        {
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.08f, s * -0.8f),
                new PointF(x + s * 0.44f, s * -1.1f),
                new PointF(x + s * 0.3f, s * -1.22f),
                new PointF(x + s * 0.32f, s * -0f)
            ));

            x += (0.42f) * s;
        }

        /// <summary>
        /// A sweep from the upper left ends at (0.08, 0) and joins a baseline stroke running to x =
        /// 0.66. That stroke is straight because all four of its control points lie evenly spaced
        /// on y = 0.
        /// </summary>
        static void Append2(List<BezierF> beziers, float size, ref float x)
        {
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.12f, s * -0.88f),
                new PointF(x + s * 0.64f, s * -1.24f),
                new PointF(x + s * 0.98f, s * -0.72f),
                new PointF(x + s * 0.08f, s * -0f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.08f, s * -0f),
                new PointF(x + s * 0.3f, s * -0f),
                new PointF(x + s * 0.5f, s * -0f),
                new PointF(x + s * 0.66f, s * -0f)
            ));

            x += (0.74f) * s;
        }

        /// <summary>
        /// Two bowls join at (0.3, -0.54). The lower bowl ends at (0.08, -0.18) above the baseline,
        /// but its control point at y = 0.36 pulls the stroke below the baseline on the way there.
        /// </summary>
        static void Append3(List<BezierF> beziers, float size, ref float x)
        {
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.1f, s * -0.86f),
                new PointF(x + s * 0.62f, s * -1.3f),
                new PointF(x + s * 0.88f, s * -0.54f),
                new PointF(x + s * 0.3f, s * -0.54f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.3f, s * -0.54f),
                new PointF(x + s * 0.94f, s * -0.54f),
                new PointF(x + s * 0.64f, s * 0.36f),
                new PointF(x + s * 0.08f, s * -0.18f)
            ));

            x += (0.74f) * s;
        }

        /// <summary>
        /// The first curve runs from the top at (0.38, -1) down and across to (0.7, -0.28). The
        /// second curve is a separate straight vertical stem at x = 0.54, from -0.64 down to the
        /// baseline, so this glyph is two unconnected strokes.
        /// </summary>
        private static void Append4(List<BezierF> beziers, float size, ref float x)
        {
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.38f, s * -1f),
                new PointF(x + s * 0.0f, s * -0.14f),
                new PointF(x + s * -0.14f, s * -0.3f),
                new PointF(x + s * 0.7f, s * -0.28f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.54f, s * -0.64f),
                new PointF(x + s * 0.54f, s * -0.45f),
                new PointF(x + s * 0.54f, s * -0.2f),
                new PointF(x + s * 0.54f, s * -0f)
            ));

            x += (0.78f) * s;
        }

        /// <summary>
        /// Starts at the top right (0.64, -1), curls down to (0.14, -0.52), then sweeps a bowl
        /// round to (0.08, -0.16). The two curves share the point (0.14, -0.52), so the stroke is
        /// continuous.
        /// </summary>
        static void Append5(List<BezierF> beziers, float size, ref float x)
        {
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.64f, s * -1f),
                new PointF(x + s * -0.04f, s * -0.96f),
                new PointF(x + s * 0.2f, s * -1.14f),
                new PointF(x + s * 0.14f, s * -0.52f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.14f, s * -0.52f),
                new PointF(x + s * 0.94f, s * -0.94f),
                new PointF(x + s * 0.74f, s * 0.46f),
                new PointF(x + s * 0.08f, s * -0.16f)
            ));

            x += (0.74f) * s;
        }

        /// <summary>
        /// Descends from the top at (0.56, -1) to the bottom at (0.4, 0), then loops back up and
        /// inward to end at (0.1, -0.4), closing the lower bowl against the left side.
        /// </summary>
        static void Append6(List<BezierF> beziers, float size, ref float x)
        {
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.56f, s * -1f),
                new PointF(x + s * -0.08f, s * -0.88f),
                new PointF(x + s * -0.02f, s * -0f),
                new PointF(x + s * 0.4f, s * -0f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.4f, s * -0f),
                new PointF(x + s * 0.9f, s * -0f),
                new PointF(x + s * 0.64f, s * -1.02f),
                new PointF(x + s * 0.1f, s * -0.4f)
            ));

            x += (0.75f) * s;
        }

        /// <summary>
        /// A single curve from the top-left corner (0.08, -1) to the foot at (0.24, 0). The control
        /// point at x = 0.9 on the top line turns it into the crossbar and diagonal. The advance is
        /// 0.69 * size.
        /// </summary>
        static void Append7(List<BezierF> beziers, float size, ref float x)
        {
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.08f, s * -1f),
                new PointF(x + s * 0.9f, s * -1f),
                new PointF(x + s * 0.6f, s * -1.18f),
                new PointF(x + s * 0.24f, s * -0f)
            ));

            x += (0.69f) * s;
        }

        /// <summary>
        /// Four curves form one closed chain. Each curve starts where the previous one ends, and
        /// the last returns to the first start point at (0.12, -0.78), so the stroke crosses itself
        /// at the waist near y = -0.5.
        /// </summary>
        static void Append8(List<BezierF> beziers, float size, ref float x)
        {
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.12f, s * -0.78f),
                new PointF(x + s * 0.12f, s * -1.08f),
                new PointF(x + s * 0.62f, s * -1.08f),
                new PointF(x + s * 0.62f, s * -0.78f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.62f, s * -0.78f),
                new PointF(x + s * 0.62f, s * -0.48f),
                new PointF(x + s * 0.08f, s * -0.6f),
                new PointF(x + s * 0.08f, s * -0.24f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.08f, s * -0.24f),
                new PointF(x + s * 0.08f, s * 0.08f),
                new PointF(x + s * 0.64f, s * 0.08f),
                new PointF(x + s * 0.64f, s * -0.24f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.64f, s * -0.24f),
                new PointF(x + s * 0.64f, s * -0.6f),
                new PointF(x + s * 0.12f, s * -0.5f),
                new PointF(x + s * 0.12f, s * -0.78f)
            ));

            x += (0.72f) * s;
        }

        /// <summary>
        /// Starts inside the bowl at (0.65, -0.6), loops round through the top at (0.35, -1), and
        /// ends at the lower left (0.19, 0) with its tail on the baseline.
        /// </summary>
        static void Append9(List<BezierF> beziers, float size, ref float x)
        {
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.65f, s * -0.6f),
                new PointF(x + s * 0.11f, s * 0.02f),
                new PointF(x + s * -0.15f, s * -1f),
                new PointF(x + s * 0.35f, s * -1f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.35f, s * -1f),
                new PointF(x + s * 0.77f, s * -1f),
                new PointF(x + s * 0.83f, s * -0.12f),
                new PointF(x + s * 0.19f, s * -0f)
            ));

            x += (0.75f) * s;
        }

        /// <summary>
        /// Letters advance by their width times ls times size, while digits use width times size
        /// alone. So with height 10, A moves the pen 11.62 although its strokes only reach x = 8.2.
        /// The first curve is both legs of an apex made from two control points high above cap
        /// height.
        /// </summary>
        static void AppendA(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.00f, s * 0.00f),
                new PointF(x + s * 0.56f, s * -1.35f),
                new PointF(x + s * 0.28f, s * -1.36f),
                new PointF(x + s * 0.82f, s * 0.00f)
            ));
            // This is the crossbar. Its control points lie evenly on y = -0.32, so it draws a
            // straight segment from 0.13 to 0.70.
            beziers.Add(new BezierF(
                new PointF(x + s * 0.13f, s * -0.32f),
                new PointF(x + s * 0.32f, s * -0.32f),
                new PointF(x + s * 0.51f, s * -0.32f),
                new PointF(x + s * 0.70f, s * -0.32f)
            ));

            x += (0.83f) * (ls * size);
        }

        /// <summary>
        /// Three chained curves: a nearly straight stem from the baseline to the top, an upper bowl
        /// ending at (0.06, -0.53), and a lower bowl that returns to the origin. The whole outline
        /// is one continuous stroke.
        /// </summary>
        static void AppendB(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.00f, s * 0.00f),
                new PointF(x + s * 0.01f, s * -0.33f),
                new PointF(x + s * 0.01f, s * -0.67f),
                new PointF(x + s * 0.00f, s * -1.00f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.00f, s * -1.00f),
                new PointF(x + s * 0.74f, s * -1.12f),
                new PointF(x + s * 0.79f, s * -0.48f),
                new PointF(x + s * 0.06f, s * -0.53f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.06f, s * -0.53f),
                new PointF(x + s * 0.81f, s * -0.59f),
                new PointF(x + s * 0.79f, s * 0.11f),
                new PointF(x + s * 0.00f, s * 0.00f)
            ));

            x += (0.61f) * (ls * size);
        }

        /// <summary>
        /// A single open curve from (0.67, -0.84) to (0.68, -0.14). Its control points at x = -0.2
        /// and -0.23, far to the left, bend it into the round back of the letter.
        /// </summary>
        static void AppendC(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.67f, s * -0.84f),
                new PointF(x + s * -0.2f, s * -1.56f),
                new PointF(x + s * -0.23f, s * 0.5f),
                new PointF(x + s * 0.68f, s * -0.14f)
            ));

            x += (0.68f) * (ls * size);
        }

        /// <summary>
        /// A straight stem from the baseline up to (0, -1), followed by one bowl that swings out to
        /// about x = 0.9 and returns to the origin, closing the shape.
        /// </summary>
        static void AppendD(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.00f, s * 0.00f),
                new PointF(x + s * 0.00f, s * -0.33f),
                new PointF(x + s * 0.00f, s * -0.67f),
                new PointF(x + s * 0.00f, s * -1.00f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.00f, s * -1.00f),
                new PointF(x + s * 0.9f, s * -1.1f),
                new PointF(x + s * 0.82f, s * 0.11f),
                new PointF(x + s * 0.00f, s * 0.00f)
            ));

            x += (0.64f) * (ls * size);
        }

        /// <summary>
        /// The first curve starts at the top end of the upper bar (0.57, -1) and bends down the
        /// stem to the origin. Then a straight baseline bar and a separate straight middle bar at y
        /// = -0.55 are added. AppendF repeats the first and third curves exactly.
        /// </summary>
        static void AppendE(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.57f, s * -1.00f),
                new PointF(x + s * -0.26f, s * -0.95f),
                new PointF(x + s * 0.08f, s * -1.28f),
                new PointF(x + s * 0.00f, s * 0.00f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.00f, s * 0.00f),
                new PointF(x + s * 0.18f, s * 0.00f),
                new PointF(x + s * 0.37f, s * 0.00f),
                new PointF(x + s * 0.55f, s * 0.00f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.02f, s * -0.55f),
                new PointF(x + s * 0.18f, s * -0.55f),
                new PointF(x + s * 0.34f, s * -0.55f),
                new PointF(x + s * 0.50f, s * -0.55f)
            ));

            x += (0.55f) * (ls * size);
        }

        /// <summary>
        /// Same top-and-stem curve and middle bar as E, without the baseline bar. The advance stays
        /// the same, 0.55 * ls * size.
        /// </summary>
        static void AppendF(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.57f, s * -1.00f),
                new PointF(x + s * -0.26f, s * -0.95f),
                new PointF(x + s * 0.08f, s * -1.28f),
                new PointF(x + s * 0.00f, s * 0.00f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.02f, s * -0.55f),
                new PointF(x + s * 0.18f, s * -0.55f),
                new PointF(x + s * 0.34f, s * -0.55f),
                new PointF(x + s * 0.50f, s * -0.55f)
            ));

            x += (0.55f) * (ls * size);
        }

        /// <summary>
        /// An upper arc runs from (0.69, -0.8) to the left side at (0, -0.52). A lower arc
        /// continues round to (0.68, -0.41), and a straight spur heads back inward to x = 0.45
        /// along y = -0.41.
        /// </summary>
        static void AppendG(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.69f, s * -0.80f),
                new PointF(x + s * 0.56f, s * -1.16f),
                new PointF(x + s * 0.00f, s * -1.05f),
                new PointF(x + s * 0.00f, s * -0.52f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0f, s * -0.52f),
                new PointF(x + s * 0f, s * 0.13f),
                new PointF(x + s * 0.69f, s * 0.11f),
                new PointF(x + s * 0.68f, s * -0.41f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.68f, s * -0.41f),
                new PointF(x + s * 0.61f, s * -0.41f),
                new PointF(x + s * 0.53f, s * -0.41f),
                new PointF(x + s * 0.45f, s * -0.41f)
            ));

            x += (0.69f) * (ls * size);
        }

        /// <summary>
        /// Three separate straight strokes: the left stem, a crossbar at y = -0.55, and the right
        /// stem, which is drawn from top to bottom. The crossbar ends exactly on both stems.
        /// </summary>
        static void AppendH(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.00f, s * 0.00f),
                new PointF(x + s * 0.00f, s * -0.33f),
                new PointF(x + s * 0.00f, s * -0.67f),
                new PointF(x + s * 0.00f, s * -1.00f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.00f, s * -0.55f),
                new PointF(x + s * 0.21f, s * -0.55f),
                new PointF(x + s * 0.43f, s * -0.55f),
                new PointF(x + s * 0.64f, s * -0.55f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.64f, s * -1.00f),
                new PointF(x + s * 0.64f, s * -0.67f),
                new PointF(x + s * 0.64f, s * -0.33f),
                new PointF(x + s * 0.64f, s * 0.00f)
            ));

            x += (0.64f) * (ls * size);
        }

        static void AppendI(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.00f, s * 0.00f),
                new PointF(x + s * 0.00f, s * -0.33f),
                new PointF(x + s * 0.01f, s * -0.67f),
                new PointF(x + s * 0.01f, s * -1.00f)
            ));

            x += (0.02f) * (ls * size);
        }

        /// <summary>
        /// A hook from (0, -0.15) near the baseline up to (0.55, -1), plus a separate straight top
        /// bar from 0.36 to 0.73 along y = -1. The bar's right end sets the advance.
        /// </summary>
        static void AppendJ(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.00f, s * -0.15f),
                new PointF(x + s * 0.22f, s * 0.03f),
                new PointF(x + s * 0.64f, s * 0.36f),
                new PointF(x + s * 0.55f, s * -1.00f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.36f, s * -1.00f),
                new PointF(x + s * 0.48f, s * -1.00f),
                new PointF(x + s * 0.61f, s * -1.00f),
                new PointF(x + s * 0.73f, s * -1.00f)
            ));

            x += (0.73f) * (ls * size);
        }

        /// <summary>
        /// The stem is drawn from top to bottom. The second curve goes from the upper arm end
        /// (0.53, -1) to the leg end (0.61, 0), and its control points pulled left to about -0.1
        /// draw both arms meeting near the stem.
        /// </summary>
        static void AppendK(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.00f, s * -1.00f),
                new PointF(x + s * 0.01f, s * -0.67f),
                new PointF(x + s * 0.01f, s * -0.33f),
                new PointF(x + s * 0.00f, s * 0.00f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.53f, s * -1.00f),
                new PointF(x + s * -0.13f, s * -0.27f),
                new PointF(x + s * -0.09f, s * -0.73f),
                new PointF(x + s * 0.61f, s * 0.00f)
            ));

            x += (0.61f) * (ls * size);
        }

        /// <summary>
        /// One curve from the top of the stem down into a baseline foot ending at (0.56, 0). The
        /// control points at y = 0.21 and x = -0.19 round the corner.
        /// </summary>
        static void AppendL(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.00f, s * -1.00f),
                new PointF(x + s * 0.00f, s * 0.21f),
                new PointF(x + s * -0.19f, s * 0.00f),
                new PointF(x + s * 0.56f, s * 0.00f)
            ));

            x += (0.56f) * (ls * size);
        }

        /// <summary>
        /// Two curves joined at the middle valley (0.39, -0.49). The left one climbs from the
        /// origin, and the right one ends at (0.8, 0). Control points above -1.1 make both peaks
        /// rise slightly above cap height.
        /// </summary>
        static void AppendM(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.00f, s * 0.00f),
                new PointF(x + s * 0.00f, s * -1.13f),
                new PointF(x + s * -0.13f, s * -1.28f),
                new PointF(x + s * 0.39f, s * -0.49f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.39f, s * -0.49f),
                new PointF(x + s * 0.89f, s * -1.13f),
                new PointF(x + s * 0.80f, s * -1.29f),
                new PointF(x + s * 0.80f, s * 0.00f)
            ));

            x += (0.80f) * (ls * size);
        }

        /// <summary>
        /// The first curve runs from the bottom of the left stem over the top and down the diagonal
        /// to (0.68, 0). The second climbs back up the right stem to (0.68, -1).
        /// </summary>
        static void AppendN(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.00f, s * 0.00f),
                new PointF(x + s * 0.01f, s * -1.42f),
                new PointF(x + s * -0.14f, s * -1.21f),
                new PointF(x + s * 0.68f, s * 0.00f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.68f, s * 0.00f),
                new PointF(x + s * 0.66f, s * -0.33f),
                new PointF(x + s * 0.66f, s * -0.67f),
                new PointF(x + s * 0.68f, s * -1.00f)
            ));

            x += (0.68f) * (ls * size);
        }

        /// <summary>
        /// Two curves meet at the top (0.36, -1) and at the bottom (0.36, 0) to close an oval. The
        /// control points reach -0.12 and 0.84, so the sides extend a little past the 0 to 0.71
        /// advance box.
        /// </summary>
        static void AppendO(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.36f, s * -1.00f),
                new PointF(x + s * -0.12f, s * -1.00f),
                new PointF(x + s * -0.10f, s * 0f),
                new PointF(x + s * 0.36f, s * 0f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.36f, s * 0f),
                new PointF(x + s * 0.82f, s * 0f),
                new PointF(x + s * 0.84f, s * -1.00f),
                new PointF(x + s * 0.36f, s * -1.00f)
            ));

            x += (0.71f) * (ls * size);
        }

        /// <summary>
        /// Same stem and upper bowl as R. The bowl ends at (0.06, -0.53), just right of the stem,
        /// rather than joining it.
        /// </summary>
        static void AppendP(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.00f, s * 0.00f),
                new PointF(x + s * 0.01f, s * -0.33f),
                new PointF(x + s * 0.01f, s * -0.67f),
                new PointF(x + s * 0.00f, s * -1.00f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.00f, s * -1.00f),
                new PointF(x + s * 0.74f, s * -1.12f),
                new PointF(x + s * 0.88f, s * -0.44f),
                new PointF(x + s * 0.06f, s * -0.53f)
            ));

            x += (0.62f) * (ls * size);
        }

        /// <summary>
        /// Repeats O's two curves and adds a straight tail from (0.41, -0.33) to (0.77, 0). The
        /// tail's end sets the wider 0.77 advance.
        /// </summary>
        static void AppendQ(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.36f, s * -1.00f),
                new PointF(x + s * -0.12f, s * -1.00f),
                new PointF(x + s * -0.10f, s * 0f),
                new PointF(x + s * 0.36f, s * 0f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.36f, s * 0f),
                new PointF(x + s * 0.82f, s * 0f),
                new PointF(x + s * 0.84f, s * -1.00f),
                new PointF(x + s * 0.36f, s * -1.00f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.41f, s * -0.33f),
                new PointF(x + s * 0.53f, s * -0.22f),
                new PointF(x + s * 0.65f, s * -0.11f),
                new PointF(x + s * 0.77f, s * 0f)
            ));

            x += (0.77f) * (ls * size);
        }

        /// <summary>
        /// P's stem and bowl, plus a straight leg from (0.4, -0.54) to (0.65, 0). The leg is
        /// straight because its control points are evenly spaced along the line.
        /// </summary>
        static void AppendR(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.00f, s * 0.00f),
                new PointF(x + s * 0.01f, s * -0.33f),
                new PointF(x + s * 0.01f, s * -0.67f),
                new PointF(x + s * 0.00f, s * -1.00f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.00f, s * -1.00f),
                new PointF(x + s * 0.74f, s * -1.12f),
                new PointF(x + s * 0.88f, s * -0.44f),
                new PointF(x + s * 0.06f, s * -0.53f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.40f, s * -0.54f),
                new PointF(x + s * 0.48f, s * -0.36f),
                new PointF(x + s * 0.57f, s * -0.18f),
                new PointF(x + s * 0.65f, s * 0.00f)
            ));

            x += (0.65f) * (ls * size);
        }

        /// <summary>
        /// An upper curve from (0.66, -0.88) to the spine at (0.28, -0.56), then a lower curve on
        /// to (0, -0.19). The control point at x = 1.11 pushes the lower bowl beyond the 0.66
        /// advance width.
        /// </summary>
        static void AppendS(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.66f, s * -0.88f),
                new PointF(x + s * 0.2f, s * -1.34f),
                new PointF(x + s * -0.33f, s * -0.62f),
                new PointF(x + s * 0.28f, s * -0.56f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.28f, s * -0.56f),
                new PointF(x + s * 1.11f, s * -0.47f),
                new PointF(x + s * 0.39f, s * 0.36f),
                new PointF(x + s * 0.00f, s * -0.19f)
            ));

            x += (0.66f) * (ls * size);
        }

        /// <summary>
        /// A straight top bar from 0 to 0.79, plus a nearly straight stem hanging from (0.4, -1) to
        /// the baseline.
        /// </summary>
        static void AppendT(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.00f, s * -1.00f),
                new PointF(x + s * 0.26f, s * -1.00f),
                new PointF(x + s * 0.52f, s * -1.00f),
                new PointF(x + s * 0.79f, s * -1.00f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.40f, s * -1.00f),
                new PointF(x + s * 0.41f, s * -0.67f),
                new PointF(x + s * 0.41f, s * -0.33f),
                new PointF(x + s * 0.40f, s * 0f)
            ));

            x += (0.79f) * (ls * size);
        }

        /// <summary>
        /// One curve from the top of the left arm to the top of the right arm. Its control points
        /// at y = 0.32 and 0.34 bring the rounded bottom close to the baseline.
        /// </summary>
        static void AppendU(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.02f, s * -1.00f),
                new PointF(x + s * -0.17f, s * 0.32f),
                new PointF(x + s * 0.88f, s * 0.34f),
                new PointF(x + s * 0.72f, s * -1.00f)
            ));

            x += (0.73f) * (ls * size);
        }

        /// <summary>
        /// One curve from (0, -1) to (0.78, -1). The control points sit below the baseline, which
        /// bends the curve down into the point of the V.
        /// </summary>
        static void AppendV(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.00f, s * -1.00f),
                new PointF(x + s * 0.48f, s * 0.34f),
                new PointF(x + s * 0.33f, s * 0.32f),
                new PointF(x + s * 0.78f, s * -1.00f)
            ));

            x += (0.78f) * (ls * size);
        }

        /// <summary>
        /// Two V-like curves joined at the middle peak (0.5, -0.66). This is the widest glyph: it
        /// advances 1.01 * 1.4 = 1.414 * size.
        /// </summary>
        static void AppendW(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.00f, s * -1.00f),
                new PointF(x + s * 0.32f, s * 0.34f),
                new PointF(x + s * 0.21f, s * 0.19f),
                new PointF(x + s * 0.50f, s * -0.66f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.50f, s * -0.66f),
                new PointF(x + s * 0.88f, s * 0.23f),
                new PointF(x + s * 0.66f, s * 0.27f),
                new PointF(x + s * 1.01f, s * -1.00f)
            ));

            x += (1.01f) * (ls * size);
        }

        /// <summary>
        /// Two crossing curves, each running from a top corner to the opposite bottom corner. Their
        /// inner control points at about x = 0.27 to 0.46 pinch them together in the middle.
        /// </summary>
        static void AppendX(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.03f, s * -1f),
                new PointF(x + s * 0.46f, s * -0.3f),
                new PointF(x + s * 0.45f, s * -0.73f),
                new PointF(x + s * 0f, s * 0f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.69f, s * -1f),
                new PointF(x + s * 0.27f, s * -0.3f),
                new PointF(x + s * 0.28f, s * -0.73f),
                new PointF(x + s * 0.72f, s * 0f)
            ));

            x += (0.72f) * (ls * size);
        }

        /// <summary>
        /// A cup-shaped curve from (0, -1) to (0.65, -1), plus a separate straight stem at x = 0.33
        /// from -0.56 down to the baseline.
        /// </summary>
        static void AppendY(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0f, s * -1f),
                new PointF(x + s * 0.43f, s * -0.43f),
                new PointF(x + s * 0.22f, s * -0.4f),
                new PointF(x + s * 0.65f, s * -1f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.33f, s * -0.56f),
                new PointF(x + s * 0.33f, s * -0.37f),
                new PointF(x + s * 0.33f, s * -0.19f),
                new PointF(x + s * 0.33f, s * 0)
            ));

            x += (0.65f) * (ls * size);
        }

        /// <summary>
        /// The first curve runs from the top-left corner along the top and down the diagonal to
        /// (0.03, 0). A straight baseline bar then continues from that point to 0.71.
        /// </summary>
        static void AppendZ(List<BezierF> beziers, float size, ref float x)
        {
            const float
                ls = 1.4f; // letter space
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.00f, s * -1.00f),
                new PointF(x + s * 1.03f, s * -1.00f),
                new PointF(x + s * 0.81f, s * -1.15f),
                new PointF(x + s * 0.03f, s * 0.00f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.03f, s * 0.00f),
                new PointF(x + s * 0.26f, s * -0.01f),
                new PointF(x + s * 0.48f, s * -0.01f),
                new PointF(x + s * 0.71f, s * 0.00f)
            ));

            x += (0.71f) * (ls * size);
        }

        /// <summary>
        /// Two curves meet at the point (0.08, -0.5) halfway up. They run from y = -1.06 to 0.06,
        /// slightly beyond cap height and the baseline. Braces advance 0.44 * size with no
        /// letter-spacing factor.
        /// </summary>
        static void AppendOpen(List<BezierF> beziers, float size, ref float x)
        {
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.36f, s * -1.06f),
                new PointF(x + s * 0.16f, s * -1.06f),
                new PointF(x + s * 0.28f, s * -0.50f),
                new PointF(x + s * 0.08f, s * -0.50f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.08f, s * -0.50f),
                new PointF(x + s * 0.28f, s * -0.50f),
                new PointF(x + s * 0.11f, s * 0.06f),
                new PointF(x + s * 0.32f, s * 0.06f)
            ));

            x += (0.44f) * size;
        }

        /// <summary>
        /// Built like the opening brace but with its horizontal roles reversed. The point is at
        /// (0.36, -0.5) and both ends curl left. The advance is the same, 0.44 * size.
        /// </summary>
        static void AppendClose(List<BezierF> beziers, float size, ref float x)
        {
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.12f, s * -1.06f),
                new PointF(x + s * 0.32f, s * -1.06f),
                new PointF(x + s * 0.10f, s * -0.50f),
                new PointF(x + s * 0.36f, s * -0.50f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.36f, s * -0.50f),
                new PointF(x + s * 0.10f, s * -0.50f),
                new PointF(x + s * 0.28f, s * 0.06f),
                new PointF(x + s * 0.08f, s * 0.06f)
            ));

            x += (0.44f) * size;
        }

        /// <summary>
        /// The first curve is a tiny vertical stroke from -0.54 to -0.52, which the pen renders as
        /// the dot. The second is a short tail that starts just above the baseline and bends left
        /// down to y = 0.2. The advance is 0.22 * size.
        /// </summary>
        static void AppendSemiColon(List<BezierF> beziers, float size, ref float x)
        {
            var s = size;

            beziers.Add(new BezierF(
                new PointF(x + s * 0.14f, s * -0.54f),
                new PointF(x + s * 0.14f, s * -0.535f),
                new PointF(x + s * 0.14f, s * -0.525f),
                new PointF(x + s * 0.14f, s * -0.52f)
            ));
            beziers.Add(new BezierF(
                new PointF(x + s * 0.14f, s * -0.04f),
                new PointF(x + s * 0.14f, s * 0.06f),
                new PointF(x + s * 0.12f, s * 0.14f),
                new PointF(x + s * 0.08f, s * 0.2f)
            ));

            x += (0.22f) * size;
        }

        /// <summary>
        /// Keeps the array itself rather than a copy and merges each curve's Bounds into one
        /// rectangle. With no curves, for example for an empty or all-space string, the four sides
        /// keep their infinite starting values.
        /// </summary>
        private VisualTreeText(params BezierF[] beziers)
        {
            _beziers = beziers;

            // The sides start at opposite infinities so that the first curve's bounds replace them
            // outright, and every later curve can only widen the box.
            var left = float.PositiveInfinity;
            var right = float.NegativeInfinity;
            var top = float.PositiveInfinity;
            var bottom = float.NegativeInfinity;

            foreach (var bezier in beziers)
            {
                var bounds = bezier.Bounds;
                left = Math.Min(left, bounds.Left);
                right = Math.Max(right, bounds.Right);

                // Top is the minimum because y grows downward here: glyph tops sit near -height
                // and the baseline at 0.
                top = Math.Min(top, bounds.Top);
                bottom = Math.Max(bottom, bounds.Bottom);
            }

            Bounds = RectangleF.FromSides(left, top, right, bottom);
        }

        /// <summary>
        /// Set once by the constructor and then only shifted by Centre, never recomputed from the
        /// curves.
        /// </summary>
        public RectangleF Bounds { get; private set; }

        /// <summary>
        /// The control curves in creation order. Centre replaces elements in place, and ToPath and
        /// DebugDump read them.
        /// </summary>
        private BezierF[] _beziers;
        /// <summary>
        /// Null until the first Draw. From then on it mirrors _beziers, so anything that moves the
        /// curves must move it as well.
        /// </summary>
        private GraphicsPath _path;

        /// <summary>
        /// Moves the whole text so the centre of Bounds lands on the given point. The shift is
        /// relative to the current position, so a second call with the same point moves nothing.
        /// Example: bounds from (0, -10) to (20, 0) have their centre at (10, -5), so centring on
        /// (50, 50) shifts by (40, 55).
        /// </summary>
        public void Centre(PointF centre)
        {
            var dx = centre.X - Bounds.Center.X;
            var dy = centre.Y - Bounds.Center.Y;

            for (int i = 0; i < _beziers.Length; i++)
            {
                // Translate returns a new curve and the result is stored back. Each slot is
                // replaced, and the array reference stays the same.
                _beziers[i] = _beziers[i].Translate(dx, dy);
            }

            // Bounds is moved by the same offset instead of being recomputed, which keeps it in
            // step with the shifted curves without another pass over them.
            Bounds = Bounds.Move(dx, dy);

            // An existing cached path was built from the old coordinates, so it gets the same
            // translation. Without this, Draw would keep drawing the text at its previous
            // position.
            if (_path is not null)
            {
                _path.Transform(global::Eto.Drawing.Matrix.FromTranslation(dx, dy));
            }
        }

        /// <summary>
        /// The first call builds the path and caches it, and later calls stroke the cached path.
        /// The pen may therefore change from call to call, while the geometry changes only through
        /// Centre.
        /// </summary>
        public void Draw(Graphics graphics, Pen pen)
        {
            var path = _path;
            if (path is null)
            {
                path = ToPath();
                _path = path;
            }

            graphics.DrawPath(pen, path);
        }

        /// <summary>
        /// Adds every curve to a fresh path in creation order, calling MoveTo on the curve's start
        /// point before adding it.
        /// </summary>
        private GraphicsPath ToPath()
        {
            var path = new GraphicsPath();
            var fake = new PointF(Bounds.Left - 100, Bounds.Top - 100);

            foreach (var bezier in _beziers)
            {
                if (bezier.P0 != fake)
                {
                    path.MoveTo(bezier.P0);
                }

                path.AddBezier(bezier);
            }

            return path;
        }

        /// <summary>
        /// Adds each curve to the active Rhino document as a separate curve built from its four
        /// control points, converted with To3d. This lets the glyph geometry be inspected there
        /// without changing the instance.
        /// </summary>
        public void DebugDump()
        {
            var doc = Rhino.RhinoDoc.ActiveDoc;

            foreach (var bezier in _beziers)
            {
                var curve = Rhino.Geometry.Curve.CreateControlPointCurve(new[]{
                    bezier.P0.To3d(), bezier.P1.To3d(), bezier.P2.To3d(), bezier.P3.To3d(),
                });

                doc.Objects.AddCurve(curve);
            }
        }
    }
}
