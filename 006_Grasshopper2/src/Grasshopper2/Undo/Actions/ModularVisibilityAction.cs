using System;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Action that records a change in the visibility of a modular port.
  /// Both the visibility flag and the per-port hidden wires list are
  /// captured so undo restores both.
  /// </summary>
  [IoId("00000000-9e21-4a3b-b6c8-3f51d2e7a405"), UiName("Modular Visibility")]
  public sealed class ModularVisibilityAction : ObjectAction<ModularComponent>
  {
    /// <summary>
    /// Unlike the swap-style actions, this keeps both old and new state, so undo and redo apply
    /// different values.
    /// </summary>
    public ModularVisibilityAction(ModularComponent component, Side side, int index, bool oldVisible, bool newVisible, string oldHiddenWires, string newHiddenWires)
      : base(component.InstanceId, Effects.ExpireLayout | Effects.ExpireSolution)
    {
      Side = side;
      Index = index;
      OldVisible = oldVisible;
      NewVisible = newVisible;
      // Null wire lists become empty strings so Store never writes null.
      OldHiddenWires = oldHiddenWires ?? string.Empty;
      NewHiddenWires = newHiddenWires ?? string.Empty;
    }

    /// <summary>
    /// Read a previously serialized action.
    /// </summary>
    /// <param name="reader">A reader that can deserialize this action.</param>
    public ModularVisibilityAction(IReader reader)
      : base(reader)
    {
      Side = (Side)reader.Integer32("Side");
      Index = reader.Integer32("Index");
      OldVisible = reader.Boolean("OldVisible");
      NewVisible = reader.Boolean("NewVisible");
      OldHiddenWires = reader.String("OldHiddenWires");
      NewHiddenWires = reader.String("NewHiddenWires");
    }

    /// <summary>
    /// Serialize this action to a stream.
    /// </summary>
    /// <param name="writer">A writer that can serialize this action.</param>
    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.Integer32("Side", (int)Side);
      writer.Integer32("Index", Index);
      writer.Boolean("OldVisible", OldVisible);
      writer.Boolean("NewVisible", NewVisible);
      writer.String("OldHiddenWires", OldHiddenWires);
      writer.String("NewHiddenWires", NewHiddenWires);
    }


    /// <summary>Side that changed.</summary>
    public Side Side { get; }
    /// <summary>Index of the changed port.</summary>
    public int Index { get; }
    /// <summary>Visibility before the change.</summary>
    public bool OldVisible { get; }
    /// <summary>Visibility after the change.</summary>
    public bool NewVisible { get; }
    /// <summary>Hidden wire list before the change (CSV).</summary>
    public string OldHiddenWires { get; }
    /// <summary>Hidden wire list after the change (CSV).</summary>
    public string NewHiddenWires { get; }


    /// <summary>
    /// Restore the component to the state recorded before the change.
    /// </summary>
    protected override void PerformUndoInternalT(Document doc, ModularComponent obj)
    {
      Apply(obj, OldVisible, OldHiddenWires);
    }


    /// <summary>
    /// Re-apply the change (e.g. redo after undo).
    /// </summary>
    protected override void PerformRedoInternalT(Document doc, ModularComponent obj)
    {
      Apply(obj, NewVisible, NewHiddenWires);
    }


    private void Apply(ModularComponent component, bool visible, string hiddenWires)
    {
      var ports = Side == Side.Input ? component.ModularInputs : component.ModularOutputs;

      if (ports == null)
        return;

      // A port index outside the current modular list is ignored silently rather than throwing, so
      // undo still succeeds.
      if (Index < 0 || Index >= ports.Count)
        return;

      // The hidden wire list is set before visibility so the visibility change sees the restored
      // list.
      ports[Index].CustomValues.Set("__hiddenWires", hiddenWires ?? string.Empty);
      ports.SetVisibility(Index, visible);
    }
  }
}
