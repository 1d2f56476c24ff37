/*
 * Moves the selected canvas objects as a block while the mouse drags, and records the move for
 * undo when the primary button is released. The constructor flattens the selection into distinct
 * objects, keeping each one's id, its pivot at drag start and a PivotAction. Each mouse move then
 * places every object at its start pivot plus the offset from the anchor to the cursor. Mouse up
 * commits the collected actions to the document's undo stack.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.SpecialObjects;
using Grasshopper.UI.Flex;
using Grasshopper.Undo;
using Grasshopper.Undo.Actions;
using System;
using System.Collections.Generic;
using System.Linq;
using Action = Grasshopper.Undo.Action;

namespace Grasshopper.UI.Canvas
{
  public sealed class ObjectDragInteraction : AbstractInteraction
  {
    /// <summary>
    /// Parallel to _pivots: entry i of _pivots is the pivot that object _guids[i] had when the drag
    /// began. Each move offsets from that stored value, not from the current pivot, so moves do not
    /// add up.
    /// </summary>
    private readonly Guid[] _guids;
    private readonly PointF[] _pivots;

    private readonly ActionList _actionsDrag;
    private readonly ActionList _actionsCopy;

    public ObjectDragInteraction(Document document, PointF anchor) : base((Nomen) "Drag//Drag a bunch of objects across a canvas.")
    {
      this.FirstPoint = anchor;
      this.LastPoint = anchor;
      this.Document = document ?? throw new ArgumentNullException(nameof (document));
      List<Guid> guidList = new List<Guid>();
      List<PointF> pointFList = new List<PointF>();
      this._actionsDrag = new ActionList(Array.Empty<Action>());
      this._actionsCopy = new ActionList(Array.Empty<Action>());
      // The enumeration can yield the same object more than once, for example through overlapping
      // groups, so InstanceId keeps one entry and one PivotAction per object.
      foreach (IDocumentObject documentObject in ObjectDragInteraction.DraggableObjects(document))
      {
        if (!guidList.Contains(documentObject.InstanceId))
        {
          guidList.Add(documentObject.InstanceId);
          pointFList.Add(documentObject.Attributes.Pivot);
          this._actionsDrag.Add((Action) new PivotAction(documentObject));
        }
      }
      this._guids = guidList.ToArray();
      this._pivots = pointFList.ToArray();
    }

    private static IEnumerable<IDocumentObject> DraggableObjects(Document document)
    {
      foreach (IDocumentObject obj in (IEnumerable<IDocumentObject>) document.Objects.SelectedObjects)
      {
        foreach (IDocumentObject documentObject in ObjectDragInteraction.DraggableObjects(document, obj))
          yield return documentObject;
      }
    }

    /// <summary>
    /// A pin whose PinningTarget resolves is replaced by the expansion of its target. Groups are
    /// flattened recursively into their non-group members, and an empty group yields itself so it
    /// still moves.
    /// </summary>
    private static IEnumerable<IDocumentObject> DraggableObjects(
      Document document,
      IDocumentObject obj)
    {
      IPin pin;
      Group group;
      if ((pin = obj as IPin) != null)
      {
        if (pin.PinningTarget != Guid.Empty)
        {
          IDocumentObject documentObject = document.Objects.Find(pin.PinningTarget);
          if (documentObject != null)
          {
            foreach (IDocumentObject documentObject1 in ObjectDragInteraction.DraggableObjects(document, documentObject))
              yield return documentObject1;
            yield break;
          }
        }
        yield return obj;
      }
      if ((group = obj as Group) != null)
      {
        int groupedObjectCount = 0;
        foreach (IDocumentObject documentObject in (IEnumerable<IDocumentObject>) group.Content)
        {
          Group groupSubItem;
          ++groupedObjectCount;
          if ((groupSubItem = documentObject as Group) != null)
          {
            foreach (IDocumentObject groupedItem in ObjectDragInteraction.DraggableObjects(document, (IDocumentObject) groupSubItem))
              yield return groupedItem;
          }
          else
            yield return documentObject;
        }
        if (groupedObjectCount == 0)
          yield return (IDocumentObject) group;
      }
      else
        yield return obj;
    }

    public int Count => this._guids.Length;

    public PointF FirstPoint { get; }

    private PointF LastPoint { get; set; }

    public Document Document { get; }

    public bool Orthogonal { get; private set; }

    public override bool IsInterruptable => false;

    private void AddUndoActions()
    {
      if (this._actionsCopy.Count > 0)
        this.Document.Undo.Do(("Copy", "Object"), this._actionsCopy);
      // A press and release with no movement adds no Move step.
      if (this.FirstPoint == this.LastPoint)
        return;
      this.Document.Undo.Do(("Move", "Object"), this._actionsDrag);
    }

    /// <summary>
    /// The alternate button is consumed and any other press releases the interaction.
    /// </summary>
    public override Response RespondToMouseDown(MouseEventArgs e) => e.Buttons == MouseButtons.Alternate ? Response.Handled : Response.Release;

    public override Response RespondToMouseMove(MouseEventArgs e)
    {
      this.Orthogonal = FlexControl.ShiftKeyDown;
      if (!(this.Control is IFlexControl control))
        return Response.Release;
      // The cursor is mapped into content coordinates so that it can be compared with FirstPoint,
      // which is stored in the same space.
      this.LastPoint = control.Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);
      // Example: anchor (100,50) and cursor (130,40) give an offset of (30,-10), so a pivot that
      // started at (10,10) moves to (40,0).
      SizeF sizeF = this.FirstPoint.SizeTo(this.LastPoint);
      for (int index = 0; index < this.Count; ++index)
      {
        // Objects are looked up by id on every move; an object removed during the drag returns
        // null and is skipped.
        IDocumentObject documentObject = this.Document.Objects.Find(this._guids[index]);
        if (documentObject != null)
        {
          PointF pointF = this._pivots[index] + sizeF;
          documentObject.Attributes.Pivot = pointF;
        }
      }
      return Response.Handled;
    }

    public override Response RespondToMouseUp(MouseEventArgs e)
    {
      // Only a primary-button release commits the undo actions and ends the drag; releases of
      // other buttons are consumed.
      if (e.Buttons != MouseButtons.Primary)
        return Response.Handled;
      this.AddUndoActions();
      return Response.Release;
    }

    public override Response RespondToKeyDown(KeyEventArgs e) => Response.Handled;

    public override Response RespondToKeyUp(KeyEventArgs e) => Response.Handled;
  }
}
