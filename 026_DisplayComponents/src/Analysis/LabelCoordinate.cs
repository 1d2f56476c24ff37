/*
 * Turns a tree of points into coordinate text labels and draws them at the left and right edges of
 * each Rhino viewport, each joined to its point by a short line. Process formats every non-null
 * point, reads any colour meta, builds PointLabelDisplay records and stores the array in the
 * solution's custom data under "Labels". DisplayWires reads that array back on each redraw and
 * hands it to LayoutAndDrawLabels. That method projects points to screen pixels and culls those
 * near the vertical edges. It splits the rest by which half of the view they fall in, then sorts,
 * stacks, lifts and untangles each side before drawing. The two LabelData buffers are reused from
 * one redraw to the next.
 */
using Rhino;
using Rhino.Display;
using Rhino.Geometry;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;

using System;
using System.Collections.Generic;
using System.Globalization;

using IoAttribute = GrasshopperIO.IoIdAttribute;
using WinColor = System.Drawing.Color;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace DisplayComponents.Analysis
{
    /// <summary>
    /// Draws coordinate labels along left and right edges of viewport.
    /// </summary>
    [IoAttribute("00000000-c294-47a5-9b60-8b218261c955")]
    [Author("ObleDor")]
    public sealed class LabelCoordinate : Component
    {
        /// <summary>
        /// Per-point record handed from Process to the display code through custom data; Color
        /// stays null when the point carries no colour meta, so a wire colour decides later.
        /// </summary>
        readonly struct PointLabelDisplay
        {
            public readonly Point3d Point;
            public readonly string Label;
            public readonly WinColor? Color;
            public PointLabelDisplay(Point3d point, string label, WinColor? colour)
            {
                Point = point; Label = label; Color = colour;
            }
        }

        /// <summary>
        /// Reusable per-side buffers; in any redraw only the first leftCount or rightCount entries
        /// are meaningful, and later slots may still hold entries from an earlier redraw.
        /// </summary>
        LabelData[] _labelsLeft;
        LabelData[] _labelsRight;

        /// <summary>
        /// Create new component instance.
        /// </summary>
        public LabelCoordinate() : base(new Nomen(
            name: "Label Coordinate",
            info: "Draw coordinate labels along the edges of the Rhino viewports.",
            chapter: "Display", section: "Visuals",
            slot: 1, rank: Rank.Normal))
        { }

        /// <summary>
        /// Create new component instance when de-serialising.
        /// </summary>
        /// <param name="reader">Interface holding serialised data.</param>
        public LabelCoordinate(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            // Tree access lets items in every branch be labelled in one solve.
            inputs.AddPoint("Points", "Pt", "Point coordinates to label.", Access.Tree).Set(Point3d.Origin);
            // The UI range here is 0 to 12, while Process accepts anything in 0 to 16.
            inputs.AddInteger("Decimals", "Dc", "Number of decimals in numeric coordinate formatting.", new UiInteger(2, 0, 12));
        }

        protected override void AddOutputs(OutputAdder outputs) { }

        protected override void Process(IDataAccess access)
        {
            access.GetTree(0, out Tree<Point3d> points);

            access.GetItem(1, out int decimals);
            // The decimal count is brought into the 0 to 16 range before it sizes the format
            // string.
            access.RectifyDomain(ref decimals, (0, 16), "decimals");

            // The format string is built once per solve and reused for all points; with 2 decimals
            // it becomes "{0:0.00},{1:0.00},{2:0.00}", so the point (1.5, 2, 3.25) is labelled
            // "1.50,2.00,3.25".
            string coordinateFormat;
            if (decimals == 0)
                coordinateFormat = "{0:0},{1:0},{2:0}";
            else
            {
                string zeros = new string('0', decimals);
                string spec = $"0.{zeros}";
                coordinateFormat = $"{{0:{spec}}},{{1:{spec}}},{{2:{spec}}}";
            }

            // The tree's full item count is an upper bound on capacity, since null items are
            // skipped below.
            var displayLabels = new List<PointLabelDisplay>(points.ItemCount);

            foreach (var pear in points.NonNullPears)
            {
                var pt = pear.Item;
                // Invariant culture keeps the decimal separator a period, so the commas between
                // coordinates stay unambiguous whatever the system locale.
                string label = string.Format(CultureInfo.InvariantCulture, coordinateFormat, pt.X, pt.Y, pt.Z);

                WinColor? colour = null;
                // Both meta key spellings are tried and the first one found wins; the colour is
                // then converted through Eto to a GDI colour for the display pipeline.
                if (Pear.TryMeta<Colour>(pear, StandardNames.Display.Colour, out var g) ||
                    Pear.TryMeta(pear, StandardNames.Display.Color, out g))
                {
                    colour = g.ToEto().ToGdi();
                }

                displayLabels.Add(new(pt, label, colour));
            }
            // An empty array is stored too when there are no points; DisplayWires then draws
            // nothing, because it requires at least one label.
            access.CustomData.Set("Labels", displayLabels.ToArray());
        }

        public override void DisplayWires(DisplayPipeline pipeline, Guises guises, ref BoundingBox extents)
        {
            base.DisplayWires(pipeline, guises, ref extents);

            // The naked-edge guise colour is the fallback for labels that carry no colour meta of
            // their own.
            GuiseCurve guise = guises.Standard.FindAppropriateGuise(CurveKind.NakedEdge);

            WinColor fallbackWireColour = guise.Colour.ToGdi();
            WinColor? overrideWireColour = null;

            // While the component is selected, the selected-curve guise colour, if it has one,
            // overrides every label's colour, including per-point meta colours.
            if (Selected)
            {
                guise = guises.Selected.FindAppropriateGuise(CurveKind.Curve);
                if (guise.HasColour)
                    overrideWireColour = guise.Colour.ToGdi();
            }

            // State.Data can be null before any solution has run. Labels are drawn only when the
            // "Labels" entry exists and is non-empty, which also guarantees labels[0] exists for
            // the width measurement.
            FleetingCustomData customData = State.Data?.CustomData;
            if (customData is not null && customData.Get("Labels", out PointLabelDisplay[] labels) && labels.Length > 0)
                LayoutAndDrawLabels(pipeline, labels, overrideWireColour, fallbackWireColour);
        }

        void LayoutAndDrawLabels(
            DisplayPipeline pipeline,
            PointLabelDisplay[] labels,
            WinColor? overrideColour,
            WinColor fallbackColour)
        {
            // Font sizes.
            int fontSize = 4 + (int)(8f * pipeline.DpiScale);
            // At a DPI scale of 1 the font size is 4 + 8 = 12 and the spacing is (int)2.4 = 2; at
            // 1.5 they become 16 and 3.
            int fontSpacing = (int)(0.2f * fontSize);

            // Use a monospace font so we can measure label width once.
            string fontName = StandardFonts.Mono().FamilyName;
            // Only this first label's width feeds the clip frame; each label's own width is
            // measured again inside the loop to place its text.
            int labelWidth = pipeline.Measure2dText(labels[0].Label,
                                                    Point2d.Origin, false, 0.0, fontSize, fontName).Width;

            // Viewport rectangle used for text placement plus a clipping rectangle that
            // guarantees nothing is drawn off-screen left/right.
            ResolveFrames(pipeline, fontSize, labelWidth,
                          out Rectangle viewFrame, out Rectangle clipFrame, out int viewMiddle);

            // Buffers are created on first use with room for every label; if a later redraw has
            // more labels, they are grown to the new count when a slot runs out in the loop.
            _labelsLeft ??= new LabelData[labels.Length];
            _labelsRight ??= new LabelData[labels.Length];

            int leftCount = 0;
            int rightCount = 0;

            for (int i = 0; i < labels.Length; i++)
            {
                // Project to viewport space (client coordinates).
                Point point = ToPt(pipeline.Viewport.WorldToClient(labels[i].Point));

                // Cull points outside the clipping frame – avoids label overlaps at edges.
                if (!clipFrame.Contains(point))
                    continue;

                // Create destination label record.
                Rectangle rect = pipeline.Measure2dText(labels[i].Label,
                                                    Point2d.Origin, false, 0.0, fontSize, fontName);
                // Colour precedence: the selection colour first, then the point's own meta colour,
                // then the naked-edge fallback.
                LabelData data = new LabelData()
                {
                    Point = point,
                    LabelText = labels[i].Label,
                    LabelColour = overrideColour ?? labels[i].Color ?? fallbackColour,
                    LabelWidth = rect.Width,
                };

                // Points left of the middle of the viewframe get their label on the left side,
                // all others on the right side.
                if (point.X < viewMiddle)
                {
                    // Left-side text starts at the frame's left edge, and the line ends 2 pixels
                    // past the text's measured width. Text Y starts equal to the point's Y, so the
                    // line is horizontal until stacking moves it.
                    data.TextAnchor = new Point(viewFrame.Left, point.Y);
                    data.LineAnchor = new Point(viewFrame.Left + data.LabelWidth + 2, point.Y);

                    // Resize array, if needed.
                    if (_labelsLeft.Length <= leftCount)
                        Array.Resize(ref _labelsLeft, labels.Length);

                    _labelsLeft[leftCount++] = data;
                }
                else
                {
                    // Right-side text is right-aligned to the frame's right edge, and its line
                    // ends 2 pixels before the text begins.
                    data.TextAnchor = new Point(viewFrame.Right - data.LabelWidth, point.Y);
                    data.LineAnchor = new Point(viewFrame.Right - data.LabelWidth - 2, point.Y);

                    // Resize array, if needed.
                    if (_labelsRight.Length <= rightCount)
                        Array.Resize(ref _labelsRight, labels.Length);

                    _labelsRight[rightCount++] = data;
                }
            }

            // Display labels on left side.
            if (leftCount > 0)
            {
                // When we have more than one point, we assume labels are possibly 
                // stacked together and have to be separated.
                if (leftCount > 1)
                {
                    // Sorting by projected screen Y (see LabelData.CompareTo) orders labels top to
                    // bottom. StackLabels relies on this because it only pushes labels downward,
                    // and LiftLabels relies on it because it reads the first and last entries as
                    // top and bottom.
                    Array.Sort(_labelsLeft, 0, leftCount);
                    StackLabels(_labelsLeft, leftCount, fontSize, fontSpacing);
                    // Lifting recentres the pushed-down stack on its points; untangling then works
                    // on the final Y positions.
                    LiftLabels(_labelsLeft, leftCount, viewFrame);
                    DisentangleLabels(_labelsLeft, leftCount);
                }

                // Draw labels.
                DrawLabels(pipeline, _labelsLeft, leftCount, fontName, fontSize);
            }

            // Display labels on the right side.
            if (rightCount > 0)
            {
                // When we have more than one point, we assume labels are possibly 
                // stacked together and have to be separated.
                if (rightCount > 1)
                {
                    Array.Sort(_labelsRight, 0, rightCount);
                    StackLabels(_labelsRight, rightCount, fontSize, fontSpacing);
                    LiftLabels(_labelsRight, rightCount, viewFrame);
                    DisentangleLabels(_labelsRight, rightCount);
                }

                // Draw labels.
                DrawLabels(pipeline, _labelsRight, rightCount, fontName, fontSize);
            }
        }

        //--------------------------------------------------------------------
        // Helpers (private static).
        //--------------------------------------------------------------------

        static void ResolveFrames(
            DisplayPipeline pipeline,
            int fontSize,
            int labelWidth,
            out Rectangle viewFrame,
            out Rectangle clipFrame,
            out int viewMiddle)
        {
            // Example: viewport bounds (0,0)-(800,600) with font size 12 give a view frame of
            // (6,6)-(794,594); a label width of 60 then gives a clip frame of (66,6)-(734,594) and
            // a middle of 6 + 788/2 = 400.
            viewFrame = pipeline.Viewport.Bounds;
            viewFrame = Rectangle.FromLTRB(
                viewFrame.Left + (fontSize / 2),
                viewFrame.Top + (fontSize / 2),
                viewFrame.Right - (fontSize / 2),
                viewFrame.Bottom - (fontSize / 2));

            // Clip so that nothing enters the safety zone around the vertical edges.
            clipFrame = Rectangle.FromLTRB(
                viewFrame.Left + labelWidth,
                viewFrame.Top,
                viewFrame.Right - labelWidth,
                viewFrame.Bottom);

            // A point exactly at the middle goes to the right side, since the caller tests point.X
            // < viewMiddle.
            viewMiddle = viewFrame.Left + (viewFrame.Width / 2);
        }

        /// <summary>
        /// Pushes overlapping labels downwards so that text doesn’t collide.
        /// </summary>
        static void StackLabels(
            LabelData[] labels,
            int length,
            int fontSize,
            int fontSpacing)
        {
            // Track the lowest y coordinate that may be used before overlapping.
            int minY = -100;

            // Example with font size 12, spacing 2 and sorted Y values 100, 105, 130: the first
            // stays at 100, the second is pushed to 114, and the third stays at 130 because it is
            // already below the limit of 128.
            for (int i = 0; i < length; i++)
            {
                var data = labels[i];

                if (data.TextAnchor.Y < minY)
                {
                    // WithY moves both the text and the line anchor, so the connecting line slants
                    // from the unmoved point to the shifted text.
                    data = data.WithY(minY);
                    labels[i] = data;
                }

                // Advance by one text line plus requested spacing.
                minY = data.TextAnchor.Y + fontSize + fontSpacing;
            }
        }

        /// <summary>
        /// Shifts the whole stack vertically by the gap between the mean point Y and the mean
        /// line-anchor Y. The shift never exceeds the space left between the outermost label and
        /// the frame edge. Requires length &gt; 0 for the divisions and labels sorted top to
        /// bottom.
        /// </summary>
        static void LiftLabels(
            LabelData[] labels,
            int length,
            Rectangle frame)
        {
            // Average the Y coordinates of all points and of the anchored text.
            // The difference tells us how much the whole stack is displaced
            // and in which direction.
            long meanPoint = 0;
            long meanAnchor = 0;

            for (int i = 0; i < length; i++)
            {
                var data = labels[i];
                meanPoint += data.Point.Y;
                meanAnchor += data.LineAnchor.Y;
            }

            meanPoint /= length;
            meanAnchor /= length;

            // Screen Y grows downward. Example: points at 100, 105, 130 and anchors at 100, 114,
            // 130 give integer means 111 and 114 and a diff of -3, so every label moves up to 97,
            // 111 and 127, provided the top label has at least 3 pixels of room.
            int diff = (int)(meanPoint - meanAnchor);

            if (diff < 0) // Text is too low – move everything up.
            {
                int freespace = labels[0].TextAnchor.Y - frame.Top;
                diff = -Math.Min(-diff, freespace);
            }
            else if (diff > 0) // Text is too high – move everything down.
            {
                int freespace = frame.Bottom - labels[length - 1].TextAnchor.Y;
                diff = Math.Min(diff, freespace);
            }
            else return;

            // WithY keeps each text and line anchor on the same Y, so lifted labels stay level
            // with their line ends.
            for (int i = 0; i < length; i++)
            {
                int y = labels[i].TextAnchor.Y + diff;
                labels[i] = labels[i].WithY(y);
            }
        }

        /// <summary>
        /// Checks every point-to-anchor line against every other and swaps the Y positions of any
        /// two that cross. A swap can create new crossings, so passes repeat until a pass makes no
        /// change or 32 passes have run. Each label's text, colour and X anchors stay with its
        /// point.
        /// </summary>
        static void DisentangleLabels(LabelData[] array, int length)
        {
            // Repeat a small number of times to untangle crossing lines.
            for (int limit = 0; limit < 32; ++limit)
            {
                bool modified = false;

                for (int i = 0; i < length - 1; ++i)
                {
                    for (int j = i + 1; j < length; ++j)
                    {
                        // The array holds structs, so assigning through array[i] edits the stored
                        // element directly, which a local copy would not.
                        if (LinesIntersect(
                            array[i].Point, array[i].LineAnchor,
                            array[j].Point, array[j].LineAnchor))
                        {
                            // Swap anchor points vertically.
                            int l = array[i].LineAnchor.Y;
                            array[i].LineAnchor = new Point(
                                array[i].LineAnchor.X,
                                array[j].LineAnchor.Y);
                            array[j].LineAnchor = new Point(
                                array[j].LineAnchor.X,
                                l);

                            // Swap text positions as well.
                            int t = array[i].TextAnchor.Y;
                            array[i].TextAnchor = new Point(
                                array[i].TextAnchor.X,
                                array[j].TextAnchor.Y);
                            array[j].TextAnchor = new Point(
                                array[j].TextAnchor.X,
                                t);

                            modified = true;
                        }
                    }
                }

                if (!modified)
                    break;
            }
        }

        static void DrawLabels(
            DisplayPipeline pipeline,
            LabelData[] array,
            int length,
            string fontName,
            int fontSize)
        {
            for (int i = 0; i < length; ++i)
            {
                // Each label draws its line from the projected point to its line anchor, then its
                // text in the same colour.
                var data = array[i];

                // Draw the short line that connects the anchor point and text.
                pipeline.Draw2dLine(data.Point, data.LineAnchor,
                    data.LabelColour, 1f);

                // Render label text shifted up by half the font size.
                var anchor = new Point2d(
                    data.TextAnchor.X,
                    data.TextAnchor.Y - fontSize / 2);

                pipeline.Draw2dText(data.LabelText, data.LabelColour,
                    anchor, false, fontSize, fontName);
            }
        }
        /// <summary>
        /// Rounds the client-space projection to the nearest pixel so all layout works in integers.
        /// </summary>
        static Point ToPt(Point2d p2)
    => new Point((int)Math.Round(p2.X), (int)Math.Round(p2.Y));

        /// <summary>
        /// True only for a proper crossing, where each segment's endpoints lie strictly on opposite
        /// sides of the other's line; touching, shared endpoints or collinear overlap count as no
        /// intersection.
        /// </summary>
        static bool LinesIntersect(Point A, Point B, Point C, Point D)
        {
            // Classic segment intersection test using cross-products.
            int AB_C = Cross(C, D, A);
            int AB_D = Cross(C, D, B);
            int CD_A = Cross(A, B, C);
            int CD_B = Cross(A, B, D);

            return ((AB_C > 0 && AB_D < 0) || (AB_C < 0 && AB_D > 0)) &&
                   ((CD_A > 0 && CD_B < 0) || (CD_A < 0 && CD_B > 0));
        }

        /// <summary>
        /// Cross product of O→A and O→B: its sign tells which side of the line through O and A
        /// point B lies on, and it is zero when the three points are collinear.
        /// </summary>
        static int Cross(Point O, Point A, Point B)
            => ((A.X - O.X) * (B.Y - O.Y)) - ((A.Y - O.Y) * (B.X - O.X));

        /// <summary>
        /// Mutable layout record for one visible label in client pixels: Point is the projected
        /// world point, TextAnchor is where the text is drawn, and LineAnchor is where its
        /// connecting line ends beside the text.
        /// </summary>
        struct LabelData : IComparable, IComparable<LabelData>
        {
            public Point Point;
            public Point TextAnchor;
            public Point LineAnchor;
            public WinColor LabelColour;
            public string LabelText;
            public int LabelWidth;

            /// <summary>
            /// Returns a copy with the text and line anchors moved to the given Y; the anchors' X,
            /// the point, text, colour and width carry over.
            /// </summary>
            public LabelData WithY(int y) => new LabelData
            {
                Point = this.Point,
                TextAnchor = new Point(this.TextAnchor.X, y),
                LineAnchor = new Point(this.LineAnchor.X, y),
                LabelColour = this.LabelColour,
                LabelText = this.LabelText,
                LabelWidth = this.LabelWidth
            };

            public int CompareTo(object obj)
            {
                if (obj is LabelData ld)
                    return CompareTo(ld);
                return -1;
            }
            /// <summary>
            /// Ordering uses only the projected point's Y, and Array.Sort is not stable, so labels
            /// with equal Y have no guaranteed relative order.
            /// </summary>
            public int CompareTo(LabelData other)
                => this.Point.Y.CompareTo(other.Point.Y);
        }
    }
}
