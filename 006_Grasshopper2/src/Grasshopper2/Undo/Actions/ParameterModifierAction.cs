using System;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Action that keeps track of modifier changes for parameters.
  /// </summary>
  [IoId("00000000-b10b-4eb6-b8fa-d139c8a36d6b"), UiName("Parameter Modifiers")]
  public sealed class ParameterModifierAction : ObjectAction<IParameter>
  {
    /// <summary>
    /// Create a new <see cref="ParameterModifierAction" />.
    /// </summary>
    /// <param name="param">Parameter that was manipulated.</param>
    public ParameterModifierAction(IParameter param)
      : base(param.InstanceId, Effects.ExpireLayout | Effects.ExpireSolution | Effects.ExpireDisplay)
    {
      // Stores the current modifiers object itself; the swap exchanges objects rather than
      // building copies.
      Modifiers = param.Modifiers;
    }

    /// <summary>
    /// Read a previously serialized action.
    /// </summary>
    /// <param name="reader">A reader that can deserialize this action.</param>
    public ParameterModifierAction(IReader reader)
      : base(reader)
    {
      Modifiers = reader.Storable<Modifiers>("Modifiers");
    }

    /// <summary>
    /// Serialize this action to a stream.
    /// </summary>
    /// <param name="writer">A writer that can serialize this action.</param>
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      // Modifiers are always written, even when null.
      writer.Storable("Modifiers", Modifiers);
    }


    /// <summary>
    /// Previous or next modifiers.
    /// </summary>
    public Modifiers Modifiers { get; set; }


    /// <summary>
    /// Modifies the object to restore its state from before the command started.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected override void PerformUndoInternalT(Document doc, IParameter obj)
    {
      // Both values are read before writing so Modifiers ends up holding the replaced set.
      var curr = obj.Modifiers;
      var next = Modifiers;

      Modifiers = curr;
      obj.Modifiers = next;

    }

    /// <summary>
    /// Modifies the object to restore its state after the command has ended.
    /// This redoes an undone command.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected override void PerformRedoInternalT(Document doc, IParameter obj)
    {
      PerformUndoInternalT(doc, obj);
    }
  }
}
