/*
 * Shows a data tree as a vertical list of ValueEntry rows on a FlexControl and handles the mouse
 * over them. The constructor flattens the tree, then hooks up the mouse and draw events. The
 * handlers share _entries, which all of them read or change, and a drag state with three values. A
 * primary press is tried in order against pick areas, edit areas, selection and drag areas, and a
 * drag armed by the press starts on the next move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Eto.Drawing;
using Grasshopper.UI.Flex;

using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;

namespace Grasshopper.UI
{
    /// <summary>
    /// This is a poc for a number grid with fancy styling, pick areas, edit areas, etc.
    /// </summary>
    public class ValueEntryForm : Form
    {
		private readonly FlexControl _control;

		public ValueEntryForm(ITree tree)
        {
            OriginalTree = tree;

            _entries = ToList(tree);
			_control = CreateList();
			Content = _control;
		}

		private static List<ValueEntry> ToList(ITree tree)
		{
			// For each path the list gets a row for the path, one row per item, and a closing row
			// built from the tree type's assistant. Empty items, and items whose type has no
			// assistant of its own, fall back to that tree-level assistant.
			var ta = TypeAssistantServer.FindByType(tree.Type);

			var l = new List<ValueEntry>();
			for (var i = 0; i < tree.PathCount; i++)
			{
				l.Add(ValueEntry.Create(tree.Paths[i]));

				foreach (var item in tree.Twigs[i].Pears)
				{
					if (item.IsEmpty)
						l.Add(ValueEntry.Create(item, ta));
					else
						l.Add(ValueEntry.Create(item, TypeAssistantServer.FindByType(item.Type) ?? ta));
				}

				l.Add(ValueEntry.Create(ta));
			}

			return l;
		}

		private FlexControl CreateList()
		{
			var c = new FlexControl
			{
                AllowPan = false,
                AllowZoom = false
			};

			c.MouseMove += MouseMoveHandler;
			c.MouseLeave += MouseLeaveHandler;
			c.MouseDown += MouseDownHandler;
			c.MouseUp += MouseUpHandler;
			c.Draw += DrawHandler;

			return c;
		}

		/// <summary>
		/// 0 = Normal;
		/// 1 = Drag armed;
		/// 2 = Dragging.
		/// </summary>
		private int _dragMode = 0;

		private PointF _dragPoint;
		private SizeF _dragOffset;

		private void MouseMoveHandler(object sender, MouseEventArgs e)
		{
			// An armed drag starts on the first move with only the primary button held. The start
			// point moves to this location, so the offset is measured from here, not from the
			// press.
			if (_dragMode == 1 && e.Buttons == MouseButtons.Primary)
			{
				_dragPoint = e.Location;
				_dragOffset = SizeF.Empty;
				_dragMode = 2;
			}

			if (_dragMode == 2)
			{
				// Any button state other than primary alone ends the drag and clears every
				// Dragging flag.
				if (e.Buttons != MouseButtons.Primary)
				{
					_dragMode = 0;
					_dragPoint = PointF.Empty;
					_dragOffset = SizeF.Empty;
					foreach (var item in _entries)
						item.Dragging = false;
				}
				else
				{
					_dragOffset = _dragPoint.SizeTo(e.Location);
				}
				Invalidate();
				return;
			}

			// Hover is only tracked while no button is held.
			if (e.Buttons == MouseButtons.None)
			{
				foreach (var a in _entries)
					a.PickHover = a.HasPickArea && a.PickBounds.Contains(e.Location);
			}
		}

		private void MouseLeaveHandler(object sender, MouseEventArgs e)
		{
			// Leaving the control cancels any drag and every hover.
			_dragMode = 0;
			_dragPoint = PointF.Empty;
			_dragOffset = SizeF.Empty;
			foreach (var a in _entries)
			{
				a.PickHover = false;
				a.Dragging = false;
			}
		}

		private void MouseDownHandler(object sender, MouseEventArgs e)
		{
            Invalidate();

			RectangleF rc;
			
			// A press on a pick area is consumed and only clears that entry's hover.
			if (e.Buttons == MouseButtons.Primary)
			{
				foreach (var a in _entries)
				{
					if (!a.HasPickArea)
						continue;
					rc = a.PickBounds;
					if (rc.Contains(e.Location))
					{
						a.PickHover = false;
						return;
					}
				}
			}

			// A press in an edit area is also consumed, before any selection change.
			if (e.Buttons == MouseButtons.Primary)
			{
				foreach (var a in _entries)
				{
					rc = a.Bounds;
					if (rc.Contains(e.Location) && a.HasEditArea)
					{
						rc = a.EditBounds;
						if (rc.Contains(e.Location))
						{
							return;
						}
					}
				}
			}

			if (e.Buttons == MouseButtons.Primary)
			{
				foreach (var a in _entries)
				{
					rc = a.Bounds;
					if (rc.Contains(e.Location))
					{
						// Promote selects just this entry unless it is already selected, which
						// keeps a multi-selection intact for dragging. Promote and Include go on
						// to the drag check; Exclude and Inverse end handling here.
						switch (KeyboardExtensionMethods.SelectionMode(this))
						{
							case Grasshopper.Extensions.SelectionMode.Promote:
								if (!a.Selected)
								{
									foreach (var b in _entries)
										b.Selected = (ReferenceEquals(b, a));
								}
								break;
							case Grasshopper.Extensions.SelectionMode.Include:
								a.Selected = true;
								break;
							case Grasshopper.Extensions.SelectionMode.Exclude:
								a.Selected = false;
								return;
							case Grasshopper.Extensions.SelectionMode.Inverse:
								a.Selected = !a.Selected;
								return;
						}
					}
				}
			}

			if (e.Buttons == MouseButtons.Primary)
			{
				foreach (var a in _entries)
				{
					rc = a.Bounds;
					if (rc.Contains(e.Location) && a.HasDragArea)
					{
						rc = a.DragBounds;
						if (rc.Contains(e.Location))
						{
							// Every selected entry joins the drag along with the pressed one, but
							// the drag stays armed until the mouse moves.
							foreach (var b in _entries)
								b.Dragging = b.Selected;
							a.Dragging = true;
							_dragMode = 1;
							_dragPoint = e.Location;
							_dragOffset = SizeF.Empty;
							return;
						}
					}
				}
			}
		}

		private void MouseUpHandler(object sender, MouseEventArgs e)
		{
		}

		private void DrawHandler(object sender, ControlDrawEventArgs e)
		{
			// Resting rows are drawn first, then dragged rows on top. Each dragged row is moved by
			// the drag offset and then restored, so its stored bounds never change.
			foreach (var entry in _entries)
			{
				if (entry.Dragging)
					continue;
				entry.Draw(e.Graphics.ControlContext);
			}

			foreach (var entry in _entries)
			{
				if (!entry.Dragging)
					continue;
				var oldpos = entry.Bounds;
				entry.Bounds = oldpos.Move(_dragOffset.Width, _dragOffset.Height);
				entry.Draw(e.Graphics.ControlContext);
				entry.Bounds = oldpos;
			}

			// Draws a line from the drag start to the current offset point; once a drag ends, both
			// ends are the empty point.
			e.Graphics.Control.DrawLine(Colors.Black, _dragPoint, _dragPoint + _dragOffset);
		}

		private readonly List<ValueEntry> _entries =  new List<ValueEntry>();

		public ITree OriginalTree { get; }
		public ITree ModifiedTree => OriginalTree;
	}
}
