/*
 * Lays out a component on the canvas and routes pointer and key input to it. Layout first sizes
 * the central box from the icon or the wrapped name and the taller of the two parameter columns.
 * It then stacks the inputs to its left and the outputs to its right within that height, and
 * finally widens the overall Bounds to span them and adds a label strip underneath. The result is
 * cached until Invalidate clears the flag. The add/remove parameter buttons, which are rebuilt
 * while drawing, are hit-tested here for tooltips and mouse-down; every other input event goes to
 * overridable handlers that ignore it by default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.UI;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Primitives;
using Grasshopper.UI.Tooltip;
using Grasshopper.Components;
using Grasshopper.UI.Skinning;

namespace Grasshopper.Doc.Attributes
{
    /// <summary>
    /// Provides core drawing functionality and interaction for Grasshopper components.
    /// </summary>
    [GrasshopperIO.IoId("00000000-7F8D-414D-A22A-A287C2E2073F")]
    public partial class ComponentAttributes : Attributes<Component>, IResponsiveAttributes
    {
        /// <summary>
        /// Set once Layout has computed every box; Layout returns at once while it is set, so
        /// anything that changes sizes must call Invalidate first.
        /// </summary>
        private bool _validLayout;
        /// <summary>
        /// Vertical squash applied to label text height, both when reserving the label strip in
        /// LayoutBounds and when DrawLabel scales the text, so the strip and the drawn text agree.
        /// </summary>
        private const float LabelScale = 0.9f;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentAttributes"/> class.
        /// </summary>
        /// <param name="owner">Owning Grasshopper object.</param>
        public ComponentAttributes(Component owner)
          : base(owner)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Central boundary, excluding parameters.
        /// </summary>
        public RectangleF CentralBox { get; protected set; }
        /// <summary>
        /// Boundary of the label area beneath the <see cref="CentralBox"/>.
        /// </summary>
        public RectangleF LabelBox { get; protected set; }
        /// <summary>
        /// Boundary of the component content, either icon or name.
        /// </summary>
        public RectangleF ContentBox { get; protected set; }

        ResponsiveAttributesState IResponsiveAttributes.ResponsiveState { get; set; }

        #endregion

        /// <summary>
        /// Tooltips are resolved in priority order: a point outside the component gives false, then
        /// an add/remove button, then the first parameter whose bounds contain the point, then the
        /// base tooltip.
        /// </summary>
        public override bool ShowTooltipAt(PointF point)
        {
            if (!IsCoincident(point))
                return false;

            // Buttons are tested before parameters, so a button disc overlapping a parameter takes
            // the tooltip.
            var zui = ZuiButtonAt(point);
            if (zui != null)
            {
                // Any button that is not a create button is described as a removal.
                if (zui.CreateParameter)
                    Frame.Show(Grasshopper.UI.Icon.StandardIcons.Add(null), "Add Parameter", $"Add a new parameter {zui.Directions(Owner)}.", false, false);
                else
                    Frame.Show(Grasshopper.UI.Icon.StandardIcons.Delete(null), "Remove Parameter", $"Remove the {zui.Directions(Owner)}.", false, false);
                return true;
            }

            foreach (var param in Owner.Parameters)
            {
                if (param.Attributes.Bounds.Contains(point, 0.0f))
                    return param.Attributes.ShowTooltipAt(point);
            }

            return base.ShowTooltipAt(point);
        }

        /// <summary>
        /// Returns the first button whose disc contains the point, or null when there is no list or
        /// no hit.
        /// </summary>
        private ParameterZuiButton ZuiButtonAt(PointF point)
        {
            // UpdateVariableParameterUi replaces the list instead of editing it, so this local
            // reference iterates one stable list.
            var zuis = _buttons;
            if (zuis == null)
                return null;

            foreach (var zui in zuis)
            {
                if (zui.Disc.Contains(point))
                    return zui;
            }

            return null;
        }

        /// <summary>
        /// Only marks the cache stale; nothing is recomputed until the next Layout call.
        /// </summary>
        public override void Invalidate()
        {
            _validLayout = false;
        }

        /// <summary>
        /// The order is required: parameter placement reads CentralBox's height and edges, and
        /// LayoutBounds reads the parameter bounds placed just before it.
        /// </summary>
        public override void Layout(Shape shape)
        {
            if (_validLayout)
                return;

            var editor = Editor.Instance;
            // Times the layout when an editor exists; the matching Stop runs only on the path that
            // did real work.
            editor?.Canvas._layoutProcess.Start();

            LayoutCentralBox(shape.FontWord);
            LayoutInputParameters(shape.FontCode);
            LayoutOutputParameters(shape.FontCode);
            LayoutBounds(shape);
            _validLayout = true;

            editor?.Canvas._layoutProcess.Stop();
        }

        /// <summary>
        /// Shifts Bounds and CentralBox by the pivot delta, e.g. a pivot moving from (10,10) to
        /// (15,7) moves them by (5,-3), then invalidates so the next Layout rebuilds every box from
        /// the new pivot.
        /// </summary>
        protected override void PivotMoved(PointF oldPivot, PointF newPivot)
        {
            float dx = (newPivot.X - oldPivot.X);
            float dy = (newPivot.Y - oldPivot.Y);
            Bounds = Bounds.Move(dx, dy);
            CentralBox = CentralBox.Move(dx, dy);
            Invalidate();
        }

        /// <summary>
        /// Layout the central component box. The central component box is the area that contains the
        /// icon or name and is tall enough for the input/output parameters.
        /// </summary>
        /// <param name="font">Font to use for text measurement, if the Owner supports textual labels.</param>
        protected virtual void LayoutCentralBox(FontDescription font)
        {
            LayoutCentralBox(font, Owner.Parameters.InputCount, Owner.Parameters.OutputCount);
        }
        /// <summary>
        /// Height is the largest of 20 units per input, 20 per output and the padded content
        /// height; width is the padded content only, because parameters sit outside. Example: an
        /// icon with 3 inputs and 1 output gives H = max(60, 20, 28) = 60 and W = 28.
        /// </summary>
        protected void LayoutCentralBox(FontDescription font, int inputCount, int outputCount)
        {
            // Determine content size
            Size content = Owner.ResolveIconMode(Owner.IconMode) == MessageIconMode.Tile 
                ? IconModeSize() 
                : NameModeSize(font);

            int iPlugs = 20 * inputCount;
            int oPlugs = 20 * outputCount;

            // Pad content size.
            int cw = content.Width + 4;
            // Adds 2 units on each side around the content.
            int ch = content.Height + 4;

            int W = cw;

            // Height fits the input grips, the output grips and the content.
            int H = Maths.Max(iPlugs, oPlugs, ch);

            // Create the boundary.
            CentralBox = RectangleF.FromCenter(Pivot.ToPoint(), new SizeF(W, H));
            // ContentBox keeps the unpadded content size, centred inside CentralBox.
            ContentBox = RectangleF.FromCenter(CentralBox.Center, content);
        }
        // Fixed size of an icon
        private Size IconModeSize()
        {
            return new Size(24, 24);
        }
        // Dynamically sized based on lines of text
        private Size NameModeSize(FontDescription font)
        {
            // Falls back to Nomen.Name when the display name is empty or whitespace.
            string text = Owner.DisplayName;
            if (string.IsNullOrWhiteSpace(text))
                text = Owner.Nomen.Name;

            var etoFont = font.ToEtoFont();
            var lines = Prose.BreakIntoWords(text, etoFont, 100);
            // Each wrapped line is measured once; the widest line sets the width and the heights
            // stack.
            var bounds = lines.Convert(x => etoFont.MeasureString(x));

            float w = 0;
            for (int i = 0; i < bounds.Length; ++i)
                w = Math.Max(w, bounds[i].Width); // Becomes width.

            // Offsets are relative to ContentBox's top-left corner. Each line is centred
            // horizontally and shifted by 2 to match the padding, e.g. w = 60 and a 40-wide line
            // gives x = 10 + 2 = 12.
            var layoutLines = new (string, PointF)[lines.Length];
            float dy = 0.0f;
            for (int i = 0; i < lines.Length; ++i)
            {
                var relPos = new PointF((w - bounds[i].Width) / 2.0f/*<< centre the lines*/, dy);
                layoutLines[i] = (lines[i], relPos.Move(2.0f, 2.0f)); // Add in grip offsets too.
                dy += bounds[i].Height;
            }
            // Adds the font descent so the descenders of the last line fit inside the box.
            dy += etoFont.Descent;

            // Sizing also caches the line positions, so DrawName shows text only after Layout has
            // run in name mode.
            _nameLines = layoutLines;
            // Adds 4 units of padding and rounds up to whole units.
            return new SizeF(w + 4, dy + 4).Ceiling().ToSize();
        }
        private (string, PointF)[] _nameLines;

        /// <summary>
        /// Layout input parameters. This method is called by Layout just before LayoutOutputParameters.
        /// </summary>
        /// <param name="font">Font to use for layout.</param>
        protected virtual void LayoutInputParameters(FontDescription font)
        {
            LayoutInputParameters(font, Owner.Parameters.Inputs, Owner.Parameters.InputCount);
        }
        /// <summary>
        /// Each input gets an equal slice of CentralBox's height. Example: height 60 with 3 inputs
        /// gives step 20, rows starting at Top, Top+20 and Top+40, each with a 14-unit mode box
        /// centred on the row's middle.
        /// </summary>
        protected void LayoutInputParameters(FontDescription font, IEnumerable<IParameter> inputs, int inputCount)
        {
            // Also prevents dividing by zero when computing step.
            if (inputCount == 0) return; // No inputs
            float step = (float)CentralBox.Height / inputCount;

            // The x columns are shared by every input, so they are computed once before the loop.
            DetermineInputXCoordinates(font.ToEtoFont(), out int b0, out int b1, out int m0, out int m1, out int n0, out int n1);

            float y0 = (float)CentralBox.Top;
            float y1 = y0 + 0.5f * step;

            foreach (IParameter param in inputs)
            {
                var paramBounds = RectangleF.FromSides(b0, y0, b1, y0 + step);
                var nickBounds = RectangleF.FromSides(n0, y0, n1, y0 + step);
                var modeBounds = RectangleF.FromSides(m0, y1 - 7, m1, y1 + 7);

                // Parameters whose attributes are of another type keep whatever bounds they
                // already had.
                if (param.Attributes is InputParameterAttributes attrs)
                {
                    attrs.AssignBounds(paramBounds.Round());
                    attrs.ModeBox = modeBounds.Round();
                    attrs.NameBox = nickBounds.Round();
                }

                y0 += step;
                y1 += step;
            }
        }
        /// <summary>
        /// Layout output parameters. This method is called by Layout just after LayoutInputParameters.
        /// </summary>
        /// <param name="font">Font to use for layout.</param>
        protected virtual void LayoutOutputParameters(FontDescription font)
        {
            LayoutOutputParameters(font, Owner.Parameters.Outputs, Owner.Parameters.OutputCount);
        }
        /// <summary>
        /// Mirrors LayoutInputParameters on the right-hand side, using the output column positions.
        /// </summary>
        protected void LayoutOutputParameters(FontDescription font, IEnumerable<IParameter> outputs, int outputCount)
        {
            if (outputCount == 0) return; // No outputs.
            float step = (float)CentralBox.Height / outputCount;

            DetermineOutputXCoordinates(font.ToEtoFont(), out int b0, out int b1, out int m0, out int m1, out int n0, out int n1);

            float y0 = (float)CentralBox.Top;
            float y1 = y0 + 0.5f * step;

            foreach (IParameter param in outputs)
            {
                var paramBounds = RectangleF.FromSides(b0, y0, b1, y0 + step);
                var nickBounds = RectangleF.FromSides(n0, y0, n1, y0 + step);
                var modeBounds = RectangleF.FromSides(m0, y1 - 7, m1, y1 + 7);

                if (param.Attributes is OutputParameterAttributes attrs)
                {
                    attrs.AssignBounds(paramBounds.Round());
                    attrs.ModeBox = modeBounds.Round();
                    attrs.NameBox = nickBounds.Round();
                }

                y0 += step;
                y1 += step;
            }
        }

        /// <summary>
        /// Spans from the leftmost input edge to the rightmost output edge. Height runs from
        /// CentralBox's top to its bottom plus a strip at least shape.Thickness tall, grown to 0.9
        /// times the label height, e.g. thickness 6 and a 14-high label give 12.6.
        /// </summary>
        protected virtual void LayoutBounds(Shape shape)
        {
            float X0 = CentralBox.Left;
            float X1 = CentralBox.Right;
            float Y0 = CentralBox.Top;
            float Y1 = CentralBox.Bottom;

            foreach (var param in Owner.Parameters.Inputs)
                X0 = Math.Min(X0, param.Attributes.Bounds.Left);
            foreach (var param in Owner.Parameters.Outputs)
                X1 = Math.Max(X1, param.Attributes.Bounds.Right);

            float Th = shape.Thickness;
            string label = Owner.Label;
            if (label != null)
            {
                var font = StandardFonts.Sans(FontSize.Small);
                var size = font.MeasureString(label);
                Th = Math.Max(Th, LabelScale * size.Height);
            }

            Bounds = RectangleF.FromSides(X0, Y0, X1, Y1 + Th);
            LabelBox = RectangleF.FromSides(X0, Y1, X1, Y1 + Th);
        }
        /// <summary>
        /// Works leftwards from CentralBox.Left: a 4-unit gap, the name column, a 4-unit gap, the
        /// mode column and a 4-unit gap. Example: Left 100, names 30 and modes 14 give boundary1
        /// 100, name 66–96, mode 48–62 and boundary0 44; with no mode icons, the mode column
        /// collapses at 66 and boundary0 is 62.
        /// </summary>
        private void DetermineInputXCoordinates(Font font, out int boundary0, out int boundary1,
            out int mode0, out int mode1,
            out int name0, out int name1)
        {
            int modeWidth = DetermineMaximumModeWidth(Owner.Parameters.Inputs);
            int nickWidth = DetermineMaximumNameWidth(font, Owner.Parameters.Inputs, 10);

            boundary1 = (int)(CentralBox.Left);
            name1 = boundary1 - 4;
            name0 = name1 - nickWidth;

            if (modeWidth == 0)
            {
                mode1 = name0;
                mode0 = mode1;
            }
            else
            {
                mode1 = name0 - 4;
                mode0 = mode1 - modeWidth;
            }
            boundary0 = mode0 - 4;
        }
        /// <summary>
        /// Mirror of the input case, working rightwards from CentralBox.Right.
        /// </summary>
        private void DetermineOutputXCoordinates(Font font, out int boundary0, out int boundary1,
            out int mode0, out int mode1,
            out int name0, out int name1)
        {
            int modeWidth = DetermineMaximumModeWidth(Owner.Parameters.Outputs);
            int nickWidth = DetermineMaximumNameWidth(font, Owner.Parameters.Outputs, 10);
            boundary0 = (int)(CentralBox.Right);

            name0 = boundary0 + 4;
            name1 = name0 + nickWidth;
            if (modeWidth == 0)
            {
                mode0 = name1;
                mode1 = mode0;
            }
            else
            {
                mode0 = name1 + 4;
                mode1 = mode0 + modeWidth;
            }
            boundary1 = mode1 + 4;
        }
        /// <summary>
        /// Takes the widest non-empty display name and rounds it up to a multiple of the unit, e.g.
        /// 23.2 becomes 24 and then 30; a width of zero stays zero, so nameless parameters take no
        /// column.
        /// </summary>
        private static int DetermineMaximumNameWidth(Font font, IEnumerable<IParameter> parameters, int roundingUnit = 10)
        {
            float val = 0.0f;
            foreach (var param in parameters)
            {
                string text = param.DisplayName;
                if (string.IsNullOrEmpty(text))
                    continue;

                val = Math.Max(val, font.MeasureString(text).Width);
            }

            val = (float)Math.Ceiling(val);
            if (val.Equals(0.0f))
                return (int)val;

            return roundingUnit * (int)Math.Ceiling(val / roundingUnit);
        }
        /// <summary>
        /// Allows 14 units per icon plus 2 between neighbours, e.g. 3 icons give 42 + 4 = 46; no
        /// icons gives 0, which collapses the mode column.
        /// </summary>
        private static int DetermineMaximumModeWidth(IEnumerable<IParameter> parameters)
        {
            int len = 0;
            foreach (var param in parameters)
            {
                var icons = param.ModeIcons;
                if (!icons.IsNullOrEmpty())
                    len = Math.Max(len, icons.Length);
            }

            int modeWidth = len * 14;
            if (len > 1) 
                modeWidth += 2 * (len - 1); // Do add in padding.

            return modeWidth;
        }

        #region Input Experience Touch
        /// <summary>
        /// Only a primary click on a button edits parameters; a create button is tried before a
        /// removal. Adding a row moves the pivot up 10, half the 20-unit row, so when rows set the
        /// height the bottom edge stays put; removing moves it down 10.
        /// </summary>
        Response IResponsiveAttributes.RespondToMouseDown(MouseEventArgs args)
        {
            if (args.Buttons == MouseButtons.Primary)
            {
                var zui = ZuiButtonAt(args.Location);
                if (zui != null)
                {
                    if (zui.CreateParameter && Owner.CanCreateParameter(zui.Side, zui.Index))
                    {
                        Owner.DoCreateParameter(zui.Side, zui.Index);
                        Owner.VariableParameterMaintenance();
                        Pivot = Pivot.Move(0.0f, -10.0f);
                    }
                    else if (zui.RemoveParameter && Owner.CanRemoveParameter(zui.Side, zui.Index))
                    {
                        Owner.DoRemoveParameter(zui.Side, zui.Index);
                        Owner.VariableParameterMaintenance();
                        Pivot = Pivot.Move(0.0f, 10.0f);
                    }

                    // Runs for any button hit, even when the Can* check refused the edit, and the
                    // click is still reported as handled.
                    Invalidate();
                    Owner.Document?.Solution.Start();
                    return Response.Handled;
                }
            }

            // Other mouse buttons and misses fall through to the overridable handler.
            return HandleMouseDown(args);
        }
        protected virtual Response HandleMouseDown(MouseEventArgs e)
        {
            return Response.Ignored;
        }

        /// <summary>
        /// This and the remaining interface methods forward straight to virtual handlers whose
        /// defaults return Ignored.
        /// </summary>
        Response IResponsiveAttributes.RespondToMouseMove(MouseEventArgs args)
        {
            return HandleMouseMove(args);
        }
        protected virtual Response HandleMouseMove(MouseEventArgs e)
        {
            return Response.Ignored;
        }

        Response IResponsiveAttributes.RespondToMouseUp(MouseEventArgs args)
        {
            return HandleMouseUp(args);
        }
        protected virtual Response HandleMouseUp(MouseEventArgs e)
        {
            return Response.Ignored;
        }

        Response IResponsiveAttributes.RespondToMouseSingleClick(MouseEventArgs args)
        {
            return HandleSingleClick(args);
        }
        protected virtual Response HandleSingleClick(MouseEventArgs args) 
        {
            return Response.Ignored;
        }

        Response IResponsiveAttributes.RespondToMouseDoubleClick(MouseEventArgs args)
        {
            return HandleDoubleClick(args);
        }
        protected virtual Response HandleDoubleClick(MouseEventArgs args) 
        {
            return Response.Ignored;
        }

        Response IResponsiveAttributes.RespondToKeyDown(KeyEventArgs args)
        {
            return HandleKeyDown(args);
        }
        protected virtual Response HandleKeyDown(KeyEventArgs args)
        {
            return Response.Ignored;
        }

        Response IResponsiveAttributes.RespondToKeyUp(KeyEventArgs args)
        {
            return HandleKeyUp(args);
        }
        protected virtual Response HandleKeyUp(KeyEventArgs args)
        {
            return Response.Ignored;
        }
        #endregion
    }
}
