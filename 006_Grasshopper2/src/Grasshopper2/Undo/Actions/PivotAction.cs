/*
 * Records an object's pivot point. The constructor captures the current pivot, and undo and redo
 * both swap the stored value with the object's present one, so each call toggles between the two
 * states.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Undo.Actions
{
  [IoId("00000000-2113-4f22-a016-e6f07cec2e8c")]
  [UiName("Object Pivot")]
  public sealed class PivotAction : ObjectAction
  {
    public PivotAction(IDocumentObject obj)
      : base(obj.InstanceId, Effects.ExpireLayout)
    {
      Pivot = obj.Attributes.Pivot;
    }
    public PivotAction(IReader reader)
      : base(reader)
    {
      Pivot = reader.EtoPointF("Pivot");
    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.EtoPointF("Pivot", Pivot);
    }

    public PointF Pivot { get; private set; }

    protected override void PerformUndoInternal(Document doc, IDocumentObject obj)
    {
      // Swapping rather than assigning keeps the overwritten pivot, so the opposite step can put
      // it back.
      var pivot = obj.Attributes.Pivot;
      obj.Attributes.Pivot = Pivot;
      Pivot = pivot;
    }

    protected override void PerformRedoInternal(Document doc, IDocumentObject obj)
    {
      PerformUndoInternal(doc, obj);
    }

    /// <summary>
    /// Accepts another pivot action only when its Id matches this one's.
    /// </summary>
    public override bool Extends(Action action)
    {
      return action is PivotAction p
            && Id == p.Id;
    }
  }
}
