using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;

namespace Grasshopper2.Undo.Actions;

using Level = Grasshopper2.Diagnostics.Level;

/// <summary>
/// <para>Represent an action on a component which adds or removes a parameter.</para>
/// </summary>
[IoId("00000000-1251-425c-a001-4a5e38e5d38a")]
public sealed class VariableParameterAction : ObjectAction<Component>
  {
  /// <summary>Construct a new variable parameter action.</summary>
  public VariableParameterAction(Component component, Side side, int index)
  : base(component.InstanceId,
      Effects.ExpireLayout | Effects.ExpireSolution | Effects.ExpireDisplay)
    {
    Side = side;
    Index = index;
    }

  /// <summary>Deserialisation constructor</summary>
  public VariableParameterAction(IReader reader)
  : base(reader)
    {
    // Fields are read in the same order Store writes them, after the base class data.
    Side = (Side)reader.Integer32(nameof(Side));
    Index = reader.Integer32(nameof(Index));
    }

  /// <inheritdoc />
  public override void Store(IWriter writer)
    {
    base.Store(writer);
    // Side is stored as its integer value, so renumbering the Side enum would change how saved
    // actions load.
    writer.Integer32(nameof(Side), (int)Side);
    writer.Integer32(nameof(Index), Index);
    }

  /// <summary>Side where a parameter was added/removed.</summary>
  public Side Side { get; }

  /// <summary>
  /// For an added parameter, this is the index value (possibly -1).
  /// For a removed parameter, this is the index where the parameter was.
  /// </summary>
  public int Index { get; }

  /// <summary>
  /// Undo the action by removing the parameter.
  /// </summary>
  protected override void PerformUndoInternalT(Document doc, Component obj)
    {
    // The count checks come before CanRemoveParameter, so that call only ever receives an index
    // below the current count on that side.
    if (Side == Side.Input && Index >= obj.Parameters.InputCount)
      {
      Logger.Add(Level.Error, "Undo was asked to delete a component input "
                              + "parameter which doesn't exist.");
      return;
      }

    if (Side == Side.Output && Index >= obj.Parameters.OutputCount)
      {
      Logger.Add(Level.Error, "Undo was asked to delete a component output "
                              + "parameter which doesn't exist.");
      return;
      }

    if (!obj.CanRemoveParameter(Side, Index))
      {
      Logger.Add(Level.Error, "Undo was asked to delete a component parameter "
                              + "which is untouchable.");
      return;
      }

    obj.DoRemoveParameter(Side, Index, null);
    // Maintenance and invalidation run only after a successful removal; every failure path returns
    // first, leaving the component unchanged.
    obj.VariableParameterMaintenance();
    obj.Attributes?.InvalidateLayout();
    }

  /// <summary>
  /// Redo the action by re-adding (reinstating) the parameter.
  /// </summary>
  protected override void PerformRedoInternalT(Document doc, Component obj)
    {
    var iclee = Index;
    switch (Side)
      {
      case Side.Input:
        // Index may be -1 for an added parameter, so it is clipped into 0..InputCount before use;
        // an Index of -1 with three inputs becomes 0, an Index of 7 becomes 3.
        iclee = iclee.Clip(0, obj.Parameters.InputCount);
        break;

      case Side.Output:
        iclee = iclee.Clip(0, obj.Parameters.OutputCount);
        break;
      }

    // This check receives the unclipped Index, while the creation call below receives the clipped
    // value.
    if (!obj.CanCreateParameter(Side, Index))
      {
      Logger.Add(Level.Error, "Undo was asked to reinstate a component parameter "
                              + "which the components rejects.");
      return;
      }

    obj.DoCreateParameter(Side, iclee, null);
    obj.VariableParameterMaintenance();
    obj.Attributes?.InvalidateLayout();
    }
  }
