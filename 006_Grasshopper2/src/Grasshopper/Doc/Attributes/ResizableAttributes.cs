/*
 * Gives a document object's attributes a size that the user can drag within fixed minimum and
 * maximum bounds, and keeps that size on the owner. The size is stored in the owner's custom
 * values under "Attr.Size", so the constructor restores it and every change writes it back, and
 * Bounds is rebuilt from Pivot and that size. A primary-button drag goes through the mouse
 * handlers in order: mouse down starts a ResizingFrame and an undo action, each move applies the
 * frame's resized rectangle, and mouse up files the undo record with the document and clears both.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.UI;
using Grasshopper.UI.Flex;
using Grasshopper.Undo;
using Grasshopper.Undo.Actions;
using SizeF = Eto.Drawing.SizeF;
using Grasshopper.UI.Skinning;
using Grasshopper.Extensions;

namespace Grasshopper.Doc.Attributes
{
    public abstract class ResizableAttributes<T> : Attributes<T>, IResizableAttributes, ICursorAwareAttributes, IResponsiveAttributes
      where T : IDocumentObject
    {
        /// <summary>
        /// Width of the grab band along each resizable edge, used both to choose the cursor and to
        /// start a drag.
        /// </summary>
        public const int EdgeSize = 6;

        protected ResizableAttributes(T owner, SizeF minimumSize, SizeF maximumSize) : base(owner)
        {
            // Min and Max put the two bounds in order, so arguments passed the wrong way round
            // still give a usable range.
            MinimumSize = Maths.Min(minimumSize, maximumSize);
            MaximumSize = Maths.Max(minimumSize, maximumSize);

            // The fallback size is 240x120 pulled into range; with a minimum of 300x200 and a
            // maximum of 500x400 it becomes 300x200.
            var defaultSize = new SizeF(240, 120);
            defaultSize = Maths.Max(defaultSize, MinimumSize);
            defaultSize = Maths.Min(defaultSize, MaximumSize);

            // A stored size wins over the default, but it still goes through the Size setter, so
            // it is clamped and written back.
            Size = owner.CustomValues.Get("Attr.Size", defaultSize);
        }

        protected override void PivotMoved(PointF oldPivot, PointF newPivot)
        {
            // Bounds keeps the current size and takes the new pivot as its corner.
            Bounds = new RectangleF(Pivot, _size);
            Invalidate();
        }

        private SizeF _size;
        public SizeF Size
        {
            get => _size;
            set
            {
                // Clamping comes before the equality test, so a value that clamps to the current
                // size counts as no change and nothing is stored or invalidated.
                value = Maths.Max(value, MinimumSize);
                value = Maths.Min(value, MaximumSize);
                if (_size == value)
                    return;

                _size = value;
                Owner.CustomValues.Set("Attr.Size", value);
                Bounds = new RectangleF(Pivot, _size);

                Invalidate();
            }
        }

        public SizeF MinimumSize { get; }

        public SizeF MaximumSize { get; }

        public override void Invalidate()
        {

        }

        public override void Layout(Shape shape)
        {

        }

        private ResizingFrame _resizer;
        private Grasshopper.Undo.Action _resizeUndo;

        /// <summary>
        /// Returns null outside Bounds so that something else can choose the cursor; inside,
        /// ResizingFrame picks the cursor for the edge under the point.
        /// </summary>
        Cursor ICursorAwareAttributes.CursorAt(PointF point)
        {
            if (Bounds.Contains(point, 0.5f))
            {
                var resizer = new ResizingFrame(Bounds, MinimumSize, MaximumSize);
                var edges = new Padding(EdgeSize);

                // A dimension whose minimum equals its maximum can't change, so its edges get zero
                // width and never offer a resize.
                if (MinimumSize.Height == MaximumSize.Height)
                    edges.Top = edges.Bottom = 0;

                if (MinimumSize.Width == MaximumSize.Width)
                    edges.Left = edges.Right = 0;
                
                return resizer.CursorAt(point, edges);
            }

            return null;
        }

        public bool IsInterruptable => true;

        public ResponsiveAttributesState ResponsiveState { get; set; }

        public virtual Response RespondToMouseDown(MouseEventArgs args)
        {
            if (args.Buttons == MouseButtons.Primary)
            {
                var resizer = new ResizingFrame(Bounds, MinimumSize, MaximumSize);
                var edges = new Padding(EdgeSize);

                if (MinimumSize.Height == MaximumSize.Height)
                    edges.Top = edges.Bottom = 0;

                if (MinimumSize.Width == MaximumSize.Width)
                    edges.Left = edges.Right = 0;

                // Begin fails when the press is not on an active edge; the drag is then not
                // captured and any earlier resizer is dropped.
                if (resizer.Begin(args.Location, edges))
                {
                    _resizer = resizer;
                    // The undo action is created here, before this drag changes the size.
                    _resizeUndo = new ResizeAction((IDocumentObject) Owner);
                    return Response.Capture;
                }

                _resizer = null;
            }

            return Response.Ignored;
        }

        public virtual Response RespondToMouseMove(MouseEventArgs args)
        {
            if (args.Buttons == MouseButtons.Primary)
            {
                var resizer = _resizer;
                // Moves with no drag started, or that the frame rejects, are ignored.
                if (resizer != null && resizer.Continue(args.Location))
                {
                    // Location is applied as well as size, because the resized rectangle may start
                    // at a different point than the old one.
                    Pivot = resizer.Resized.Location;
                    Size = resizer.Resized.Size;
                    return Response.Handled;
                }
            }

            return Response.Ignored;
        }

        public virtual Response RespondToMouseUp(MouseEventArgs args)
        {
            if (args.Buttons == MouseButtons.Primary && _resizer != null) // Primary: not held, mouse up.
            {
                // With no document the undo record is dropped, but the drag still ends and capture
                // is released.
                Owner.Document?.Undo.Do(("Resize", Owner.Nomen.Name), _resizeUndo);
                _resizeUndo = null;
                _resizer = null;
                return Response.Release;
            }

            return Response.Ignored;
        }

        public virtual Response RespondToMouseSingleClick(MouseEventArgs args) => Response.Ignored;

        public virtual Response RespondToMouseDoubleClick(MouseEventArgs args) => Response.Ignored;

        public virtual Response RespondToKeyDown(KeyEventArgs args) => Response.Ignored;

        public virtual Response RespondToKeyUp(KeyEventArgs args) => Response.Ignored;
    }
}
