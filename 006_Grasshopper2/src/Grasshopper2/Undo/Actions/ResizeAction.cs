/*
 * Records an object's size and pivot together, for objects whose attributes implement
 * IResizableAttributes. The constructor captures both values and throws if the attributes are not
 * resizable. Undo and redo both swap the stored pair with the current pair, so calls alternate
 * between the two states.
 */
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Undo.Actions
{
  [IoId("00000000-bf00-4571-a83b-c236d7c7820e")]
  [UiName("Object Size")]
  public sealed class ResizeAction : ObjectAction
  {
    public ResizeAction(IDocumentObject obj)
      : base(obj.InstanceId, Effects.ExpireLayout)
    {
      if (obj.Attributes is IResizableAttributes attributes)
      {
        Size = attributes.Size;
        Pivot = attributes.Pivot;
      }
      else
      {
        throw new System.InvalidOperationException(
          "The 'ResizeAction' undo operation is only " +
          "supported on objects whose attributes implement 'IResizableAttributes' interface.");
      }
    }
    public ResizeAction(IReader reader)
      : base(reader)
    {
      Size = reader.EtoSizeF("Size");
      Pivot = reader.EtoPointF("Pivot");
    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.EtoSizeF("Size", Size);
      writer.EtoPointF("Pivot", Pivot);
    }

    public SizeF Size { get; private set; }
    public PointF Pivot { get; private set; }

    protected override void PerformUndoInternal(Document doc, IDocumentObject obj)
    {
      // Both values are read before either is written, so the swapped-out pair is saved intact. If
      // the object's attributes are no longer resizable, the step throws WrongObject.
      if (obj.Attributes is IResizableAttributes attributes)
      {
        var size = attributes.Size;
        var pivot = attributes.Pivot;

        attributes.Size = Size;
        attributes.Pivot = Pivot;

        Size = size;
        Pivot = pivot;
      }
      else
      {
        throw UndoException.WrongObject;
      }
    }
    protected override void PerformRedoInternal(Document doc, IDocumentObject obj)
    {
      PerformUndoInternal(doc, obj);
    }

    /// <summary>
    /// Accepts a resize action with the same Id.
    /// </summary>
    public override bool Extends(Action action)
    {
      return action is ResizeAction r && Id == r.Id;
    }
  }
}
