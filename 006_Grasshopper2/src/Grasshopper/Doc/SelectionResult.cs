using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper.UI;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Contains the details of what type of object might be returned by 
  /// the pick of the last 'pick point'
  /// </summary>
  public sealed class SelectionResult
  {
    private readonly HashSet<Guid> _selectedObjects;
    private readonly HashSet<Guid> _deselectedObjects;
    private readonly HashSet<WireEnds> _selectedWires;
    private readonly HashSet<WireEnds> _deselectedWires;

    /// <summary>
    /// Point is null when this result does not come from a particular canvas location.
    /// </summary>
    public SelectionResult(Document document, PointF? point)
    {
      Kind = Pick.None;
      Point = point;
      Document = document ?? throw new ArgumentNullException(nameof(document));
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
    /// Selection sets are unioned; the picked item is taken from other only while this result has
    /// no pick yet, so the first pick wins.
    /// </summary>
    public void Merge(SelectionResult other)
    {
      _selectedObjects.UnionWith(other._selectedObjects);
      _deselectedObjects.UnionWith(other._deselectedObjects);
      _selectedWires.UnionWith(other._selectedWires);
      _deselectedWires.UnionWith(other._deselectedWires);

      // Kind is copied before the switch, so for a Kind not listed below only the kind is taken
      // over.
      if (Kind == Pick.None)
      {
        Kind = other.Kind;
        switch (other.Kind)
        {
          case Pick.None:
            break;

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
          case Pick.ForegroundObject:
            ObjectUnderPick = other.ObjectUnderPick;
            break;
        }
      }
    }

    /// <summary>
    /// Gets the document reference this <see cref="SelectionResult"/> is not unsimilar to.
    /// </summary>
    public Document Document { get; }

    /// <summary>
    /// Gets the type of geometry under the pick point.
    /// </summary>
    public Pick Kind { get; private set; }

    /// <summary>
    /// Gets the point that corresponds to this pick.
    /// </summary>
    public PointF? Point { get; private set; }

    /// <summary>
    /// Gets the number of items that were selected by this pick
    /// </summary>
    public int SelectedCount => SelectedObjectCount + SelectedWireCount;

    /// <summary>
    /// Gets the number of wires that were selected by this pick
    /// </summary>
    public int SelectedWireCount => _selectedWires.Count;
    /// <summary>
    /// Gets the number of objects that were selected by this pick
    /// </summary>
    public int SelectedObjectCount => _selectedObjects.Count;

    /// <summary>
    /// Gets the number of items that were deselected by this pick
    /// </summary>
    public int DeselectedCount => DeselectedObjectCount + DeselectedWireCount;

    /// <summary>
    /// Gets the number of wires that were deselected by this pick
    /// </summary>
    public int DeselectedWireCount => _deselectedWires.Count;

    /// <summary>
    /// Gets the number of objects that were deselected by this pick
    /// </summary>
    public int DeselectedObjectCount => _deselectedObjects.Count;

    /// <summary>
    /// Gets the thing under the pick
    /// </summary>
    public WireEnds WireUnderPick { get; private set; }

    /// <summary>
    /// Gets the thing under the pick
    /// </summary>
    public Guid ObjectUnderPick { get; private set; }

    /// <summary>
    /// Gets the thing under the pick
    /// </summary>
    public Guid InletUnderPick { get; private set; }

    /// <summary>
    /// Gets the thing under the pick
    /// </summary>
    public Guid OutletUnderPick { get; private set; }

    /// <summary>
    /// Sets the actual wire under the pick.
    /// </summary>
    /// <param name="wire">Wire under the pick.</param>
    public void SetPickedWire(WireEnds wire)
    {
      // Each result holds at most one picked item; all four setters throw once Kind is no longer
      // None.
      if (Kind != Pick.None)
        throw new InvalidOperationException(
          $"A pick result of kind '{Kind}' may not have a wire assigned to the pick.");

      WireUnderPick = wire;
      Kind = Pick.Wire;
    }

    /// <summary>
    /// Sets the actual object under the pick.
    /// </summary>
    public void SetPickedObject(IDocumentObject obj, bool foreGroundObject)
    {
      if (Kind != Pick.None)
        throw new InvalidOperationException(
          $"A pick result of kind '{Kind}' may not have an object assigned to the pick.");

      ObjectUnderPick = obj.InstanceId;
      Kind = foreGroundObject ? Pick.ForegroundObject : Pick.BackgroundObject;
    }

    public void SetPickedInlet(Parameters.IParameter obj)
    {
      if (Kind != Pick.None)
        throw new InvalidOperationException(
          $"A pick result of kind '{Kind}' may not have an inlet assigned to the pick.");

      InletUnderPick = obj.InstanceId;
      Kind = Pick.Inlet;
    }

    public void SetPickedOutlet(Parameters.IParameter obj)
    {
      if (Kind != Pick.None)
        throw new InvalidOperationException(
          $"A pick result of kind '{Kind}' may not have an outlet assigned to the pick.");

      OutletUnderPick = obj.InstanceId;
      Kind = Pick.Outlet;
    }

    /// <summary>
    /// Does nothing for an object already selected, so the sets only record real changes. Selecting
    /// moves the id out of the deselected set, so an id is never in both.
    /// </summary>
    internal void SelectObject(IDocumentObject obj)
    {
      if (obj.Selected) return;

      obj.Selection = ObjectSelection.Selected;

      _selectedObjects.Add(obj.InstanceId);
      _deselectedObjects.Remove(obj.InstanceId);
    }

    internal void DeselectObject(IDocumentObject obj)
    {
      if (!obj.Selected) return;

      obj.Selection = ObjectSelection.Unselected;

      _deselectedObjects.Add(obj.InstanceId);
      _selectedObjects.Remove(obj.InstanceId);
    }

    internal void SelectWire(WireEnds wire)
    {
      // Records the wire only when the document reports that its selection changed.
      if (!Document.Objects.SelectWire(wire)) return;

      _selectedWires.Add(wire);
      _deselectedWires.Remove(wire);
    }

    internal void DeselectWire(WireEnds wire)
    {
      if (!Document.Objects.DeselectWire(wire)) return;

      _selectedWires.Remove(wire);
      _deselectedWires.Add(wire);
    }
  }
}
