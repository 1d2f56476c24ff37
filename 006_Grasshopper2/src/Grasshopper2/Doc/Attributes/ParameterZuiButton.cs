/*
 * Implements a small round button, tied to one side and one slot index of a component, that either
 * inserts or removes a parameter there. Move places the Pivot from the current bounds of the
 * component or of neighbouring parameters. Draw turns that pivot into the clickable Disc, whose
 * radius grows as Range falls, and Directions builds the text naming the slot. MouseEnter and
 * MouseLeave toggle a hover flag and start or erase the sparkle animations that Draw paints and
 * then prunes. Move has to run before Draw, because Draw reads Pivot, and Disc only holds a usable
 * hit zone after Draw.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Sparkles;

namespace Grasshopper2.Doc.Attributes
{
    /// <summary>
    /// Represents a parameter ZUI button.
    /// </summary>
    sealed class ParameterZuiButton
    {
        /// <summary>
        /// With both offsets at zero, pivots land exactly on parameter corners; changing them
        /// shifts every pivot except the empty-side cases, which use the component bounds without
        /// an offset.
        /// </summary>
        const int OffsetX = 0;
        const int OffsetY = 0;
        const int RadiusSmall = 3;
        const int RadiusLarge = 4;
        /// <summary>
        /// Distance below which the button starts to grow; at a Range of 0 the full extra unit of
        /// radius is added.
        /// </summary>
        const int RadiusRange = 8;
        /// <summary>
        /// Sparkles stay in these lists while they animate; DrawScratches drops each one once it
        /// reports it is no longer sparkling.
        /// </summary>
        readonly List<ScratchSparkle> _scratches = new();
        readonly List<PlussesSparkle> _plusses = new();

        /// <summary>
        /// Gets the index for this button.
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// Gets the side for this button.
        /// </summary>
        public Side Side { get; }

        /// <summary>
        /// Gets a value indicating whether this button adds a parameter (true) or removes one (false).
        /// </summary>
        public bool CreateParameter { get; }

        /// <summary>
        /// Gets a value indicating whether this button removes a parameter (true) or adds one (false).
        /// </summary>
        public bool RemoveParameter => !CreateParameter;

        /// <summary>
        /// Gets or sets the clickable zone of the button.
        /// </summary>
        public CircleF Disc { get; set; }

        /// <summary>
        /// Gets or sets the location of the button.
        /// </summary>
        public PointF Pivot { get; set; }

        /// <summary>
        /// Gets or sets the fade range of the button (set to NaN if fully solid).
        /// </summary>
        public float Range { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterZuiButton"/> class.
        /// </summary>
        public ParameterZuiButton(bool add, Side side, int index)
        {
            CreateParameter = add;
            Side = side;
            Index = index;
            // Pivot has no meaning until Move runs, and a NaN Range means Draw adds no proximity
            // growth.
            Pivot = PointF.Empty;
            Range = float.NaN;
        }

        /// <summary>
        /// Creates new button instances.
        /// </summary>
        public static ParameterZuiButton AddInput(int index)
        {
            // For add buttons Index is an insertion slot from 0 to the current count inclusive,
            // where the count itself means after the last parameter.
            return new ParameterZuiButton(true, Side.Input, index);
        }

        /// <summary>
        /// Creates new button instances.
        /// </summary>
        public static ParameterZuiButton AddOutput(int index)
        {
            return new ParameterZuiButton(true, Side.Output, index);
        }

        /// <summary>
        /// Creates new button instances.
        /// </summary>
        public static ParameterZuiButton RemoveInput(int index)
        {
            // For remove buttons Index must name an existing parameter, because Directions and
            // Move look it up directly.
            return new ParameterZuiButton(false, Side.Input, index);
        }

        /// <summary>
        /// Creates new button instances.
        /// </summary>
        public static ParameterZuiButton RemoveOutput(int index)
        {
            return new ParameterZuiButton(false, Side.Output, index);
        }

        /// <summary>
        /// Describes the function of an instance of this button.
        /// </summary>
        public string Directions(Grasshopper2.Components.Component component)
        {
            // Insert buttons have Index in 0..count, where count means after the last parameter;
            // remove buttons need an existing Index in 0..count-1. Index 0 on an empty side names
            // no neighbouring parameter.
            if (CreateParameter && Side == Side.Input)
            {
                // Example with inputs A, B, C: Index 0 gives "before the 'A' input", Index 2 gives
                // "between the 'B' and 'C' inputs", Index 3 gives "after the 'C' input".
                var maxInd = component.Parameters.InputCount;

                // The empty-side test comes first so that no Input(0) lookup happens when there
                // are no inputs.
                if (maxInd == 0)
                    return "as the first input";
                else if (Index == 0)
                    return "before the '" + component.Parameters.Input(0).DisplayName + "' input";
                else if (Index == maxInd)
                    return "after the '" + component.Parameters.Input(maxInd - 1).DisplayName + "' input";
                else
                    return "between the '" + component.Parameters.Input(Index - 1).DisplayName + "' and '" + component.Parameters.Input(Index).DisplayName + "' inputs";
            }
            else if (CreateParameter && Side == Side.Output)
            {
                var maxInd = component.Parameters.OutputCount;

                if (maxInd == 0)
                    return "as the first output";
                else if (Index == 0)
                    return "before the '" + component.Parameters.Output(0).DisplayName + "' output";
                else if (Index == maxInd)
                    return "after the '" + component.Parameters.Output(maxInd - 1).DisplayName + "' output";
                else
                    return "between the '" + component.Parameters.Output(Index - 1).DisplayName + "' and '" + component.Parameters.Output(Index).DisplayName + "' outputs";
            }
            else if (!CreateParameter && Side == Side.Input)
            {
                // Index is zero-based, so the ordinal is taken of Index + 1 and then lower-cased.
                return (Index + 1).ToEnglishOrdinal().ToLowerInvariant() + " input parameter '" + component.Parameters.Input(Index).DisplayName + "'";
            }
            else if (!CreateParameter && Side == Side.Output)
            {
                return (Index + 1).ToEnglishOrdinal().ToLowerInvariant() + " output parameter '" + component.Parameters.Output(Index).DisplayName + "'";
            }
            else
                throw new InvalidOperationException();
        }

        /// <summary>
        /// Moves this button into position based on its owning component's current layout.
        /// </summary>
        public void Move(Grasshopper2.Components.Component component)
        {
            if (Side == Side.Input)
            {
                if (CreateParameter)
                    MoveCreateInput(component);
                else
                    MoveRemoveInput(component);
            }
            else if (CreateParameter)
                MoveCreateOutput(component);
            else
                MoveRemoveOutput(component);
        }

        void MoveCreateInput(Grasshopper2.Components.Component component)
        {
            // A slot equal to the count means appending after the last input, or placing the first
            // input on an empty side.
            if (Index == component.Parameters.InputCount)
            {
                if (Index == 0)
                {
                    var b = component.Attributes.Bounds;
                    // With no inputs there is no neighbour, so the button sits at the middle of
                    // the component's left edge.
                    Pivot = b.MiddleLeft;
                }
                else
                {
                    // Appending: the button sits at the bottom-right corner of the current last
                    // input.
                    var b = component.Parameters.Input(Index - 1).Attributes.Bounds;
                    Pivot = b.BottomRight.Move(OffsetX, OffsetY);
                }
            }
            else
            {
                // Inserting: the top-right corner of the input now at Index, which is the seam
                // with the input above it.
                var b = component.Parameters.Input(Index).Attributes.Bounds;
                Pivot = b.TopRight.Move(OffsetX, OffsetY);
            }
        }

        void MoveRemoveInput(Grasshopper2.Components.Component component)
        {
            var b = component.Parameters.Input(Index).Attributes.Bounds;
            // The remove button is centred on the right edge of the input it removes.
            Pivot = b.MiddleRight.Move(OffsetX, OffsetY);
        }

        /// <summary>
        /// Mirrors MoveCreateInput for outputs, using the left-hand corners of output bounds and
        /// the middle of the component's right edge.
        /// </summary>
        void MoveCreateOutput(Grasshopper2.Components.Component component)
        {
            if (Index == component.Parameters.OutputCount)
            {
                if (Index == 0)
                {
                    var b = component.Attributes.Bounds;
                    Pivot = b.MiddleRight;
                }
                else
                {
                    var b = component.Parameters.Output(Index - 1).Attributes.Bounds;
                    Pivot = b.BottomLeft.Move(OffsetX, OffsetY);
                }
            }
            else
            {
                var b = component.Parameters.Output(Index).Attributes.Bounds;
                Pivot = b.TopLeft.Move(OffsetX, OffsetY);
            }
        }

        void MoveRemoveOutput(Grasshopper2.Components.Component component)
        {
            var b = component.Parameters.Output(Index).Attributes.Bounds;
            Pivot = b.MiddleLeft.Move(OffsetX, OffsetY);
        }

        /// <summary>
        /// Draws this button into the context.
        /// </summary>
        public void Draw(Grasshopper2.Eto.Drawing.Context context, Skin skin, Shade shade)
        {
            // The base radius scales with the skin's ZUI fade, so the button can shrink away as
            // that fade drops.
            var radius = RadiusSmall * skin.Fades.Zuis;
            if (!float.IsNaN(Range) && Range < RadiusRange)
            {
                var fade = RadiusRange - Range;
                // Example: Range 2 gives fade 6 and adds 6/8 = 0.75; at a Zuis fade of 1 the
                // radius becomes 3.75, up to 4 at Range 0.
                radius += 1f * fade / RadiusRange;
            }

            // Below one unit the button is neither drawn nor clickable, and its pending sparkles
            // are not drawn on that frame either.
            if (radius < 1f)
            {
                Disc = CircleF.Unset;
                return;
            }

            Disc = new CircleF(Pivot, radius);
            DrawScratches(context, skin, shade);

            // Stroke width is a third of the radius, so the glyph scales with the disc.
            using var pen = new Pen(shade.Apex, Disc.Radius / 3f);
            pen.LineCap = PenLineCap.Round;
            if (CreateParameter)
            {
                context.Graphics.FillCircle(shade.Text, Disc);
                // Two perpendicular strokes at 60% of the radius form a plus; the remove branch
                // draws only the horizontal one, a minus.
                context.Graphics.DrawLine(pen, Disc.PointIn(000f, 0.6f), Disc.PointIn(180f, 0.6f));
                context.Graphics.DrawLine(pen, Disc.PointIn(090f, 0.6f), Disc.PointIn(270f, 0.6f));
            }
            else
            {
                context.Graphics.FillCircle(shade.Text, Disc);
                context.Graphics.DrawLine(pen, Disc.PointIn(000f, 0.6f), Disc.PointIn(180f, 0.6f));
            }
        }

        void DrawScratches(Grasshopper2.Eto.Drawing.Context context, Skin skin, Shade shade)
        {
            // Iterating backwards keeps RemoveAt from skipping entries, and each sparkle is still
            // drawn on the frame where it stops.
            for (var i = _scratches.Count - 1; i >= 0; i--)
            {
                _scratches[i].Draw(context, OpenColor.Red7, 2f);

                if (!_scratches[i].Sparkling)
                    _scratches.RemoveAt(i);
            }

            for (var i = _plusses.Count - 1; i >= 0; i--)
            {
                _plusses[i].Draw(context, OpenColor.Cyan8, 2f);

                if (!_plusses[i].Sparkling)
                    _plusses.RemoveAt(i);
            }
        }

        /// <summary>
        /// Guards against repeated enter events, so each hover adds only one sparkle; MouseLeave
        /// clears it.
        /// </summary>
        bool _hover;
        public void MouseEnter(Grasshopper2.Components.Component owner)
        {
            if (_hover)
                return;
            _hover = true;

            if (CreateParameter)
                MouseEnterAdd(owner);
            else
                MouseEnterRemove(owner);
        }

        void MouseEnterAdd(Grasshopper2.Components.Component owner)
        {
            LineF line;
            // Slot 0 marks the top edge of the first parameter, or a 20-unit stub beside the
            // component when that side is empty; any other slot marks the bottom edge of the
            // parameter above it.
            if (Index == 0)
            {
                if (Side == Side.Input)
                {
                    if (owner.Parameters.InputCount == 0)
                        line = new LineF(owner.Attributes.Bounds.MiddleLeft.Move(-20, 0), owner.Attributes.Bounds.MiddleLeft);
                    else
                        line = owner.Parameters.Input(0).Attributes.Bounds.Edge(RectangleEdge.Top, true);
                }
                else
                {
                    if (owner.Parameters.OutputCount == 0)
                        line = new LineF(owner.Attributes.Bounds.MiddleRight, owner.Attributes.Bounds.MiddleRight.Move(-20, 0));
                    else
                        line = owner.Parameters.Output(0).Attributes.Bounds.Edge(RectangleEdge.Top, true);
                }
            }
            else
            {
                if (Side == Side.Input)
                    line = owner.Parameters.Input(Index - 1).Attributes.Bounds.Edge(RectangleEdge.Bottom, false);
                else
                    line = owner.Parameters.Output(Index - 1).Attributes.Bounds.Edge(RectangleEdge.Bottom, false);
            }

            // Negative extensions shorten the seam line by 2 units at each end.
            line = line.Extend(-2f, -2f);

            if (Side == Side.Input)
                line = new LineF(line.End, line.Start);

            _plusses.Add(new PlussesSparkle(line));
        }

        void MouseEnterRemove(Grasshopper2.Components.Component owner)
        {
            RectangleF r;
            if (Side == Side.Input)
                r = owner.Parameters.Input(Index).Attributes.Bounds;
            else
                r = owner.Parameters.Output(Index).Attributes.Bounds;

            // The sparkle is drawn 2 units inside the bounds of the parameter that would be
            // removed.
            r = r.AdjustSides(-2);
            _scratches.Add(new ScratchSparkle(r, Side == Side.Input, 5f));
        }

        public void MouseLeave()
        {
            if (!_hover)
                return;
            _hover = false;

            // Erase only asks sparkles to finish; they stay in the lists until DrawScratches finds
            // they have stopped.
            foreach (var sct in _scratches)
                sct.Erase();

            foreach (var pls in _plusses)
                pls.Erase();
        }
    }
}
