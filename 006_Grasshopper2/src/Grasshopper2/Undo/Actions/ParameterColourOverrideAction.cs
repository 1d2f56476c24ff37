using System;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Action that keeps track of per-object colour changes.
  /// </summary>
  [IoId("00000000-1d7c-4884-ad63-cb3f8741ab78"), UiName("Object Colour")]
  public sealed class ParameterColourOverrideAction : ObjectAction<IParameter>
  {
    /// <summary>
    /// Create a new <see cref="ParameterColourOverrideAction" />.
    /// </summary>
    /// <param name="obj">Parameter that was manipulated.</param>
    public ParameterColourOverrideAction(IParameter obj)
      : base(obj.InstanceId, Effects.ExpireDisplay)
    {
      Colour = obj.ColourOverride;
    }

    /// <summary>
    /// Read a previously serialized action.
    /// </summary>
    /// <param name="reader">A reader that can deserialize this action.</param>
    public ParameterColourOverrideAction(IReader reader)
      : base(reader)
    {
      // A Colour missing from the stream, because Store skips null, reads back as the absence of
      // an override.
      Colour = reader.Storable<Colour>("Colour");
    }

    /// <summary>
    /// Serialize this action to a stream.
    /// </summary>
    /// <param name="writer">A writer that can serialize this action.</param>
    public override void Store(IWriter writer)
    {
      base.Store(writer);

      // A null override is not written, so it reloads as null.
      if (Colour != null)
        writer.Storable("Colour", Colour);
    }


    /// <summary>
    /// Previous or next colour override.
    /// </summary>
    public Colour Colour { get; set; }


    /// <summary>
    /// Modifies the object to restore its state from before the command started.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected override void PerformUndoInternalT(Document doc, IParameter obj)
    {
      // Both values are read before writing so Colour ends up holding the replaced override.
      var curr = obj.ColourOverride;
      var next = Colour;

      Colour = curr;
      obj.ColourOverride = next;

    }

    /// <summary>
    /// Modifies the object to restore its state after the command has ended.
    /// This redoes an undone command.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected override void PerformRedoInternalT(Document doc, IParameter obj)
    {
      // Redo is the same swap as undo.
      PerformUndoInternalT(doc, obj);
    }
  }
}
