/*
 * Moves the selected document objects as the mouse drags or, while copy mode is on, leaves them in
 * place, paints ghost outlines at the drag offset and duplicates through a DocumentIO copy and
 * paste on release. The constructor records each draggable object's id, pivot and aggregate bounds
 * once. Every later position is those starting pivots plus one shared offset, so repeated drag
 * events never build on each other. The nested responder turns mouse and key events into that
 * offset, applying snapping and Shift locking around the object under the anchor. Mouse-up records
 * a move or copy undo; Escape restores the recorded pivots without undo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.UI.Flex;
using Grasshopper2.Doc;
using Grasshopper2.Undo;
using Grasshopper2;
using Grasshopper2.Undo.Actions;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.SpecialObjects;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.UI.Canvas
{
	public sealed class ObjectDragInteraction : IResponsive
	{
		/// <summary>
		/// Parallel arrays: entry i of _guids, _pivots and _bounds describes the same object,
		/// captured at drag start and never updated during the drag.
		/// </summary>
		private readonly Guid[] _guids;
		private readonly PointF[] _pivots;
		private readonly RectangleF[] _bounds;
		/// <summary>
		/// Index of the last recorded object whose bounds contain the anchor; stays -1 when none
		/// does, and then MouseDrag skips snapping entirely.
		/// </summary>
		private readonly int _primaryIndex;
		/// <summary>
		/// Holds one PivotAction per dragged object, built before any pivot changes; it reaches the
		/// undo system only when a move is committed on mouse-up.
		/// </summary>
		private readonly ActionList _actionsDrag;
		private SnappingConstraints _snapConstraints;
		private bool _copyMode;
		/// <summary>
		/// Current displacement from FirstPoint after snapping and axis locking; shared by the move
		/// loop, ApplyOffsetToOriginals, the ghost preview and clone placement.
		/// </summary>
		private SizeF _offset;

		public IFlexControl Control { get; }

		public ObjectDragInteraction(IFlexControl control, Document document, PointF anchor)
		{
			Control    = control ?? throw new ArgumentNullException(nameof(control));
			// This only seeds the flag; MouseDrag re-reads the Shift state on every event.
			Responder  = new DragResponsive(this) { Orthogonal = Keyboard.Modifiers == Keys.Shift } ;
			FirstPoint = anchor;
			LastPoint  = anchor;
			Document   = document ?? throw new ArgumentNullException(nameof(document));

			var idcounter = new List<Guid>();
			var pivots    = new List<PointF>();
			var bounds    = new List<RectangleF>();
			_actionsDrag  = new ActionList();
			_primaryIndex = -1;

			foreach (var obj in DraggableObjects(document))
			{
				// DraggableObjects can yield an object more than once, for example a pin reached
				// through two selected items, so only the first occurrence is recorded and gets a
				// PivotAction.
				if (!idcounter.Contains(obj.InstanceId))
				{
					idcounter.Add(obj.InstanceId);
					pivots.Add(obj.Attributes.Pivot);
					bounds.Add(obj.Attributes.AggregateBounds);
					_actionsDrag.Add(new PivotAction(obj));

					// Example: the anchor lies inside the bounds of the second unique object, so
					// Count is 2 and _primaryIndex becomes 1.
					if (bounds.Last().Contains(anchor))
					{
						_primaryIndex = idcounter.Count - 1;
					}
				}
			}

			_guids   = idcounter.ToArray();
			_pivots  = pivots.ToArray();
			_bounds  = bounds.ToArray();
			// Must come after _guids is filled, because the moving-mode filter is built from it.
			RebuildSnapConstraints();
		}

		private void RebuildSnapConstraints()
		{
			// In copy mode the originals stay where they were, so no filter is passed; while
			// moving, the dragged ids are passed as the filter.
			if (_copyMode)
			{
				_snapConstraints = SnappingConstraints.CreateFromDocument(Document, includeSelected: true, includeUnselected: true, null);
			}
			else
			{
				_snapConstraints = SnappingConstraints.CreateFromDocument(Document, includeSelected: true, includeUnselected: true, filter: new HashSet<Guid>(_guids));
			}
		}

		/// <summary>
		/// Expands each selected object into the objects that actually move.
		/// </summary>
		private static IEnumerable<IDocumentObject> DraggableObjects(Document document)
		{
			foreach (var thing in document.Objects.SelectedObjects)
			{
				foreach (var item in DraggableObjects(document, thing))
				{
					yield return item;
				}
			}
		}

		private static IEnumerable<IDocumentObject> DraggableObjects(Document document, IDocumentObject obj)
		{
			// A pin whose target is found is replaced by that target's expansion; a pin without a
			// found target is yielded here and again by the else branch below, which the
			// constructor's duplicate check absorbs.
			if (obj is IPin pin)
			{
				if (pin.PinningTarget != Guid.Empty)
				{
					var fixed_pin = document.Objects.Find(pin.PinningTarget);
					if (fixed_pin != null)
					{
						foreach (var item in DraggableObjects(document, fixed_pin))
						{
							yield return item;
						}
						yield break;
					}
				}

				yield return obj;
			}

			// Groups are flattened recursively, so nested groups give their members rather than
			// themselves; an empty group yields itself so it can still be moved.
			if (obj is GroupObject group)
			{
				var groupedObjectCount = 0;
				foreach (var item in group.Content)
				{
					groupedObjectCount++;
					if (item is GroupObject subGroup)
					{
						foreach (var subItem in DraggableObjects(document, subGroup))
						{
							yield return subItem;
						}
					}
					else
					{
						yield return item;
					}
				}

				if (groupedObjectCount <= 0)
				{
					yield return group;
				}
			}
			else
			{
				yield return obj;
			}
		}

		public int Count => _guids.Length;

		public PointF FirstPoint { get; }

		private PointF LastPoint { get; set; }

		public Document Document { get; }

		private void AddDragUndoActions()
		{
			// Compares raw pointer positions, not the snapped offset; a drag back to its start
			// records nothing, and Count of 0 records nothing either.
			if (FirstPoint != LastPoint)
			{
				if (Count == 1)
				{
					Document.Undo.Do(("Move", "Object"), _actionsDrag);
				}
				else if (Count > 1)
				{
					Document.Undo.Do(("Move", "Objects"), _actionsDrag);
				}
			}
		}

		/// <summary>
		/// Applies the drag offset directly to the original objects (non-copy mode).
		/// </summary>
		private void ApplyOffsetToOriginals()
		{
			for (int i = 0; i < Count; i++)
			{
				// Objects no longer found in the document are skipped.
				var obj = Document.Objects.Find(_guids[i]);
				if (obj is not null)
				{
					obj.Attributes.Pivot = _pivots[i] + _offset;
				}
			}
		}

		/// <summary>
		/// Restores the originals to their pre-drag positions (used when switching to copy mode).
		/// </summary>
		private void RestoreOriginals()
		{
			for (int i = 0; i < Count; i++)
			{
				var obj = Document.Objects.Find(_guids[i]);
				if (obj is not null)
				{
					obj.Attributes.Pivot = _pivots[i];
				}
			}
		}

		/// <summary>
		/// Performs the actual copy operation: duplicates the selected objects
		/// and places them at the offset position.
		/// </summary>
		private void PerformCopy()
		{
			// Copies the selection through a separate DocumentIO; if copy, paste or the pasted
			// document fails or is empty, the method returns without any undo or change.
			var clipboard = new DocumentIO(Document, trackFiles: false, reportErrors: false);

			if (!clipboard.Copy(ClipboardKind.Instance))
				return;

			if (!clipboard.Paste(ClipboardKind.Instance))
				return;

			var cloneDoc = clipboard.Document;

			if (cloneDoc is null || cloneDoc.Objects.Count == 0)
				return;

			// Assign fresh Guids to all pasted objects
			cloneDoc.Objects.ChangeAllIds();

			// Position the cloned objects at the offset location
			foreach (var obj in cloneDoc.Objects.Forwards)
			{
				// Each clone is laid out and then shifted by the final offset, so it lands where
				// the ghost preview was drawn.
				obj.SetCreationInfo();
				obj.Attributes.Layout(Shape.Default);
				obj.Attributes.Move(_offset.Width, _offset.Height);
			}

			// Build undo actions
			var actionsCopy = new ActionList();
			// The undo list is filled before Absorb, which also receives it.
			foreach (var obj in cloneDoc.Objects.Forwards)
			{
				actionsCopy.Add(new CreateObjectAction(obj));
			}

			// Deselect current objects, absorb clones with selection
			Document.Methods.DeselectAll();
			cloneDoc.Methods.SelectAll();

			int absorbedCount = Document.Objects.Absorb(cloneDoc.Objects, reinstateInputs: false, reinstateOutputs: false, actionsCopy);

			if (absorbedCount == 0)
				return;

			// The undo label follows the absorbed count, so zero absorbed objects records nothing
			// and skips autosave and solving.
			if (absorbedCount == 1)
				Document.Undo.Do(("Copy", "Object"), actionsCopy);
			else
				Document.Undo.Do(("Copy", "Objects"), actionsCopy);

			Document.File.AutoSave(AutoSaveReason.WireAdded | AutoSaveReason.ObjectAdded);
			Document.Solution.Start(SolutionMode.Regular);
		}

		public Responses Responder { get; }

		private sealed class DragResponsive : Responses
		{
			private readonly ObjectDragInteraction Owner;
			/// <summary>
			/// Seeded from the current Alt state so an Alt already held when the drag starts cannot
			/// toggle copy mode until it is released and pressed again.
			/// </summary>
			private bool _altWasDown = FlexControl.AltKeyDown;

			public DragResponsive(ObjectDragInteraction owner)
				: base(CoordinateSystem.Control)
			{
				Owner = owner;
				// The preview hook is attached on focus; losing focus removes it and clears both
				// snap guides.
				GotFocus += (_, __) => Editor.Instance.Canvas.AfterPaintObjects += PaintCopyPreview;
				LostFocus += (_, __) =>
				{
					Editor.Instance.Canvas.SnapXAction = null;
					Editor.Instance.Canvas.SnapYAction = null;
					Editor.Instance.Canvas.AfterPaintObjects -= PaintCopyPreview;
				};
			}

			private void ToggleCopyMode()
			{
				// Example: with offset (30, 0), entering copy mode puts originals back on their
				// recorded pivots while ghosts draw 30 units right; leaving puts originals at
				// pivot plus (30, 0).
				Owner._copyMode = !Owner._copyMode;

				if (Owner._copyMode)
				{
					// Entering copy mode: restore originals to their pre-drag positions
					Owner.RestoreOriginals();
				}
				else
				{
					// Leaving copy mode: re-apply the offset to the originals
					Owner.ApplyOffsetToOriginals();
				}

				Owner.RebuildSnapConstraints();
				Editor.Instance.Canvas.Invalidate();
			}

			/// <summary>
			/// Draws semi-transparent ghost rectangles of the dragged objects at their
			/// current offset position — a preview of where the cloned objects will land on copy.
			/// </summary>
			private void PaintCopyPreview(object? sender, CanvasPaintEventArgs e)
			{
				// Ghosts use the bounds recorded at drag start moved by the offset, not the
				// objects' live bounds.
				if (!Owner._copyMode) return;

				var graphics  = e.Graphics.Content;
				float dx      = Owner._offset.Width;
				float dy      = Owner._offset.Height;

				var skin      = e.Canvas.Skin;
				var shape     = skin.Shape;
				var normalShade = skin.Shades[ShadeKind.Normal];
				var apex      = normalShade.Apex.WithA(0.6f);
				var edge      = normalShade.Edge.WithA(0.5f);

				for (int i = 0; i < Owner.Count; i++)
				{
					var b = Owner._bounds[i].Move(dx, dy);
					using var path = b.ToRoundedRectangle(shape.Corners);
					graphics.FillPath(apex, path);
					graphics.DrawPath(edge, path);
				}
			}

			public override Response MouseDown(ResponseMouseArgs e)
			{
				// Alternate-button presses are consumed; all others are ignored.
				if (e.Buttons == MouseButtons.Alternate)
				{
					return Response.Handled;
				}

				return Response.Ignored;
			}

			public override Response MouseDrag(ResponseMouseArgs e)
			{
				Orthogonal = FlexControl.ShiftKeyDown;
				var xfc = Owner.Control;
				// Pointer is mapped from control to content coordinates so it can be compared with
				// FirstPoint.
				Owner.LastPoint = xfc.Map(e.ControlLocation, CoordinateSystem.Control, CoordinateSystem.Content);

				// Raw offset is LastPoint minus FirstPoint.
				var tmove = Owner.FirstPoint.SizeTo(Owner.LastPoint);

				// Shift axis locking sits inside this block, so with snapping off or no primary
				// object Shift has no effect.
				if (Settings.CanvasSnapToObjects.Value && Owner._snapConstraints is not null && Owner._primaryIndex >= 0)
				{
					var canvas              = Editor.Instance.Canvas;
					var moved               = Owner._bounds[Owner._primaryIndex].Move(tmove.Width, tmove.Height);
					var snappingSettings    = SnappingSettings.Current;
					Owner._snapConstraints.SnapRectangle(moved, snappingSettings, Editor.Instance.Canvas.VisibleFrame, out var action_x, out var action_y);

					if (snappingSettings.AlignWires)
					{
						var primaryObj = Owner.Document.Objects.Find(Owner._guids[Owner._primaryIndex]);
						if (primaryObj is not null)
						{
							var snapWires_action = SnappingConstraints.SnapWires(primaryObj, moved, snappingSettings);
							action_y = SnappingAction.SmallerMagnitude(action_y, snapWires_action);
						}
					}

					if (Orthogonal)
					{
						// Example: a raw offset of (40, -15) has the larger horizontal part, so
						// Height becomes 0 and the vertical snap is replaced by a horizontal guide
						// through the primary object's rounded centre.
						if (Math.Abs(tmove.Width) > Math.Abs(tmove.Height))
						{
							tmove.Height = 0;
							action_y = Owner._primaryIndex < 0
								? SnappingAction.HorizontalOrthoAction(Owner.FirstPoint, Editor.Instance.Canvas.VisibleFrame)
								: SnappingAction.HorizontalOrthoAction(Owner._bounds[Owner._primaryIndex].Center.Round(), Editor.Instance.Canvas.VisibleFrame);
						}
						else
						{
							tmove.Width = 0;
							action_x = Owner._primaryIndex < 0
								? SnappingAction.VerticalOrthoAction(Owner.FirstPoint, Editor.Instance.Canvas.VisibleFrame)
								: SnappingAction.VerticalOrthoAction(Owner._bounds[Owner._primaryIndex].Center.Round(), Editor.Instance.Canvas.VisibleFrame);
						}
					}

					// Snap corrections are added to the offset.
					if (action_x is not null)
					{
						tmove.Width += action_x.ΔX;
					}

					if (action_y is not null)
					{
						tmove.Height += action_y.ΔY;
					}

					// Stored on the canvas so it can draw the guides; cleared again on focus loss
					// or when S toggles snapping.
					canvas.SnapXAction = action_x;
					canvas.SnapYAction = action_y;
				}

				// Stored before branching so the preview, a later copy and ToggleCopyMode all see
				// the same offset.
				Owner._offset = tmove;

				// In copy mode, leave the originals untouched — just paint the ghost preview
				if (Owner._copyMode)
				{
					Editor.Instance.Canvas.Invalidate();
				}
				else
				{
					// Normal mode: move the originals
					for (int i = 0; i < Owner.Count; i++)
					{
						var obj = Owner.Document.Objects.Find(Owner._guids[i]);
						if (obj is not null)
						{
							var newPivot = Owner._pivots[i] + tmove;
							obj.Attributes.Pivot = newPivot;
						}
					}
				}

				return Response.Handled;
			}

			public override Response MouseUp(ResponseMouseArgs e)
			{
				// Only a primary-button release ends the drag; other releases keep it going.
				if (e.Buttons == MouseButtons.Primary)
				{
					if (Owner._copyMode)
					{
						// In copy mode, create a copy of the objects instead of moving
						Owner.PerformCopy();
					}
					else
					{
						Owner.AddDragUndoActions();
					}
					return Response.Release;
				}

				return Response.Handled;
			}

			public override Response KeyDown(KeyEventArgs e)
			{
				switch (e.Key)
				{
					case Keys.Escape: // release the control to cancel the current flex action
						// Release here does not record undo; the pivots are put back to where
						// they were before the drag.
						Owner.RestoreOriginals();
						Editor.Instance.Canvas.Invalidate();
						return Response.Release;

					case Keys.S: // toggle snapping to objects
					{
						// S with any modifier falls out of the switch and is swallowed like other
						// keys.
						if (e.Modifiers == Keys.None)
						{
							Settings.CanvasSnapToObjects.Value = !Settings.CanvasSnapToObjects.Value;
							Editor.Instance.Canvas.SnapXAction = null;
							Editor.Instance.Canvas.SnapYAction = null;

							e.Handled = true;
							return Response.Handled;
						}

						break;
					}

					case Keys.LeftShift: // keep dragging while shift is pressed
					case Keys.RightShift:
						return Response.Handled;

					case Keys.LeftAlt:
					case Keys.RightAlt:
					case Keys.Alt:
					{
						// Key repeat sends KeyDown again while Alt is held, so copy mode toggles
						// once per press.
						if (!_altWasDown)
						{
							_altWasDown = true;
							ToggleCopyMode();
						}

						return Response.Handled;
					}
				}

				// Any other key is swallowed, so the drag goes on until the mouse is released.
				return Response.Handled;
			}

			public override Response KeyUp(KeyEventArgs e)
			{
				switch (e.Key)
				{
					case Keys.LeftAlt:
					case Keys.RightAlt:
					case Keys.Alt:
					{
						// Releasing Alt re-arms the toggle for the next press.
						_altWasDown = false;
						return Response.Handled;
					}
				}

				return Response.Handled;
			}

			public bool Orthogonal { get; set; }
		}
	}
}
