using System;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using static Grasshopper2.Parameters.Connections;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Action that keeps track of output changes for parameters.
  /// </summary>
  [IoId("00000000-029f-46bb-87fd-dfc228a0859c"), UiName("Parameter Outputs")]
  public sealed class ParameterOutputAction : ObjectAction<IParameter>
  {
    /// <summary>
    /// Wires recorded from this source, in its output order; swapped with the current wiring on
    /// undo and redo.
    /// </summary>
    WireData[] Wires;

    /// <summary>
    /// Create a new <see cref="ParameterOutputAction" />.
    /// </summary>
    /// <param name="source">Source parameter that was manipulated.</param>
    public ParameterOutputAction(IParameter source)
      : base(source.InstanceId, Effects.ExpireSolution)
    {
      Wires = HarvestWireData(source);
    }

    static WireData[] HarvestWireData(IParameter source)
    {
      var doc = source.Document;
      // A parameter outside a document has no findable targets, so no wires are recorded.
      if (doc == null)
        return Array.Empty<WireData>();

      var wi = 0;
      var wires = new WireData[source.Outputs.Count];

      var id_s = source.InstanceId;

      // si is the position in the source output list; pt is the source's position in the target
      // input list.
      for (int si = 0; si < source.Outputs.Count; si++)
      {
        var id_t = source.Outputs[si];
        var target = doc.Objects.FindParameter(id_t);

        // Missing targets and targets no longer listing the source are skipped, then the array is
        // trimmed to wi.
        if (target == null)
          continue;

        var pt = target.Inputs.IndexOf(source.InstanceId);
        if (pt < 0)
          continue;

        wires[wi] = new WireData(id_s, id_t, si, pt);
        wi++;
      }

      Array.Resize(ref wires, wi);
      return wires;
    }

    /// <summary>
    /// Read a previously serialized action.
    /// </summary>
    /// <param name="reader">A reader that can deserialize this action.</param>
    public ParameterOutputAction(IReader reader)
      : base(reader)
    {
      Wires = reader.StorableArray<WireData>("Wires");
    }

    /// <summary>
    /// Serialize this action to a stream.
    /// </summary>
    /// <param name="writer">A writer that can serialize this action.</param>
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.StorableArray("Wires", Wires);
    }


    /// <summary>
    /// Modifies the object to restore its state from before the command started.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected override void PerformUndoInternalT(Document doc, IParameter source)
    {
      // The current wiring is captured first so the next call can restore it.
      var prevWires = HarvestWireData(source);

      // First remove all connections in the target parameters
      // We may have to leave this parameter alone if the connection is retained. 
      for (int i = source.Outputs.Count - 1; i >= 0; i--)
      {
        var targetId = source.Outputs[i];
        var target = doc.Objects.FindParameter(targetId);

        // Targets that appear in the recorded wires keep their connection; others are
        // disconnected.
        bool retain = false;
        if (target != null)
        {
          foreach (var wire in Wires)
          {
            if (wire.Target == targetId)
            {
              retain = true;
              break;
            }
          }
        }

        if (!retain)
          Connections.Disconnect(source, target);
      }

      // Reconnect in order
      for (int i = 0; i < Wires.Length; i++)
      {
        var targetId = Wires[i].Target;
        var target = doc.Objects.FindParameter(targetId);

        if (target == null)
          continue;

        // A recorded wire is reconnected only if its target is not already among the source
        // outputs.
        var retain = true;

        // Skip targets that are still connected
        foreach (var used in source.Outputs.Forwards)
        {
          if (used == targetId)
          {
            retain = false;
            break;
          }
        }

        if (retain)
        {
          Connections.Connect(source, target, Wires[i].SourceIndex, Wires[i].TargetIndex);
          // Removes the output entry so the following reorder can place the target in the recorded
          // order.
          source.Outputs.Remove(targetId);
        }
      }

      // Puts the output list into the recorded wire order.
      source.Outputs.Reorder(Wires.Convert(w => w.Target));

      Wires = prevWires;
    }

    /// <summary>
    /// Modifies the object to restore its state after the command has ended.
    /// This redoes an undone command.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected override void PerformRedoInternalT(Document doc, IParameter source)
    {
      PerformUndoInternalT(doc, source);
    }
  }
}
