/*
 * Holds an object's attributes pivot and swaps it with the current pivot on each undo or redo;
 * redo just reruns undo because a swap is its own inverse. For example, with stored (10,20) and
 * current (50,60), undo moves the object to (10,20) and stores (50,60), and redo swaps them back.
 */
using System;

using GrasshopperIO;

using Eto.Drawing;

using Rhino.Geometry;
using Rhino.Display;

using Grasshopper;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Icon;

namespace Grasshopper.Undo.Actions
{
  [IoId("00000000-2113-4f22-a016-e6f07cec2e8c")]
  public sealed class PivotAction : ObjectAction
  {
    private static readonly IIcon _icon = AbstractIcon.FromResource(
      typeof(PivotAction));

    public override IIcon Icon => _icon;

    public PivotAction(IDocumentObject obj)
      : base(obj.InstanceId, Effects.ExpireLayout)
    {
      Pivot = obj.Attributes.Pivot;
    }
    public PivotAction(IReader reader) : base(reader)
    {
      Pivot = reader.EtoPointF(nameof(Pivot));
    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.EtoPointF(nameof(Pivot), Pivot);
    }

    public PointF Pivot { get; private set; }

    protected override void PerformUndoInternal(
      Document doc, IDocumentObject obj)
    {
      var opposite = obj.Attributes.Pivot;
      var target = Pivot;

      Pivot = opposite;
      obj.Attributes.Pivot = target;
    }
    protected override void PerformRedoInternal(
      Document doc, IDocumentObject obj)
    {
      PerformUndoInternal(doc, obj);
    }

    /// <summary>
    /// Replacement accepts only another pivot action, while combining also accepts a ResizeAction,
    /// which swaps the pivot together with the size.
    /// </summary>
    public override bool CanReplace(Action action)
    {
      if (action is PivotAction) return true;
      return false;
    }
    public override bool CanCombine(Action action)
    {
      if (action is PivotAction) return true;
      if (action is ResizeAction) return true;
      return false;
    }
  }
}
