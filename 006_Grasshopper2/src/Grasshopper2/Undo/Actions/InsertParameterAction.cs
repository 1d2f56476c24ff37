using GrasshopperIO;

using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Represents a insertion of a parameter in a <see cref="Param.AbstractParametersAccessor"/>.
  /// </summary>
  [GrasshopperIO.IoId("00000000-d925-4181-8c82-296dfe5fd5ed"), UiName("Insert Parameter")]
  public sealed class InsertParameterAction : ObjectAction<Component>
  {
    /// <summary>
    /// Bytes is null until an undo; it holds the removed parameter so redo can put it back.
    /// </summary>
    byte[] Bytes;
    readonly int Index;
    readonly Side Side;

    /// <summary>
    /// Initializes a new instance of the <see cref="InsertParameterAction"/> class.
    /// </summary>
    /// <param name="component">The <see cref="Component"/> being changed.</param>
    /// <param name="side">The <see cref="Param.AbstractParametersAccessor.Side"/> being changed.</param>
    /// <param name="index">The index of the inserted parameter.</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="component"/> is <c>null</c>.
    /// </exception>
    public InsertParameterAction(Component component, Side side, int index)
      : base(component.InstanceId, Effects.ExpireSolution)
    {
      Side = side;
      Index = index;
      // At construction the parameter is already in place, so there is nothing to save yet.
      Bytes = null;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InsertParameterAction"/> class.
    /// </summary>
    /// <param name="reader"><inheritdoc cref="Read(IReader)" path="/param[@name='reader']"/></param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="reader"/> is <c>null</c>.
    /// </exception>
    /// <exception cref="FormatException">
    /// <paramref name="reader"/> does not represent a valid <see cref="InsertParameterAction"/>.
    /// </exception>
    public InsertParameterAction(IReader reader)
      : base(reader)
    {
      Index = reader.Integer32("Index");
      Side = (Side)reader.Integer32("Side");
      // Bytes is written only while the action is undone, so its absence means it is not undone.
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
    /// <exception cref="UndoException">The parameter can not be found in the <paramref name="doc"/>.</exception>
    protected override void PerformUndoInternalT(Document doc, Component obj)
    {
      IParameter param;
      if (Side == Side.Input)
        param = obj.Parameters.Input(Index);
      else
        param = obj.Parameters.Output(Index);
      // The parameter is saved before removal; Index must still point to the inserted parameter.
      Bytes = IO.WriteStorableToByteArray(param);
      if (Side == Side.Input)
        obj.Parameters.RemoveInput(Index);
      else
        obj.Parameters.RemoveOutput(Index);
    }

    /// <inheritdoc />
    protected override void PerformRedoInternalT(Document doc, Component obj)
    {
      // Redo needs a prior undo; without one Bytes is null and there is nothing to read.
      var param = IO.ReadStorableFromByteArray <IParameter>(Bytes);
      if (Side == Side.Input)
        obj.Parameters.AddInput(param, Index);
      else
        obj.Parameters.AddOutput(param, Index);
      // After re-insertion the copy is dropped; the next undo saves the parameter again.
      Bytes = null;
    }
  }
}
