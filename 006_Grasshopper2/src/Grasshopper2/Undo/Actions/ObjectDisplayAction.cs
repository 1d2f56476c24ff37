using System;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Action that keeps track of per-object Display changes.
  /// </summary>
  [IoId("00000000-3589-490b-b625-004ae53156b3"), UiName("Object Display")]
  public sealed class ObjectDisplayAction : ObjectAction
  {
    /// <summary>
    /// Create a new <see cref="ObjectDisplayAction" />.
    /// </summary>
    /// <param name="obj">Object that was manipulated.</param>
    public ObjectDisplayAction(IDocumentObject obj)
      : base(obj.InstanceId, Effects.ExpireDisplay)
    {
      // Captured before the edit; this instance starts out holding the undo state.
      this.Display = obj.Display;
    }

    /// <summary>
    /// Read a previously serialized action.
    /// </summary>
    /// <param name="reader">A reader that can deserialize this action.</param>
    public ObjectDisplayAction(IReader reader)
      : base(reader)
    {
      // Preview is the old name
      if (reader.HasItem("Display"))
        this.Display = (ObjectDisplay) reader.Integer32("Display");
      else
        this.Display = (ObjectDisplay) reader.Integer32("Preview");
    }

    /// <summary>
    /// Serialize this action to a stream.
    /// </summary>
    /// <param name="writer">A writer that can serialize this action.</param>
    public override void Store(IWriter writer)
    {
      base.Store(writer);

      // Always written under "Display"; "Preview" is only read as a fallback.
      writer.Integer32("Display", (int) this.Display);
    }


    /// <summary>
    /// Object's display status.
    /// </summary>
    public ObjectDisplay Display { get; set; }


    /// <summary>
    /// Modifies the object to restore its state from before the command started.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected override void PerformUndoInternal(Document doc, IDocumentObject obj)
    {
      // Both values are read before writing so Display ends up holding the replaced state.
      var curr = obj.Display;
      var next = this.Display;

      this.Display = curr;
      obj.Display = next;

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
