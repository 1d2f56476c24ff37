using System;
using Rhino.Geometry;
using Grasshopper.Doc;
using GrasshopperIO;

namespace Grasshopper.Undo.Actions
{
  /// <summary>
  /// Represents a action related to changing object preview.
  /// </summary>
  /// <since>7.0</since>
  [IoId("00000000-3589-490b-b625-004ae53156b3")]
  public sealed class ObjectPreviewAction : ObjectAction
  {
    /// <summary>
    /// Create a new ObjectPreviewAction instance with the supplied document object.
    /// </summary>
    /// <param name="obj">Object that supports preview.</param>
    /// <since>7.0</since>
    public ObjectPreviewAction(IDocumentObject obj) : base(obj.InstanceId, Effects.ExpirePreview)
    {
      this.Preview = obj.Preview;
    }

    /// <summary>
    /// Create a new action instance using an IReader.
    /// </summary>
    /// <param name="reader">Reader to deserialize the action.</param>
    /// <since>7.0</since>
    public ObjectPreviewAction(IReader reader) : base(reader)
    {
      this.Preview = (ObjectPreview) reader.Integer32("Preview");
    }

    /// <inheritdoc/>
    public override void Store(IWriter writer)
    {
      base.Store(writer);

      // Stored as its integer value, so the enum values must stay stable for saved actions to read
      // back.
      writer.Integer32("Preview", (int) this.Preview);
    }

    /// <summary>
    /// Preview state of object.
    /// </summary>
    /// <since>7.0</since>
    public ObjectPreview Preview
    {
      get; set;
    }

    /// <inheritdoc/>
    protected override void PerformUndoInternal(Doc.Document doc, IDocumentObject obj)
    {
      var temp = obj.Preview;

      // Swap rather than assign: after undo this action holds the preview it replaced, ready for
      // redo.
      obj.Preview = this.Preview;
      this.Preview = temp;
    }

    /// <inheritdoc/>
    protected override void PerformRedoInternal(Doc.Document doc, IDocumentObject obj)
    {
      // Redo repeats the swap, which restores the state undo removed.
      this.PerformUndoInternal(doc, obj);
    }
  }
}
