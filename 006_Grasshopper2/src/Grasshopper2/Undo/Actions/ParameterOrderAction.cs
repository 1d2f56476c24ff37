using System;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Records the order of inputs or outputs of a component as parameter instance ids.
  /// </summary>
  [IoId("00000000-efa9-4f8e-ae89-205ad537d1a6"), UiName("Parameter Order")]
  public sealed class ParameterOrderAction : ObjectAction<Component>
  {
    /// <summary>
    /// Create a new <see cref="ParameterOrderAction" />.
    /// </summary>
    /// <param name="component">Component that was manipulated.</param>
    public ParameterOrderAction(Component component, Side side)
      : base(component.InstanceId, Effects.ExpireLayout | Effects.ExpireSolution)
    {
      Side = side;
      Order = OrderOf(component, side);
    }

    /// <summary>
    /// Read a previously serialized action.
    /// </summary>
    /// <param name="reader">A reader that can deserialize this action.</param>
    public ParameterOrderAction(IReader reader)
      : base(reader)
    {
      Side = (Side) reader.Integer32("Side");
      Order = reader.GuidArray("Order");
    }

    /// <summary>
    /// Serialize this action to a stream.
    /// </summary>
    /// <param name="writer">A writer that can serialize this action.</param>
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Integer32("Side", (int) Side);
      writer.GuidArray("Order", Order);
    }


    /// <summary>
    /// Side that was changed.
    /// </summary>
    public Side Side { get; }
    /// <summary>
    /// Parameter current or former order.
    /// </summary>
    public Guid[] Order { get; private set; }


    static Guid[] OrderOf(Component component, Side side)
    {
      // Builds the id order of one side, e.g. inputs A, B, C give [A, B, C].
      return (side == Side.Input ? component.Parameters.Inputs : component.Parameters.Outputs).Select(parameter => parameter.InstanceId).ToArray();
    }

    /// <summary>
    /// Modifies the object to restore its state from before the command started.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected override void PerformUndoInternalT(Document doc, Component component)
    {
      var prevOrder = OrderOf(component, Side);
      // Maps each current parameter to its recorded position; e.g. recorded [C, A, B] and current
      // [A, B, C] give [1, 2, 0].
      var permut = prevOrder.Select((id, i) =>
      {
        var j = Array.IndexOf(Order, id);

        // Parameters not in the recorded order sort after all recorded ones, keeping their
        // relative order.
        return j < 0 ? Order.Length + i : j;
      }).ToArray();

      if (Side == Side.Input)
        component.Parameters.SortInputs(permut);
      else
        component.Parameters.SortOutputs(permut);

      // The order from before sorting is kept so redo can restore it.
      Order = prevOrder;
    }

    /// <summary>
    /// Modifies the object to restore its state after the command has ended.
    /// This redoes an undone command.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected override void PerformRedoInternalT(Document doc, Component component)
    {
      PerformUndoInternalT(doc, component);
    }
  }
}
