using System;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Action that records the <see cref="ObjectActivity"/> of an object.
  /// </summary>
  [IoId("00000000-df3f-4232-a22d-9030df89b9ed"), UiName("Object Activity")]
  public sealed class ObjectActivityAction : ObjectAction
  {
    /// <summary>
    /// Create a new <see cref="ObjectActivityAction"/> from the <see cref="IDocumentObject.Activity"/>.
    /// </summary>
    /// <param name="obj">
    /// Object that is being edited through the user interface.
    /// </param>
    public ObjectActivityAction(IDocumentObject obj)
      : base(obj.InstanceId, Effects.ExpireSolution | Effects.ExpireDisplay)
    {
      // Activity changes both the solution and the display, so both are expired after a swap.
      Activity = obj.Activity;
    }

    /// <summary>
    /// Read a previously serialized action.
    /// </summary>
    /// <param name="reader">A reader that can deserialize this action.</param>
    public ObjectActivityAction(IReader reader)
      : base(reader)
    {
      // The enum is stored as its integer value; renumbering ObjectActivity would change how old
      // data reads.
      Activity = (ObjectActivity) reader.Integer32("Activity");
    }

    /// <summary>
    /// Serialize this action to a stream.
    /// </summary>
    /// <param name="writer">A writer that can serialize this action.</param>
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Integer32("Activity", (int) Activity);
    }


    /// <summary>
    /// Object's activity status.
    /// </summary>
    public ObjectActivity Activity { get; set; }


    /// <summary>
    /// Modifies the object to restore its state from before the command started.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected override void PerformUndoInternal(Document doc, IDocumentObject obj)
    {
      // Both values are read before writing so the swap leaves Activity holding what was replaced.
      var curr = obj.Activity;
      var next = Activity;

      Activity = curr;
      obj.Activity = next;

    }

    /// <summary>
    /// Modifies the object to restore its state after the command has ended.
    /// This redoes an undone command.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected override void PerformRedoInternal(Document doc, IDocumentObject obj)
    {
      // Redo is the same swap as undo.
      PerformUndoInternal(doc, obj);
    }
  }
}
