/*
 * Collects the outcome of one selection gesture on a document: which objects and wires were newly
 * selected or deselected, and at most one item found under the pick point. The internal Select and
 * Deselect methods change selection state and record each real change in one of four sets. The
 * SetPicked methods fill the single pick slot and Kind. Merge folds another result in, and
 * UnsetIfNotOnGroupBorder can later clear a background group pick.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.SpecialObjects;
using GrasshopperIO;

namespace Grasshopper2.Doc
{
  public sealed class SelectionResult
  {
    /// <summary>
    /// Throws when document is null. Point may be null, in which case UnsetIfNotOnGroupBorder
    /// leaves the pick alone. Kind starts at None, which every SetPicked method requires.
    /// </summary>
    public SelectionResult(Document document, PointF? point)
    {
      Kind = Pick.None;
      Point = point;

      this.Document = document ?? throw new ArgumentNullException(nameof(document));

      WireUnderPick = WireEnds.Empty;
      ObjectUnderPick = Guid.Empty;
      InletUnderPick = Guid.Empty;
      OutletUnderPick = Guid.Empty;

      _selectedObjects = new HashSet<Guid>();
      _deselectedObjects = new HashSet<Guid>();
      _selectedWires = new HashSet<WireEnds>();
      _deselectedWires = new HashSet<WireEnds>();
    }

    /// <summary>
    /// SelectObject and DeselectObject each move an id out of the opposite set, so a single call
    /// sequence records only the net change per id.
    /// </summary>
    private readonly HashSet<Guid> _selectedObjects;
    private readonly HashSet<Guid> _deselectedObjects;
    private readonly HashSet<WireEnds> _selectedWires;
    private readonly HashSet<WireEnds> _deselectedWires;

    public void Merge(SelectionResult other)
    {
      _selectedObjects.UnionWith(other._selectedObjects);
      _deselectedObjects.UnionWith(other._deselectedObjects);
      _selectedWires.UnionWith(other._selectedWires);
      _deselectedWires.UnionWith(other._deselectedWires);

      // The pick is taken from other only when this result has none, so the first merged result
      // with a pick wins. Both object kinds share ObjectUnderPick.
      if (Kind == Pick.None)
      {
        Kind = other.Kind;
        switch (other.Kind)
        {
          case Pick.Wire:
            WireUnderPick = other.WireUnderPick;
            break;
          case Pick.Inlet:
            InletUnderPick = other.InletUnderPick;
            break;
          case Pick.Outlet:
            OutletUnderPick = other.OutletUnderPick;
            break;
          case Pick.BackgroundObject:
            ObjectUnderPick = other.ObjectUnderPick;
            break;
          case Pick.ForegroundObject:
            ObjectUnderPick = other.ObjectUnderPick;
            break;
        }
      }
    }

    public Document Document { get; }

    public Pick Kind { get; private set; }

    public PointF? Point { get; private set; }

    public int SelectedCount => SelectedObjectCount + SelectedWireCount;
    public int SelectedWireCount => _selectedWires.Count;
    public int SelectedObjectCount => _selectedObjects.Count;

    public int DeselectedCount => DeselectedObjectCount + DeselectedWireCount;
    public int DeselectedWireCount => _deselectedWires.Count;
    public int DeselectedObjectCount => _deselectedObjects.Count;

    public WireEnds WireUnderPick { get; private set; }

    public Guid ObjectUnderPick { get; private set; }

    public Guid InletUnderPick { get; private set; }

    public Guid OutletUnderPick { get; private set; }

    /// <summary>
    /// Each SetPicked method throws once Kind is set, so a result holds at most one pick.
    /// </summary>
    public void SetPickedWire(WireEnds wire)
    {
      if (Kind != Pick.None)
        throw new InvalidOperationException($"A pick result of kind '{Kind}' may not have a wire assigned to the pick.");

      WireUnderPick = wire;
      Kind = Pick.Wire;
    }
    public void SetPickedObject(IDocumentObject obj, bool foreGroundObject)
    {
      if (Kind != Pick.None)
        throw new InvalidOperationException($"A pick result of kind '{Kind}' may not have an object assigned to the pick.");

      ObjectUnderPick = obj.InstanceId;
      Kind = foreGroundObject ? Pick.ForegroundObject : Pick.BackgroundObject;
    }
    public void SetPickedInlet(IParameter obj)
    {
      if (Kind != Pick.None)
        throw new InvalidOperationException($"A pick result of kind '{Kind}' may not have an inlet assigned to the pick.");

      InletUnderPick = obj.InstanceId;
      Kind = Pick.Inlet;
    }
    public void SetPickedOutlet(IParameter obj)
    {
      if (Kind != Pick.None)
        throw new InvalidOperationException($"A pick result of kind '{Kind}' may not have an outlet assigned to the pick.");

      OutletUnderPick = obj.InstanceId;
      Kind = Pick.Outlet;
    }

    /// <summary>
    /// Clears a background-object pick when that object is a group whose DraggingBounds contain the
    /// pick point. Other kinds, non-group objects and results without a point stay unchanged.
    /// </summary>
    public void UnsetIfNotOnGroupBorder()
    {
      if (Point.HasValue)
      {
        var p = Point.Value;
        if (Kind == Pick.BackgroundObject)
        {
          var group = Document.Objects.FindGroup(ObjectUnderPick);
          if (group is not null)
          {
            if (group.Attributes is GroupAttributes attributes)
            {
              if (attributes.DraggingBounds.Contains(p))
              {
                Kind = Pick.None;
                ObjectUnderPick = Guid.Empty;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// An already selected object returns early, so only real changes are recorded.
    /// </summary>
    internal void SelectObject(IDocumentObject obj)
    {
      if (obj.Selected)
        return;

      obj.Selection = ObjectSelection.Selected;
      _selectedObjects.Add(obj.InstanceId);
      _deselectedObjects.Remove(obj.InstanceId);
    }

    internal void DeselectObject(IDocumentObject obj)
    {
      if (!obj.Selected)
        return;

      obj.Selection = ObjectSelection.Unselected;
      _deselectedObjects.Add(obj.InstanceId);
      _selectedObjects.Remove(obj.InstanceId);
    }

    /// <summary>
    /// The wire is recorded only when the document's SelectWire call returns true; otherwise both
    /// sets are left as they were.
    /// </summary>
    internal void SelectWire(WireEnds wire)
    {
      if (this.Document.Objects.SelectWire(wire))
      {
        _selectedWires.Add(wire);
        _deselectedWires.Remove(wire);
      }
    }

    internal void DeselectWire(WireEnds wire)
    {
      if (this.Document.Objects.DeselectWire(wire))
      {
        _selectedWires.Remove(wire);
        _deselectedWires.Add(wire);
      }
    }
  }
}
