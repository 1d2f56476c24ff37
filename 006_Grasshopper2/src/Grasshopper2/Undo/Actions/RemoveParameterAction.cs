using GrasshopperIO;

using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Represents a removal of a parameter from a <see cref="Param.AbstractParametersAccessor"/>.
  /// </summary>
  [GrasshopperIO.IoId("00000000-980f-4ffd-abca-ba13098ead17"), UiName("Remove Parameter")]
  public sealed class RemoveParameterAction : ObjectAction<Component>
  {
    byte[] Bytes;
    readonly int Index;
    readonly Side Side;

    /// <summary>
    /// Initializes a new instance of the <see cref="RemoveParameterAction"/> class.
    /// </summary>
    /// <param name="component">The <see cref="Component"/> being changed.</param>
    /// <param name="side">The <see cref="Param.AbstractParametersAccessor.Side"/> being changed.</param>
    /// <param name="index">The index of the removed parameter.</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="component"/> is <c>null</c>.
    /// </exception>
    public RemoveParameterAction(Component component, Side side, int index)
      : base(component.InstanceId, Effects.ExpireSolution)
    {
      Side = side;
      Index = index;
      // The parameter is saved at construction, so the action must be built before it is removed.
      var param = side == Side.Input
        ? component.Parameters.Input(index)
        : component.Parameters.Output(index);
      Bytes = IO.WriteStorableToByteArray(param);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RemoveParameterAction"/> class.
    /// </summary>
    /// <param name="reader"><inheritdoc cref="Read(IReader)" path="/param[@name='reader']"/></param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="reader"/> is <c>null</c>.
    /// </exception>
    /// <exception cref="FormatException">
    /// <paramref name="reader"/> does not represent a valid <see cref="RemoveParameterAction"/>.
    /// </exception>
    public RemoveParameterAction(IReader reader)
      : base(reader)
    {
      Index = reader.Integer32("Index");
      Side = (Side)reader.Integer32("Side");
      // Bytes is absent once the parameter has been put back by undo, and the next redo saves it
      // again.
      if (reader.HasItem("Bytes"))
        Bytes = reader.Integer8Array("Bytes");
      else
        Bytes = null;
    }

    /// <inheritdoc />
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Integer32("Index", Index);
      writer.Integer32("Side", (int)Side);
      if (Bytes is not null)
        writer.Integer8Array("Bytes", Bytes);
    }

    /// <inheritdoc />
    /// <exception cref="UndoException">The parameter can not be removed in the <paramref name="doc"/>.</exception>
    protected override void PerformUndoInternalT(Document doc, Component obj)
    {
      // Undo needs Bytes from construction or from a redo; a second undo in a row finds it null.
      var p = IO.ReadStorableFromByteArray<IParameter>(Bytes);
      if (Side == Side.Input)
        obj.Parameters.AddInput(p, Index);
      else
        obj.Parameters.AddOutput(p, Index);
      // Once back in the component, the parameter itself is the state, so the copy is dropped.
      Bytes = null;
    }

    /// <inheritdoc />
    /// <exception cref="UndoException">The parameter can not be removed in the <paramref name="doc"/>.</exception>
    protected override void PerformRedoInternalT(Document doc, Component obj)
    {
      if (Side == Side.Input)
      {
        var param = obj.Parameters.Input(Index);
        // The current parameter is saved before removal so a later undo brings back any edits made
        // since.
        Bytes = IO.WriteStorableToByteArray(param);
        obj.Parameters.RemoveInput(Index);
      }
      else
      {
        var param = obj.Parameters.Output(Index);
        Bytes = IO.WriteStorableToByteArray(param);
        obj.Parameters.RemoveOutput(Index);
      }
    }
  }
}
